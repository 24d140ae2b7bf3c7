using System.Collections.Generic;
using System.IO;
using System.Linq;
using MvvmCross.Plugins.File;

namespace QuasaDex.Data.Core.Caching
{
    /// <summary>
    /// Keeps the key-to-path map in memory and writes it, one tab-separated pair a line, to an
    /// index file in the file store after every change.
    /// </summary>
    public class NMFileCacheService : INMFileCacheService
    {
        private const string IndexFile = "filecache/index.txt";

        private readonly IMvxFileStore _fileStore;
        private readonly object _lock = new object();
        private Dictionary<string, string> _entries;

        public NMFileCacheService(IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
        }

        public bool TryGetObject(string key, out string value)
        {
            lock (_lock)
            {
                return Entries.TryGetValue(key, out value);
            }
        }

        public void PutObject(string key, string value)
        {
            lock (_lock)
            {
                Entries[key] = value;
                Save();
            }
        }

        public bool TryRemoveObject(string key)
        {
            lock (_lock)
            {
                var removed = Entries.Remove(key);
                Save();
                return removed;
            }
        }

        private Dictionary<string, string> Entries
        {
            get
            {
                if (_entries == null)
                {
                    _entries = new Dictionary<string, string>();
                    if (_fileStore.Exists(IndexFile))
                    {
                        using (var reader = new StreamReader(_fileStore.OpenRead(IndexFile)))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                var parts = line.Split('\t');
                                _entries[parts[0]] = parts[1];
                            }
                        }
                    }
                }
                return _entries;
            }
        }

        private void Save()
        {
            _fileStore.WriteFile(IndexFile, stream =>
            {
                using (var writer = new StreamWriter(stream))
                {
                    foreach (var entry in _entries.OrderBy(e => e.Key))
                    {
                        writer.WriteLine(entry.Key + "\t" + entry.Value);
                    }
                }
            });
        }
    }
}
