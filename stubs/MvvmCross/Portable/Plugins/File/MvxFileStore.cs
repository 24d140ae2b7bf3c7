// Stand-in for the MvvmCross 5 File plugin (not served here): IMvxFileStore with the members this
// project calls, on System.IO under one root folder (the app's data folder).
using System;
using System.Collections.Generic;
using System.IO;

namespace MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        string NativePath(string path);
        bool Exists(string path);
        void EnsureFolderExists(string folderPath);
        bool TryCopy(string from, string to, bool overwrite);
        void WriteFile(string path, Action<Stream> writeMethod);
        Stream OpenWrite(string path);
        Stream OpenRead(string path);
        void WriteFile(string path, string contents);
        bool TryReadTextFile(string path, out string contents);
        bool TryMove(string from, string to, bool overwrite);
        void DeleteFile(string path);
        bool FolderExists(string folderPath);
        IEnumerable<string> GetFilesIn(string folderPath);
    }

    public class MvxFileStore : IMvxFileStore
    {
        private readonly string _rootFolder;

        public MvxFileStore(string rootFolder)
        {
            _rootFolder = rootFolder;
        }

        /// <summary>A relative path is taken under the root folder; an absolute one stays.</summary>
        public string NativePath(string path)
        {
            return Path.Combine(_rootFolder, path);
        }

        public bool Exists(string path)
        {
            return System.IO.File.Exists(NativePath(path));
        }

        public void EnsureFolderExists(string folderPath)
        {
            Directory.CreateDirectory(NativePath(folderPath));
        }

        public bool TryCopy(string from, string to, bool overwrite)
        {
            // Only IO and access errors give false here, and nothing is traced; any other
            // exception, such as an ArgumentException for a malformed path, propagates, unlike
            // MvvmCross 5, whose Try methods catch every exception, trace it as an error and
            // return false.
            try
            {
                System.IO.File.Copy(NativePath(from), NativePath(to), overwrite);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void WriteFile(string path, Action<Stream> writeMethod)
        {
            using (var stream = OpenWrite(path))
            {
                writeMethod(stream);
            }
        }

        public Stream OpenWrite(string path)
        {
            var fullPath = NativePath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            return new FileStream(fullPath, FileMode.Create, FileAccess.Write);
        }

        public Stream OpenRead(string path)
        {
            return new FileStream(NativePath(path), FileMode.Open, FileAccess.Read);
        }

        public void WriteFile(string path, string contents)
        {
            WriteFile(path, stream =>
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(contents);
                }
            });
        }

        /// <summary>False, with null contents, when the file is missing or cannot be read.</summary>
        public bool TryReadTextFile(string path, out string contents)
        {
            try
            {
                contents = System.IO.File.ReadAllText(NativePath(path));
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                contents = null;
                return false;
            }
        }

        public bool TryMove(string from, string to, bool overwrite)
        {
            // As in TryCopy, only IO and access errors give false, and any other exception
            // propagates, unlike MvvmCross 5, which catches and traces them all.
            try
            {
                System.IO.File.Move(NativePath(from), NativePath(to), overwrite);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void DeleteFile(string path)
        {
            System.IO.File.Delete(NativePath(path));
        }

        public bool FolderExists(string folderPath)
        {
            return Directory.Exists(NativePath(folderPath));
        }

        /// <summary>The files' full native paths.</summary>
        public IEnumerable<string> GetFilesIn(string folderPath)
        {
            return Directory.GetFiles(NativePath(folderPath));
        }
    }
}
