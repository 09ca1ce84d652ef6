/*
 * Disk access contract used by FileIO, which lets another storage layer be injected in place of
 * DiskIODefault.
 */
using System.IO;
using System.IO.Compression;
using TinyJson;


namespace PRILALIO
{
    public static partial class SDK
    {
        public interface IDiskIO
        {
            FileStream Read(string path);
            void Write(string path, Stream data);

            bool PathExists(string path);
            void Delete(string path);
        }
    }
}
