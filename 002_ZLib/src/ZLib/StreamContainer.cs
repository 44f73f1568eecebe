/*
 * Holds one file for transfer: its directory, name, byte length, chunk size in KB, sender tag and
 * an open content stream. Passing a path to the constructor or to ReadFile splits the path and
 * opens the file for reading. OpenFileStream instead creates a file for writing. Clone copies only
 * the metadata, so the copy needs SetStream or an Open call before its stream can be used.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
namespace ZLib
{
    public class StreamContainer
    {
        public int Length=0;
        public Stream ContentStream=null;
        public string FileName;
        public string DirName;
        public string Sender=null;   // the Remoting channel of the sender!
        /// <summary>
        /// The sender multiplies this by 1000, so the default 50 gives chunks of 50,000 bytes.
        /// </summary>
        private int maxChunkSizeKB=50; 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StreamContainer() { }
        /// <summary>
        /// sets the FileName and DirName from the complete path, then
        /// calls ReadFile
        /// </summary>
        /// <param name="FileName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StreamContainer(string FileName) 
        {   maxChunkSizeKB = 50; 
            ReadFile(FileName); 
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual StreamContainer Clone()
        {
            StreamContainer clone = new StreamContainer();
            clone.DirName = DirName;
            clone.FileName = FileName;
            // Copies through the property, so a subclass of the clone sees the same setter path.
            clone.MaxChunkSizeKB = MaxChunkSizeKB;
            clone.Length = Length;
            return clone;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetStream(Stream stream) { ContentStream = stream; }
        public int MaxChunkSizeKB
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { maxChunkSizeKB = value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return maxChunkSizeKB; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OpenDefaultFileStream()
        {
            OpenFileStream(FileName);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OpenFileStream(string FilePath)
        {
            // FileMode.Create makes a new file or truncates an existing one to zero length.
            ContentStream = new FileStream(FilePath, FileMode.Create);
        }
         /// <summary>
            /// sets the FileName and DirName from the complete path, then
            /// opens the file for reading.
            /// </summary>
            /// <param name="FilePath"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void ReadFile(string FilePath)
        {
            try
            {
                // Example: C:\data\a.txt gives DirName C:\data and FileName a.txt.
                DirName = Path.GetDirectoryName(FilePath);
                FileName = Path.GetFileName(FilePath);
                FileInfo fi = new FileInfo(FilePath);
                Length = (int)fi.Length;
                ContentStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception x)
            {
                // Errors are logged, not thrown. If the open fails, ContentStream keeps its
                // earlier value, which is null for a new container, so callers must check it.
                BaseComm.AddStaticDiagMess(MessageLevel.Error, "StreamContainer.Readfile(): Can not create stream container from file: " + x.Message + "  filePath: "+FilePath);
            }
        }


    }
}
