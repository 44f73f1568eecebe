extern alias lv;
using System;
using System.Linq;
using lv::lantavel;
using Xunit;
using ArrayResizer = lv::CommonObjects.ArrayResizer<int>;
using CircularStream = lv::System.IO.CircularStream;
using GisPoint = lv::GIS.Point;

namespace Tests
{
    public class BufferTests
    {
        [Fact]
        public void CircularListOverwritesTheOldestSlot()
        {
            var list = new CircularList<int>(3);
            foreach (int v in new[] { 1, 2 }) { list.Value = v; list.Next(); }
            Assert.Equal(2, list.Count);
            Assert.Equal(new[] { 1, 2 }, list.ToArray());
            foreach (int v in new[] { 3, 4 }) { list.Value = v; list.Next(); }
            Assert.Equal(3, list.Count);
            Assert.Equal(1, list.Index);
            Assert.Equal(new[] { 4, 2, 3 }, list.ToArray());
            Assert.Throws<ArgumentOutOfRangeException>(() => list[3]);
            Assert.Throws<ArgumentOutOfRangeException>(() => new CircularList<int>(0));
            list.SetAll(9);
            Assert.Equal(new[] { 9, 9, 9 }, list.ToArray());
            // a foreach that breaks early does not shorten the next one
            foreach (int v in list) break;
            Assert.Equal(3, list.Count());
        }

        [Fact]
        public void FixedCircularBufferIsFirstInFirstOutAndOverwritesWhenFull()
        {
            var b = new FixedCircularBuffer<string>(3);
            b.Add("a");
            Assert.Equal("a", b.Get());
            Assert.True(b.IsEmpty);
            foreach (var s in new[] { "b", "c", "d", "e" }) b.Add(s);
            Assert.True(b.IsFull);
            Assert.Equal(3, b.Count);
            Assert.Equal(new[] { "c", "d", "e" }, new[] { b.Get(), b.Get(), b.Get() });
            Assert.Throws<InvalidOperationException>(() => b.Get());
            b.Add("f");
            b.Clear();
            b.Add("g");
            Assert.True(b.Contains("g"));
            Assert.Equal("g", b.Get());
        }

        [Fact]
        public void ArrayBufferKeepsTheNewestOnceOverMaxSize()
        {
            var b = new ArrayBuffer<int> { MaxSize = 10, OpSize = 4 };
            for (int i = 0; i < 8; i++) b.Put(i);
            Assert.Equal(new[] { 4, 5, 6, 7 }, b.GetLastContainers());
            Assert.Equal(8, b.GetBuffer().Count);
            for (int i = 8; i < 12; i++) b.Put(i);
            Assert.Equal(new[] { 8, 9, 10, 11 }, b.GetLastContainers());
            Assert.Equal(new[] { 8, 9, 10, 11 }, b.GetBuffer());
            Assert.Equal("4", b.ToString());
        }

        [Fact]
        public void CircularStreamGivesBytesBackInOrder()
        {
            var s = new CircularStream(8);
            Assert.False(s.CanSeek);
            s.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);
            var read = new byte[3];
            Assert.Equal(3, s.Read(read, 0, 3));
            Assert.Equal(new byte[] { 1, 2, 3 }, read);
            s.Write(new byte[] { 6, 7, 8, 9, 10, 11 }, 0, 6);
            Assert.Equal(8, s.Length);
            Assert.Equal(new byte[] { 4, 5, 6, 7, 8, 9, 10, 11 }, s.ToArray());
            Assert.Throws<InvalidOperationException>(() => s.WriteByte(13));
            s.Capacity = 10;
            s.WriteByte(12);
            Assert.Equal(4, s.ReadByte());
            var rest = new byte[20];
            Assert.Equal(8, s.Read(rest, 0, 20));
            Assert.Equal(new byte[] { 5, 6, 7, 8, 9, 10, 11, 12 }, rest.Take(8));
            Assert.Equal(0, s.Length);
            Assert.Equal(0, s.Read(rest, 0, 20));
        }

        [Fact]
        public void ResizerMonitorAndPointCompareAsDocumented()
        {
            var r = new ArrayResizer();
            Assert.Equal(new[] { 1, 1, 2, 2, 3, 3 }, r.Resize(new[] { 1, 2, 3 }, 6));
            var input = new[] { 1, 2, 3 };
            var same = r.Resize(input, 2);
            Assert.Equal(input, same);
            Assert.NotSame(input, same);

            var m = new NewObjectMonitor<string>();
            Assert.True(m.IsNew("x"));
            Assert.False(m.IsNew("x"));
            Assert.True(m.IsNew(null));
            Assert.False(m.IsNew(null));
            Assert.True(m.IsNew("x"));

            Assert.True(new GisPoint(1, 2).Equals(new GisPoint(1, 2)));
            Assert.False(new GisPoint(1, 2).Equals(new GisPoint(2, 1)));
            Assert.False(new GisPoint(1, 2).Equals(null));
            Assert.False(new GisPoint(1, 2).Equals("1,2"));
        }
    }
}
