/*
 * Wraps a file path as a SharpZipLib static data source and opens a new read-only stream on that
 * file each time GetSource is called.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace StaticFileSource
{
    internal class FileStaticDataSource : IStaticDataSource
    {
        private string fileName;

        public FileStaticDataSource(string fileName)
        {
            this.fileName = fileName;
        }

        public Stream GetSource()
        {
            return File.OpenRead(this.fileName);
        }
    }
}
