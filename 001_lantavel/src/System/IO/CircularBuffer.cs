namespace System.IO
{
    /// <summary>
    /// First-in first-out ring of Capacity items. Put adds at the tail and throws when the ring
    /// is full; Get takes from the head, the single Get throws when it is empty and the array Get
    /// returns how many items it took. Size is the number of items held.
    /// </summary>
    public class CircularBuffer<T>
    {
        private T[] buffer;
        private int head;
        private int size;

        public CircularBuffer(int capacity)
        {
            buffer = new T[capacity];
        }

        public int Size
        {
            get { return size; }
        }

        /// <summary>
        /// Setting it keeps the items held, in order; it cannot go below Size.
        /// </summary>
        public int Capacity
        {
            get { return buffer.Length; }
            set
            {
                if (value < size) throw new ArgumentOutOfRangeException("value", "Capacity is below the number of items held");
                T[] items = ToArray();
                buffer = new T[value];
                Array.Copy(items, buffer, size);
                head = 0;
            }
        }

        public void Put(T item)
        {
            if (size == buffer.Length) throw new InvalidOperationException("Circular buffer is full");
            buffer[(head + size) % buffer.Length] = item;
            size++;
        }

        public void Put(T[] src, int offset, int count)
        {
            if (count > buffer.Length - size) throw new InvalidOperationException("Circular buffer is full");
            for (int i = 0; i < count; i++) Put(src[offset + i]);
        }

        public T Get()
        {
            if (size == 0) throw new InvalidOperationException("Circular buffer is empty");
            T item = buffer[head];
            buffer[head] = default(T);
            head = (head + 1) % buffer.Length;
            size--;
            return item;
        }

        public int Get(T[] dst, int offset, int count)
        {
            int n = Math.Min(count, size);
            for (int i = 0; i < n; i++) dst[offset + i] = Get();
            return n;
        }

        /// <summary>
        /// The ring's storage array itself, in slot order.
        /// </summary>
        public T[] GetBuffer()
        {
            return buffer;
        }

        /// <summary>
        /// A copy of the items held, oldest first; nothing is taken out.
        /// </summary>
        public T[] ToArray()
        {
            T[] items = new T[size];
            for (int i = 0; i < size; i++) items[i] = buffer[(head + i) % buffer.Length];
            return items;
        }
    }
}
