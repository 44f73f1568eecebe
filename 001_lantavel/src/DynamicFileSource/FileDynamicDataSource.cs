/*
 * Supplies entry data to SharpZipLib by opening the file at the given name for reading; the entry
 * argument is not used, and a null name yields a null stream.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DynamicFileSource
{
    internal class FileDynamicDataSource : IDynamicDataSource
    {
        public FileDynamicDataSource()
        {
        }

        public Stream GetSource(ZipEntry entry, string name)
        {
            Stream stream = null;
            if (name != null)
            {
                stream = File.OpenRead(name);
            }
            return stream;
        }
    }
}
