/*
 * Keeps a ring buffer of fixed size. Callers write the slot at the insert index through Value and
 * then call Next, so once the buffer is full the oldest item is overwritten. The list is its own
 * enumerator, so only one enumeration can run at a time, and it walks the array slots 0 to Count -
 * 1 rather than insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace lantavel
{
    public class CircularList<T> : IEnumerable<T>, IEnumerator<T>
    {
        protected T[] items;
        protected int idx;     // index of next insert
        protected bool loaded; // array filled? (changes Count property and indexer)

        // for IEnumerator only
        protected int enumIdx; // index for enumerator

        public CircularList( int numItems )
        {

            if (numItems <= 0) throw new ArgumentOutOfRangeException("Size must be a positive number.");

            items = new T[numItems];
            idx = 0;
            loaded = false;
            enumIdx = -1;
        }

        public int Index
        {
            get
            {
                return idx;
            }
        }

        /// <summary>
        /// Reads or writes the slot at the insert index; the index does not move until Next is
        /// called.
        /// </summary>
        public T Value
        {
            get
            {
                return this.items[this.idx];
            }
            set
            {
                this.items[this.idx] = value;
            }
        }

        public int Count
        {
            get
            {
                // Before the first wrap, only the slots below idx hold data; after it, all slots
                // do. For example, with capacity 3, four writes followed by Next leave idx at 1
                // and Count at 3.
                return this.loaded ? this.items.Length : this.idx;
            }
        }

        public int Length
        {

            get
            {
                return this.items.Length;
            }
        }

        /// <summary>
        /// Indexes the underlying array directly and checks against capacity, not against Count.
        /// </summary>
        public T this[int index]
        {
            get
            {
                this.RangeCheck(index);
                return this.items[index];
            }
            set
            {
                this.RangeCheck(index);
                this.items[index] = value;
            }
        }

        public void Next()
        {
            this.idx++;
            // Wrapping to slot 0 marks the buffer as full, and it stays full until Clear.
            if (this.idx == this.items.Length)
            {
                this.idx = 0;
                this.loaded = true;
            }
        }

        public void Clear()
        {
            this.idx = 0;
            Array.Clear(this.items, 0, this.items.Length);
            this.loaded = false;
        }

        /// <summary>
        /// Leaves the buffer full with the insert index at the first slot.
        /// </summary>
        public void SetAll(T val)
        {
            this.idx = 0;
            this.loaded = true;
            for (int i = 0; i < this.items.Length; i++)
            {
                this.items[i] = val;
            }
        }

        protected void RangeCheck(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException("index");
            if (index >= this.items.Length) throw new ArgumentOutOfRangeException("index");
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        public T Current
        {
            get
            {
                return this[this.enumIdx];
            }
        }
        public void Dispose()
        {
            // foreach disposes the enumerator when it ends or breaks, so the next one starts from
            // the first slot.
            this.Reset();
        }
        object IEnumerator.Current
        {
            get
            {
                return this[this.enumIdx];
            }
        }

        /// <summary>
        /// At the end the position resets, so a later foreach on the same instance starts again
        /// from the first slot.
        /// </summary>
        public bool MoveNext()
        {
            this.enumIdx++;
            bool hasMore = this.enumIdx < this.Count;
            if (!hasMore)
            {
                this.Reset();
            }
            return hasMore;
        }

        public void Reset()
        {
            this.enumIdx = -1;
        }

    }
}
