// Stand-in for Akavache's blob caches: each cache persists for real as one JSON file under the app's data folder
// (LocalApplicationData/BlobCache.ApplicationName), one entry a key, in the order written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null);
        IObservable<T> GetObject<T>(string key);
        IObservable<IEnumerable<string>> GetAllKeys();
        IObservable<Unit> InvalidateObject<T>(string key);
    }

    public static class BlobCache
    {
        private static IBlobCache localMachine;
        private static IBlobCache userAccount;

        public static string ApplicationName { get; set; } = "MDSS";

        public static IBlobCache LocalMachine => localMachine ??= new Sqlite3.SQLitePersistentBlobCache(PathFor("blobs"));

        public static IBlobCache UserAccount => userAccount ??= new Sqlite3.SQLitePersistentBlobCache(PathFor("userblobs"));

        private static string PathFor(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ApplicationName, name + ".json");
        }
    }
}

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        private readonly string path;
        private readonly object gate = new object();

        public SQLitePersistentBlobCache(string path)
        {
            this.path = path;
        }

        private JObject Read()
        {
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private void Write(JObject entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, entries.ToString(Formatting.None));
        }

        /// <summary>
        /// absoluteExpiration is ignored, so entries never expire here, whereas Akavache drops an
        /// entry once its expiration passes.
        /// </summary>
        public IObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            lock (gate)
            {
                var entries = Read();
                entries.Remove(key);
                entries[key] = JToken.FromObject(value);
                Write(entries);
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<T> GetObject<T>(string key)
        {
            lock (gate)
            {
                var entry = Read()[key];
                return entry == null
                    ? Observable.Throw<T>(new KeyNotFoundException(key))
                    : Observable.Return(entry.ToObject<T>());
            }
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            lock (gate)
            {
                return Observable.Return(Read().Properties().Select(p => p.Name).ToList().AsEnumerable());
            }
        }

        public IObservable<Unit> InvalidateObject<T>(string key)
        {
            lock (gate)
            {
                var entries = Read();
                entries.Remove(key);
                Write(entries);
            }
            return Observable.Return(Unit.Default);
        }
    }
}
