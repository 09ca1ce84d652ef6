/*
 * Default IDiskIO implementation that maps reads, writes, existence checks and deletes directly
 * onto the local file system through System.IO.
 */
using System.IO;

namespace PRILALIO
{
    public static partial class SDK
    {
        private class DiskIODefault : IDiskIO
        {
            public DiskIODefault() { }

            public FileStream Read(string path)
            {
                // A missing file yields null rather than an exception, so callers must check the
                // result before using the stream.
                if (!File.Exists(path)) return null;
                return File.OpenRead(path);
            }

            public void Write(string path, Stream data)
            {
                FileInfo file = new FileInfo(path);
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }
                using (FileStream writer = File.Create(path))
                {
                    // Rewinds the source so the whole stream is written even if it was already
                    // read, which requires the stream to be seekable.
                    data.Seek(0, SeekOrigin.Begin);
                    data.CopyTo(writer);
                }
            }

            public bool PathExists(string path)
            {
                return File.Exists(path) || Directory.Exists(path);
            }

            public void Delete(string path)
            {
                File.Delete(path);
            }
        }
			
    }
}
