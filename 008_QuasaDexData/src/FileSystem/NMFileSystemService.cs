using System;
using System.IO;

namespace QuasaDex.Data.Core.FileSystem
{
    public class NMFileSystemService : INMFileSystemService
    {
        public DateTime GetLastWriteTime(string absolutePath)
        {
            return File.GetLastWriteTime(absolutePath);
        }
    }
}
