// Stand-in for Unity's ScriptableObject, Resources, JsonUtility and PlayerPrefs: JSON assets, Unity's field rules, a prefs file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>A data asset.</summary>
    public class ScriptableObject : Object
    {
        /// <summary>A new instance of T.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>A new instance of the type.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.objName = "";
            return so;
        }
    }

    /// <summary>Assets by path: JSON files under &lt;app&gt;/Resources, plus objects the host registers.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Host API: makes an object (a prefab, a sprite...) loadable at the path.</summary>
        public static void Register(string path, Object asset) => registered[path] = asset;

        /// <summary>The asset at the path, or null.</summary>
        public static Object Load(string path) => Load(path, typeof(Object));

        /// <summary>The asset of type T at the path, or null.</summary>
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        /// <summary>The asset of the type at the path, or null.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.TryGetValue(path, out var o) && o)
            {
                if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance))
                {
                    return go.GetComponent(systemTypeInstance);
                }
                return systemTypeInstance.IsInstanceOfType(o) ? o : null;
            }
            var file = Path.Combine(Root, path + ".json");
            return File.Exists(file) ? FromFile(file, path, systemTypeInstance) : null;
        }

        /// <summary>Every asset of type T in the folder (and below).</summary>
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        /// <summary>Every asset of the type in the folder (and below).</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var result = new List<Object>();
            var prefix = path.TrimEnd('/') + "/";
            foreach (var kv in registered.OrderBy(k => k.Key, StringComparer.Ordinal))
            {
                if ((kv.Key.StartsWith(prefix) || path == "") && systemTypeInstance.IsInstanceOfType(kv.Value) && kv.Value)
                {
                    result.Add(kv.Value);
                }
            }
            var dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
                    var o = FromFile(file, rel.Substring(0, rel.Length - 5), systemTypeInstance);
                    if (o != null)
                    {
                        result.Add(o);
                    }
                }
            }
            return result.ToArray();
        }

        // A ScriptableObject from JSON: its type is the file's "m_Script" entry, else the requested type, else the file name.
        static Object FromFile(string file, string path, Type wanted)
        {
            if (loaded.TryGetValue(path, out var cached) && cached)
            {
                return wanted.IsInstanceOfType(cached) ? cached : null;
            }
            var json = File.ReadAllText(file);
            var script = (JObject.Parse(json)["m_Script"] as JValue)?.Value as string;
            var type = script != null ? FindType(script)
                : typeof(ScriptableObject).IsAssignableFrom(wanted) && !wanted.IsAbstract && wanted != typeof(ScriptableObject) ? wanted
                : FindType(Path.GetFileNameWithoutExtension(file));
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || !wanted.IsAssignableFrom(type))
            {
                return null;
            }
            var so = ScriptableObject.CreateInstance(type);
            JsonUtility.FromJsonOverwrite(json, so);
            so.name = Path.GetFileNameWithoutExtension(file);
            loaded[path] = so;
            return so;
        }

        static Type FindType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var t in SafeTypes(asm))
                {
                    if ((t.Name == name || t.FullName == name) && typeof(ScriptableObject).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        static Type[] SafeTypes(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        internal static void Reset()
        {
            registered.Clear();
            loaded.Clear();
        }
    }

    /// <summary>JSON with Unity's rules: public and [SerializeField] fields, no properties, engine-object references skipped.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        /// <summary>The object's fields as JSON.</summary>
        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        /// <summary>A new T from JSON.</summary>
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>A new object of the type from JSON.</summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        /// <summary>Overwrites the object's fields from JSON.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite) =>
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);

        /// <summary>Whether Unity would serialize the field: public or [SerializeField], not static/readonly/[NonSerialized].</summary>
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        /// <summary>
        /// Unity's JsonUtility skips fields whose class lacks [Serializable] and never handles
        /// Dictionary fields, but here every field that passes IsSerialized goes through
        /// Newtonsoft, so such plain classes and dictionaries are written and read as well.
        /// </summary>
        sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                var names = new HashSet<string>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (IsSerialized(f) && names.Add(f.Name))
                        {
                            list.Add(f);
                        }
                    }
                }
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.PropertyName = member.Name;
                p.Readable = true;
                p.Writable = true;
                if (typeof(ScriptableObject).IsAssignableFrom(p.PropertyType))
                {
                    // An asset kept inside the asset (a sub-asset) is read from an inline object.
                    p.Converter = new SubAsset();
                    p.ShouldSerialize = _ => false;
                }
                else if (typeof(Object).IsAssignableFrom(p.PropertyType))
                {
                    p.Ignored = true;
                }
                return p;
            }

            sealed class SubAsset : JsonConverter
            {
                public override bool CanConvert(Type objectType) => true;

                public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                {
                    if (reader.TokenType != JsonToken.StartObject)
                    {
                        reader.Skip();
                        return existingValue;
                    }
                    var so = ScriptableObject.CreateInstance(objectType);
                    serializer.Populate(reader, so);
                    return so;
                }

                public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                {
                    c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                }
                return c;
            }
        }
    }

    /// <summary>Key/value settings kept in a JSON file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
                }
                return store;
            }
        }

        internal static void Reload() => store = null;

        /// <summary>Writes the prefs file.</summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }

        static void Set<T>(Dictionary<string, T> dict, string key, T value)
        {
            DeleteKey(key, false);
            dict[key] = value;
            // Every Set writes the whole prefs file at once, whereas Unity keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        /// <summary>Stores an int.</summary>
        public static void SetInt(string key, int value) => Set(Data.ints, key, value);

        /// <summary>Stores a float.</summary>
        public static void SetFloat(string key, float value) => Set(Data.floats, key, value);

        /// <summary>Stores a string.</summary>
        public static void SetString(string key, string value) => Set(Data.strings, key, value);

        /// <summary>The int at the key, or the default.</summary>
        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;

        /// <summary>The float at the key, or the default.</summary>
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;

        /// <summary>The string at the key, or the default.</summary>
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;

        /// <summary>Whether the key exists.</summary>
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        /// <summary>
        /// DeleteKey is private here and takes a save flag, unlike Unity's public
        /// DeleteKey(string), and DeleteAll has no counterpart in this class.
        /// </summary>
        static void DeleteKey(string key, bool save)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
            if (save)
            {
                Save();
            }
        }
    }
}
