// Stand-in for Realm (not served here): one process-wide store of RealmObjects, kept as JSON in
// the file default.realm.json under DefaultFolder. Objects are read from the file once and then
// handed out as the same instances; changes reach the file when a write transaction commits.
// Writes hold a lock, so other threads wait for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    public class Realm
    {
        private const string FileName = "default.realm.json";

        private static readonly object _lock = new object();
        private static string _loadedPath;
        private static JObject _stored;
        private static Dictionary<string, List<RealmObject>> _objects;
        private static Transaction _transaction;

        private Realm()
        {
        }

        /// <summary>
        /// Folder of the file; unless set, the user's home folder, where Realm keeps its default
        /// file (on Android the app's files folder). A change takes effect on the next GetInstance.
        /// </summary>
        public static string DefaultFolder
        {
            get { return _defaultFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); }
            set { _defaultFolder = value; }
        }

        private static string _defaultFolder;

        public static Realm GetInstance()
        {
            lock (_lock)
            {
                var path = Path.Combine(DefaultFolder, FileName);
                if (path != _loadedPath)
                {
                    _stored = File.Exists(path)
                        ? JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                        : new JObject();
                    _objects = new Dictionary<string, List<RealmObject>>();
                    _loadedPath = path;
                }
            }
            return new Realm();
        }

        /// <summary>
        /// The stored objects of T at this moment.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            lock (_lock)
            {
                return ObjectsOf(typeof(T)).Cast<T>().ToList().AsQueryable();
            }
        }

        public Transaction BeginWrite()
        {
            Monitor.Enter(_lock);
            if (_transaction != null)
            {
                Monitor.Exit(_lock);
                throw new InvalidOperationException("A write transaction is already open.");
            }
            var snapshot = _objects.ToDictionary(pair => pair.Key, pair => new List<RealmObject>(pair.Value));
            _transaction = new Transaction(snapshot);
            return _transaction;
        }

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Stores the object; throws when another object of its class has the same primary key.
        /// </summary>
        public void Add(RealmObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            var objects = WritableObjectsOf(obj.GetType());
            var primaryKey = obj.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);
            if (primaryKey != null && objects.Any(o => Equals(primaryKey.GetValue(o), primaryKey.GetValue(obj))))
            {
                throw new InvalidOperationException("An object with the primary key " + primaryKey.GetValue(obj) + " already exists.");
            }
            objects.Add(obj);
        }

        public void Remove(RealmObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            WritableObjectsOf(obj.GetType()).Remove(obj);
        }

        internal static void Save()
        {
            var stored = (JObject)_stored.DeepClone();
            foreach (var pair in _objects)
            {
                stored[pair.Key] = JArray.FromObject(pair.Value);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_loadedPath));
            File.WriteAllText(_loadedPath + ".tmp", stored.ToString(Formatting.None));
            File.Move(_loadedPath + ".tmp", _loadedPath, true);
            _stored = stored;
        }

        internal static void EndWrite(Transaction transaction, Dictionary<string, List<RealmObject>> rollbackTo)
        {
            if (_transaction != transaction)
            {
                return;
            }
            if (rollbackTo != null)
            {
                _objects = rollbackTo;
            }
            _transaction = null;
            Monitor.Exit(_lock);
        }

        private static List<RealmObject> WritableObjectsOf(Type type)
        {
            if (_transaction == null || !Monitor.IsEntered(_lock))
            {
                throw new InvalidOperationException("Objects can only be added or removed in a write transaction.");
            }
            return ObjectsOf(type);
        }

        private static List<RealmObject> ObjectsOf(Type type)
        {
            List<RealmObject> objects;
            if (!_objects.TryGetValue(type.FullName, out objects))
            {
                objects = new List<RealmObject>();
                var stored = _stored[type.FullName] as JArray;
                if (stored != null)
                {
                    foreach (var item in stored)
                    {
                        objects.Add((RealmObject)item.ToObject(type));
                    }
                }
                _objects[type.FullName] = objects;
            }
            return objects;
        }
    }
}
