// Stand-in for Unity Addressables (UnityEngine.AddressableAssets): a catalogue of keys registered
// by the host's part, downloads that take game time and mark the key cached in a file in
// Application.persistentDataPath, loads and instances of the registered prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.Exceptions;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace UnityEngine.AddressableAssets
{
    /// <summary>Thrown for a key the catalogue does not have.</summary>
    public class InvalidKeyException : Exception
    {
        /// <summary>The key.</summary>
        public object Key { get; }

        /// <summary>An exception for that key.</summary>
        public InvalidKeyException(object key) : base($"No Location found for Key={key}")
        {
            Key = key;
        }
    }

    /// <summary>The Addressables entry points the app calls, plus the host's catalogue API.</summary>
    public static class Addressables
    {
        /// <summary>Game seconds a download takes.</summary>
        private const float DownloadSeconds = 1f;

        private static readonly Catalogue catalogue = new Catalogue();
        private static readonly List<GameObject> instances = new List<GameObject>();
        private static readonly List<Operation> live = new List<Operation>();
        private static bool initialized;
        private static string nextDownloadError;

        static Addressables()
        {
            Engine.ResetHooks += () =>
            {
                catalogue.Entries.Clear();
                instances.Clear();
                live.Clear();
                initialized = false;
                nextDownloadError = null;
            };
        }

        /// <summary>Host API: adds a key of downloadSize bytes; with a prefab it is a GameObject asset, else a scene.</summary>
        public static void RegisterKey(string key, long downloadSize, GameObject prefab = null)
        {
            catalogue.Entries[key] = new Entry(key, downloadSize, prefab);
        }

        /// <summary>Host API: the next download fails with this web request error (e.g. "No Internet Connection").</summary>
        public static void FailNextDownload(string error)
        {
            nextDownloadError = error;
        }

        /// <summary>The locators; empty until InitializeAsync has finished.</summary>
        public static IEnumerable<IResourceLocator> ResourceLocators => initialized ? new IResourceLocator[] { catalogue } : new IResourceLocator[0];

        /// <summary>Loads the catalogue (next frame).</summary>
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            return new AsyncOperationHandle<IResourceLocator>(Track(Operation.Run(0f, 0, () =>
            {
                initialized = true;
                return catalogue;
            })));
        }

        /// <summary>Bytes still to download for key (0 when cached); throws InvalidKeyException for an unknown key.</summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            var entry = Find(key) ?? throw new InvalidKeyException(key);
            return new AsyncOperationHandle<long>(Track(Operation.Run(0f, 0, () => IsCached(entry) ? 0L : entry.Size)));
        }

        /// <summary>Downloads key's content and marks it cached; the result is its location.</summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            return new AsyncOperationHandle(Track(Load(key, typeof(object), entry => entry)));
        }

        /// <summary>Downloads if needed and returns the registered prefab.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return new AsyncOperationHandle<TObject>(Track(Load(key, typeof(TObject), entry => entry.Prefab)));
        }

        /// <summary>Downloads if needed and instantiates the registered prefab under parent.</summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return new AsyncOperationHandle<GameObject>(Track(Load(key, typeof(GameObject), entry =>
            {
                var instance = Object.Instantiate(entry.Prefab, parent, instantiateInWorldSpace);
                instance.name = entry.Prefab.name;
                instances.Add(instance);
                return instance;
            })));
        }

        /// <summary>Destroys an instance made by InstantiateAsync; false for other objects.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (!instances.Remove(instance))
            {
                return false;
            }
            Object.Destroy(instance);
            return true;
        }

        /// <summary>Releases the operation whose result is obj (null is ignored).</summary>
        public static void Release(object obj)
        {
            var op = obj == null ? null : live.FirstOrDefault(o => ReferenceEquals(o.Result, obj));
            live.Remove(op);
        }

        /// <summary>Releases the handle's operation.</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            live.Remove(handle.op);
        }

        /// <summary>Releases the handle's operation.</summary>
        public static void Release(AsyncOperationHandle handle)
        {
            live.Remove(handle.op);
        }

        private static Operation Track(Operation op)
        {
            live.Add(op);
            return op;
        }

        private static Entry Find(object key) => key is string name && catalogue.Entries.TryGetValue(name, out var entry) ? entry : null;

        /// <summary>Downloads the entry (if not cached), then runs result; a wrong key or type fails.</summary>
        private static Operation Load(object key, Type type, Func<Entry, object> result)
        {
            var entry = Find(key);
            if (entry == null || (type != typeof(object) && !type.IsAssignableFrom(entry.ResourceType)))
            {
                return Operation.Run(0f, 0, () => throw new InvalidKeyException(key));
            }
            bool download = !IsCached(entry) && entry.Size > 0;
            string error = download ? nextDownloadError : null;
            if (download)
            {
                nextDownloadError = null;
            }
            return Operation.Run(download ? DownloadSeconds : 0f, download ? entry.Size : 0, () =>
            {
                if (error != null)
                {
                    throw new RemoteProviderException("Unable to load asset bundle from", entry, new UnityWebRequestResult(error));
                }
                if (download)
                {
                    Directory.CreateDirectory(Application.persistentDataPath);
                    File.AppendAllLines(CacheFile, new[] { entry.PrimaryKey });
                }
                return result(entry);
            });
        }

        private static string CacheFile => Path.Combine(Application.persistentDataPath, "addressables-cache.txt");

        private static bool IsCached(Entry entry) => File.Exists(CacheFile) && File.ReadAllLines(CacheFile).Contains(entry.PrimaryKey);

        /// <summary>A registered key.</summary>
        private class Entry : IResourceLocation
        {
            public Entry(string key, long size, GameObject prefab)
            {
                PrimaryKey = key;
                Size = size;
                Prefab = prefab;
            }

            public string PrimaryKey { get; }
            public Type ResourceType => Prefab != null ? typeof(GameObject) : typeof(SceneInstance);
            public long Size { get; }
            public GameObject Prefab { get; }
        }

        /// <summary>The one locator: the registered keys.</summary>
        private class Catalogue : IResourceLocator
        {
            public readonly Dictionary<string, Entry> Entries = new Dictionary<string, Entry>();

            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                var entry = Find(key);
                locations = entry != null && (type == null || type.IsAssignableFrom(entry.ResourceType))
                    ? new List<IResourceLocation> { entry } : null;
                return locations != null;
            }
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    /// <summary>Maps keys to locations.</summary>
    public interface IResourceLocator
    {
        /// <summary>The locations of key's content of that type; false when there are none.</summary>
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}
