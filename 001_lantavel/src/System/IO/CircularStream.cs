/*
 * Exposes a circular byte buffer of a given capacity as a Stream that can only be used in
 * sequence: writers append bytes and readers take them out through the usual Stream calls. Each
 * read and write method passes straight to the buffer's Put or Get. Length is the buffer's current
 * Size rather than an end position. Position, Seek and SetLength all throw, so callers must honour
 * CanSeek and read in order.
 */
using System;
using System.IO;

namespace System.IO
{
    public class CircularStream : Stream
    {
        private CircularBuffer<byte> _buffer;

        public CircularStream(Int32 bufferCapacity)
        {
            _buffer = new CircularBuffer<byte>(bufferCapacity);
        }

        #region Stream Members

        public override long Position
        {
            get
            {
                // Reading or setting Position always throws, matching CanSeek being false.
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }
        

        public int Capacity
        {
            get { return _buffer.Capacity; }
            // Capacity is passed through to the buffer, so it can be changed after construction.
            set { _buffer.Capacity = value; }
        }

        public override long Length
        {
            get
            {
                return _buffer.Size;
            }
        }

        public override bool CanSeek
        {
            // Position, Seek and SetLength are not supported.
            get { return false; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        #endregion

        public byte[] GetBuffer()
        {
            return _buffer.GetBuffer();
        }

        public byte[] ToArray()
        {
            return _buffer.ToArray();
        }

        #region Stream Members

        public override void  Flush()
        {
 	        // nothing  
        }

        public override void  Write(byte[] buffer, int offset, int count)
        {
            _buffer.Put(buffer, offset, count);
        }

        public override void  WriteByte(byte value)
        {
            _buffer.Put(value);
        }

        public override int  Read(byte[] buffer, int offset, int count)
        {
            return _buffer.Get(buffer, offset, count);
        }

        public override int  ReadByte()
        {
            return _buffer.Get();
        }

        /// <summary>
        /// Seek and SetLength always throw, as CanSeek tells.
        /// </summary>
        public override long  Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void  SetLength(long value)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
