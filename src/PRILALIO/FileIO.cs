/*
 * Stores small SDK files (session ID, session token and legal cache) under a per-namespace root
 * folder, reading and writing them through a replaceable IDiskIO. Each FilePath value maps to a
 * fixed file name, and getPath joins that name onto RootPath. Reads, writes and deletes share one
 * static lock, so every FileIO instance in the process serializes its disk access. Text is stored
 * as UTF-8 and JSON goes through TinyJson. Read and write failures are swallowed, so callers get
 * null, default(T) or nothing instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TinyJson;

namespace PRILALIO
{
    public static partial class SDK
    {
        private class FileIO
        {
            /// <summary>
            /// Static, so the lock is shared across all FileIO instances rather than held per
            /// object.
            /// </summary>
            private static readonly System.Object DiskLock = new System.Object();

            private InternalContext InternalContext;

            public enum FilePath { SessionID, SessionToken, LegalCache }
            /// <summary>
            /// Maps each FilePath to its file name under RootPath; for example, SessionToken
            /// becomes RootPath/sessionToken. Any unmapped value falls back to a file named
            /// default.
            /// </summary>
            private string getPath(FilePath path)
            {
                switch(path)
                {
                    case FilePath.SessionID:
                        return this.getPath("sessionID");
                    case FilePath.LegalCache:
                        return this.getPath("legal");
                    case FilePath.SessionToken:
                        return this.getPath("sessionToken");
                    default:
                        return this.getPath("default");
                }
            }
            /// <summary>
            /// Joins several path segments and puts RootPath in front only when it is set.
            /// </summary>
            private string getPath(params string[] path)
            {
                List<string> subfolders = new List<string>(path);

                if (!String.IsNullOrEmpty(this.RootPath))
                    subfolders.Insert(0, this.RootPath);

                return Path.Combine(subfolders.ToArray());
            }
            /// <summary>
            /// With an empty RootPath the name is returned unchanged, so it resolves relative to
            /// the current working directory.
            /// </summary>
            private string getPath(string path)
            {
                if (String.IsNullOrEmpty(this.RootPath))
                    return path;

                return Path.Combine(this.RootPath, path);
            }

            public IDiskIO DiskIO { get; set; }

            public string RootPath { get; set; }

            /// <summary>
            /// When no rootPath is given, RootPath becomes the Unity persistent data folder plus a
            /// fixed folder and the context namespace; if the persistent folder is empty, the
            /// result stays a relative path. A null diskIO falls back to DiskIODefault.
            /// </summary>
            public FileIO(InternalContext internalContext, string rootPath = "", IDiskIO diskIO = null)
            {
                this.InternalContext = internalContext;
                this.DiskIO = diskIO ?? new DiskIODefault();

                if (string.IsNullOrEmpty(rootPath))
                {
                    string osRootPath = string.Empty;

                    #region System Folders

                    //Set the default path to the application's persistent data folder
                    osRootPath = UnityEngine.Application.persistentDataPath;

                    //Add Namespace to the end
                    if (String.IsNullOrEmpty(osRootPath))
                        this.RootPath = Path.Combine("Bluefin", this.InternalContext.Namespace);
                    else
                        this.RootPath = Path.Combine(osRootPath, "Bluefin", this.InternalContext.Namespace);


                    #endregion
                }
                else
                    this.RootPath = rootPath;
            }

            /// <summary>
            /// Returns null for a missing path so ReadText can stop early. This method takes no
            /// lock itself, so it depends on its caller holding DiskLock.
            /// </summary>
            private FileStream Read(FilePath path)
            {
                string fullPath = this.getPath(path);

                if (!this.DiskIO.PathExists(fullPath))
                    return null;

                this.InternalContext.Log($"Reading file '{fullPath}' from disk", LogLevel.L1_Debug);
                return this.DiskIO.Read(fullPath);
            }

            public string ReadText(FilePath path)
            {
                string returnValue = null;
                lock (DiskLock)
                {
                    try
                    {
                        using (var fileStream = this.Read(path))
                        {
                           // A using statement accepts a null resource, so returning here produces
                           // null without a disposal error.
                           if (fileStream == null)
                            return null;
                        
                            using (var streamReader = new StreamReader(fileStream))
                            {
                                returnValue = streamReader.ReadToEnd();
                            }
                        }
                    }
                    catch {/*Ignore errors for convenience*/ }
                }
                return returnValue;
            }
            /// <summary>
            /// Returns default(T) both when the file is missing and when the text fails to parse,
            /// so a caller cannot tell these two cases apart.
            /// </summary>
            public T ReadJSON<T>(FilePath path)
            {
                try
                {
                    var obj = ReadText(path);
                    if (obj == null) return default(T);
                    return TinyJson.JSONParser.FromJson<T>(obj);
                }
                catch
                {
                    //Ignore JSON errors for convenience
                }
                return default(T);
            }

            /// <summary>
            /// Writes under the shared lock. Any exception from DiskIO, such as an access error, is
            /// dropped after the debug log line, so a failed write goes unnoticed.
            /// </summary>
            public void Write(FilePath path, Stream data)
            {
                string fullPath = this.getPath(path);
                lock (DiskLock)
                {
                    this.InternalContext.Log($"Writing file '{fullPath}' to disk", LogLevel.L1_Debug);
                    try
                    {
                        this.DiskIO.Write(fullPath, data);
                    }
                    catch { /*Ignore errors for convenience*/ }
                }
            }
            public void Write(FilePath path, string data)
            {
                // Wraps the UTF-8 bytes in a MemoryStream, which is seekable, so the rewind in
                // DiskIODefault.Write works.
                this.Write(path, new MemoryStream(Encoding.UTF8.GetBytes(data)));
            }
            public void WriteJSON(FilePath path, Object data)
            {
                this.Write(path, JSONWriter.ToJson(data));
            }

            /// <summary>
            /// Unlike the read and write paths, this has no try/catch, so exceptions from
            /// DiskIO.Delete reach the caller.
            /// </summary>
            public void Delete(FilePath path)
            {
                string fullPath = this.getPath(path);
                lock (DiskLock)
                {
                    this.DiskIO.Delete(fullPath);
                }
            }
        }
    }
}
