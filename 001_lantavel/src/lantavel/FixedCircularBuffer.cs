/*
 * A fixed-capacity circular buffer: Add puts items in and Get takes them out. _head marks the slot
 * last written and _tail marks the slot Get reads next, and both wrap to 0 after the last array
 * slot. Once Count reaches Capacity, Add overwrites the slot at _tail and moves both indices on
 * instead of growing, so Count stays at Capacity. Get clears each slot it reads to default(T).
 * Enumeration, Contains and Peek work on raw array slots rather than in head-to-tail order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
namespace lantavel
{
    /// <summary>
    /// The debugger shows only the live item count, not the slot contents.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public class FixedCircularBuffer<T> : IEnumerable
    {
        //low 0 index
        //high end index
        const int c_DefaultCapacity = 5;
        /// <summary>
        /// Set once in the constructor and never changed. The array is not resized, and Clear
        /// reallocates it at this same size.
        /// </summary>
        readonly int _capacity;
        T[] buffer;
        /// <summary>
        /// _size is the only source for Count, IsEmpty and IsFull, because _head is the slot just
        /// before _tail both when the buffer is empty and when it is full.
        /// </summary>
        int _size;
        int _head;
        int _tail;

        /// <summary>
        /// Used 5 as default
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FixedCircularBuffer() : this(c_DefaultCapacity) { }

        ///<summary>
        ///Used specified capacity
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FixedCircularBuffer(int capacity)
        {
            // No check is made on capacity, and a negative value makes the array allocation throw.
            _capacity = capacity;
            buffer = new T[capacity];
            // _head is the slot last written, so the first Add, which moves it on first, writes
            // at _tail.
            _tail = 0;
            _head = capacity - 1;
        }

        /// <summary>
        /// Whether the buffer holds no items
        /// </summary>
        public bool IsEmpty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            { return Count == 0; }
        }

        /// <summary>
        /// Whether the capacity amount of items are contained in the buffer
        /// </summary>
        public bool IsFull
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            { return Count == Capacity; }
        }

        /// <summary>
        /// Total count stored in the the buffer object
        /// </summary>
        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            { return _size; }
        }

        /// <summary>
        /// The capacity of the buffer for storing objects
        /// </summary>
        public int Capacity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            { return _capacity; }
        }

        ///<summary>
        ///Implementation purpose only; not implemented internally
        /// </summary>
        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            { return false; }
        }

        /// <summary>
        /// Add an item to the buffer
        /// </summary>
        /// <param name="item"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(T item)
        {
            // When the buffer is full, the new item replaces the one in the slot at _tail and
            // _size is left unchanged, so Count never exceeds Capacity.
            if(IsFull)
            {            
                // _head takes the old _tail so the write below lands there, and then _tail
                // advances. If _tail is at the last slot, say 4 with capacity 5, then _capacity -
                // _tail - 1 gives 5 - 4 - 1 = 0 and wraps it to the start.
                _head = _tail;
                
                //if hit the bottom index
                if(_tail == _capacity - 1)                
                    _tail = _capacity - _tail - 1;
                
                else
                    //advance _tail
                    _tail++;
                
                    
                buffer[_head] = item;
            }
            else
            {
                // _head is pre-incremented and wrapped by subtracting the capacity: with capacity
                // 5, a _head of 4 becomes 5 and then 0.
                if(++_head >= _capacity) 
                    //remain at 0 index
                    _head -= _capacity;

                buffer[_head] = item;
                // Only this branch grows _size, so with no Get in between, Count reaches Capacity
                // after exactly Capacity adds.
                _size++;
            }
        }

        /// <summary>
        /// Get the next item from the buffer
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Get()
        {
            // Calling Get on an empty buffer throws InvalidOperationException instead of returning
            // default(T).
            if(IsEmpty) throw new InvalidOperationException("Cicular buffer is empty");

            _size--;
            T dequeued = buffer[_tail];
            
            // Clearing the slot drops the buffer's reference to the item. It also hides the slot
            // from enumeration, which skips default(T) values.
            buffer[_tail] = default(T);
            
            // This is the same wrap as in Add: from the last slot, _tail goes back to 0.
            if(_tail == _capacity - 1)
                _tail = _capacity - _tail - 1;

            else
                _tail++;

            // After the last item is taken, _head is the slot just before _tail, so the next Add
            // writes at _tail again.

            return dequeued;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Peek(int index)
        {
            // index is a raw array position, not an offset from _tail. Values outside 0 to
            // Capacity - 1 throw IndexOutOfRangeException, and a cleared or unwritten slot returns
            // default(T).
            return buffer[index];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // A fresh array releases every stored reference at once, and resetting the indices and
            // the size returns the buffer to its constructed state.
            buffer = new T[_capacity];
            _tail = 0;
            _head = _capacity - 1;
            _size = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(T item)
        {
            // LINQ Contains searches every array slot, including slots never written or already
            // read, which hold default(T).
            return buffer.Contains(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator GetEnumerator()
        {
            // Items come out in array-slot order, not insertion order. Every slot equal to
            // default(T) is filtered out, so a stored null or 0 is skipped as well.
            return (from item in buffer where !object.Equals(item, default(T)) select item).GetEnumerator();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }        
    }
}
