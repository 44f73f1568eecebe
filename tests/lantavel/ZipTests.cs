extern alias lv;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using BZip2 = lv::ICSharpCode.SharpZipLib.BZip2.BZip2;
using DiskArchiveStorage = lv::ICSharpCode.SharpZipLib.Zip.DiskArchiveStorage;
using GZipOutputStream = lv::ICSharpCode.SharpZipLib.GZip.GZipOutputStream;
using ScanEventArgs = lv::ICSharpCode.SharpZipLib.Core.ScanEventArgs;
using DirectoryEventArgs = lv::ICSharpCode.SharpZipLib.Core.DirectoryEventArgs;
using ScanFailureEventArgs = lv::ICSharpCode.SharpZipLib.Core.ScanFailureEventArgs;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;

namespace Tests
{
    public class ZipTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "zip-tests-" + Guid.NewGuid().ToString("N"));
        readonly byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 17)).ToArray();

        public ZipTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void GZipOutputIsReadByAStandardGzipReader()
        {
            var packed = new MemoryStream();
            using (var gz = new GZipOutputStream(packed) { IsStreamOwner = false })
            {
                gz.Write(data, 0, 3000);
                gz.Write(data, 3000, 2000);
            }
            Assert.Equal(new byte[] { 0x1f, 0x8b, 8 }, packed.ToArray().Take(3));
            var unpacked = new MemoryStream();
            new GZipStream(new MemoryStream(packed.ToArray()), CompressionMode.Decompress).CopyTo(unpacked);
            Assert.Equal(data, unpacked.ToArray());

            // Finish, then Dispose: the footer is written once
            var finished = new MemoryStream();
            var twice = new GZipOutputStream(finished) { IsStreamOwner = false };
            twice.Write(data, 0, 100);
            twice.Finish();
            long length = finished.Length;
            twice.Dispose();
            Assert.Equal(length, finished.Length);
        }

        [Fact]
        public void BZip2CompressThenDecompressGivesTheInput()
        {
            var packed = new MemoryStream();
            BZip2.Compress(new MemoryStream(data), packed, 9);
            var unpacked = new MemoryStream();
            BZip2.Decompress(new MemoryStream(packed.ToArray()), unpacked);
            Assert.Equal(data, unpacked.ToArray());
            Assert.Throws<ArgumentNullException>(() => BZip2.Compress(null, new MemoryStream(), 9));
        }

        [Fact]
        public void ZipUpdateOnDiskAddsAnEntryFromAFile()
        {
            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "hello zip");
            string zipPath = Path.Combine(dir, "z.zip");
            using (var zip = ZipFile.Create(zipPath)) { zip.BeginUpdate(); zip.CommitUpdate(); }

            var assembly = typeof(GZipOutputStream).Assembly;
            var source = (IStaticDataSource)Activator.CreateInstance(assembly.GetType("StaticFileSource.FileStaticDataSource"), file);
            using (var zip = new ZipFile(zipPath))
            {
                zip.BeginUpdate(new DiskArchiveStorage(zip));
                zip.Add(source, "a.txt");
                zip.CommitUpdate();
            }
            using (var zip = new ZipFile(zipPath))
                Assert.Equal("hello zip", new StreamReader(zip.GetInputStream(zip.GetEntry("a.txt"))).ReadToEnd());
            Assert.Equal(new[] { "a.txt", "z.zip" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));

            var dynamicSource = (IDynamicDataSource)Activator.CreateInstance(assembly.GetType("DynamicFileSource.FileDynamicDataSource"));
            using (var s = dynamicSource.GetSource(null, file))
                Assert.Equal("hello zip", new StreamReader(s).ReadToEnd());
            Assert.Null(dynamicSource.GetSource(null, null));

            // a temporary copy that cannot be created fails instead of retrying forever
            string gone = Path.Combine(dir, "gone");
            Directory.CreateDirectory(gone);
            File.Copy(zipPath, Path.Combine(gone, "z.zip"));
            using (var zip = new ZipFile(Path.Combine(gone, "z.zip")))
            {
                var storage = new DiskArchiveStorage(zip);
                Directory.Delete(gone, true);
                var copy = System.Threading.Tasks.Task.Run(() => storage.MakeTemporaryCopy(new MemoryStream()));
                Assert.True(((IAsyncResult)copy).AsyncWaitHandle.WaitOne(5000));
                Assert.IsType<DirectoryNotFoundException>(copy.Exception.InnerException);
            }

            var scan = new DirectoryEventArgs(dir, true);
            Assert.IsAssignableFrom<ScanEventArgs>(scan);
            Assert.True(scan.ContinueRunning && scan.HasMatchingFiles);
            Assert.True(new ScanFailureEventArgs(file, new IOException()).ContinueRunning);
        }
    }
}
