/*
 * Holds a zip archive that lives in a file on disk while SharpZipLib updates it. An update either
 * writes to a temporary file, obtained from GetTemporaryOutput or MakeTemporaryCopy, which
 * ConvertTemporaryToFinal later swaps in, or it rewrites the original through OpenForDirectUpdate.
 * The temporary stream and name are shared between these calls, so ConvertTemporaryToFinal needs
 * one of the temporary methods to have run first.
 */
using System;
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
    public class DiskArchiveStorage : BaseArchiveStorage
    {
        private Stream temporaryStream;
        private string fileName;
        private string temporaryName;

        public DiskArchiveStorage(ZipFile file, FileUpdateMode updateMode): base (updateMode)
        {

            // Only archives opened from a path have a Name, and files are later moved and reopened
            // by that name.
            if (file.Name == null)
            {
                throw new ZipException("Cant handle non file archives");
            }

            this.fileName = file.Name;
        }

        public DiskArchiveStorage(ZipFile file): this( file, FileUpdateMode.Safe )
        {

        }

        public override Stream GetTemporaryOutput()
        {
            // A later call derives a new unique name next to the previous temporary file. The
            // first call uses a system temp file, which Path.GetTempFileName creates empty, so
            // OpenWrite finds it.
            if (this.temporaryName != null)
            {
                this.temporaryName = this.GetTempFileName(this.temporaryName, true);
                this.temporaryStream = File.OpenWrite(this.temporaryName);
            }
            else
            {
                this.temporaryName = Path.GetTempFileName();
                this.temporaryStream = File.OpenWrite(this.temporaryName);
            }
            return temporaryStream;
        }

        public override Stream ConvertTemporaryToFinal()
        {
            Stream result;
            string moveTempName;
            bool newFileCreated;
            if (this.temporaryStream == null)
            {
                throw new ZipException("No temporary stream has been created");
            }
            result = null;
            // The backup name is not created on disk, because File.Move needs its destination to
            // be absent.
            moveTempName = this.GetTempFileName(this.fileName, false);
            newFileCreated = false;
            try
            {
                // The temporary file is closed first. The original then moves aside, the temporary
                // takes its name, the backup is deleted, and the result is reopened for reading.
                this.temporaryStream.Close();
                File.Move(this.fileName, moveTempName);
                File.Move(this.temporaryName, this.fileName);
                newFileCreated = true;
                File.Delete(moveTempName);
                result = File.OpenRead(this.fileName);
            }
            catch (Exception)
            {
                result = null;
                // A failure before the new file is in place restores the backup and discards the
                // temporary. A failure after that keeps the new file, and either way the exception
                // is rethrown.
                if (!newFileCreated)
                {
                    File.Move(moveTempName, this.fileName);
                    File.Delete(this.temporaryName);
                }
                throw;
            }
            return result;
        }

        public override Stream MakeTemporaryCopy(Stream stream)
        {
            // Closing the caller's stream releases its handle on the original before the copy.
            stream.Close();
            this.temporaryName = this.GetTempFileName(this.fileName, true);
            // Overwrite is needed because GetTempFileName has already created an empty file under
            // this name.
            File.Copy(this.fileName, this.temporaryName, true);
            this.temporaryStream = new FileStream(
            this.temporaryName, FileMode.Open, FileAccess.ReadWrite);
            return this.temporaryStream;
        }

        public override Stream OpenForDirectUpdate(Stream current)
        {
            Stream result;
            // A writable current stream is reused as is; a read-only one is closed and the
            // original is reopened for reading and writing.
            if (current == null || !current.CanWrite)
            {
                if (current != null)
                {
                    current.Close();
                }
                result = new FileStream(this.fileName, FileMode.Open,
                FileAccess.ReadWrite);
            }
            else
            {
                result = current;
            }
            return result;
        }

        public override void Dispose()
        {
            if (this.temporaryStream != null)
            {
                this.temporaryStream.Close();
            }
        }

        /// <summary>
        /// Builds names as original.{second}{counter}, for example data.zip.371 for second 37 on
        /// the first try, and raises the counter until no such file exists. With makeTempFile the
        /// empty file is created to claim the name, and a failed create reseeds from the current
        /// second.
        /// </summary>
        private string GetTempFileName(string original, bool makeTempFile)
        {
            string result;
            int counter;
            int suffixSeed;
            string newName;
            FileStream stream;
            result = null;
            if (original == null)
            {
                result = Path.GetTempFileName();
            }
            else
            {
                counter = 0;
                suffixSeed = DateTime.Now.Second;
                while (result == null)
                {
                    counter++;
                    newName = string.Format("{0}.{1}{2}", original, suffixSeed, counter);
                    if (!File.Exists(newName))
                    {
                        if (makeTempFile)
                        {
                            try
                            {
                                using (stream = File.Create(newName))
                                {
                                }
                                result = newName;
                            }
                            catch
                            {
                                // Only a name that another writer took in the meantime is worth
                                // another try; any other failure, such as a folder that cannot be
                                // written, goes to the caller.
                                if (!File.Exists(newName))
                                {
                                    throw;
                                }
                                suffixSeed = DateTime.Now.Second;
                            }
                        }
                        else
                        {
                            result = newName;
                        }
                    }
                }
            }
            return result;
        }
    }
}
