// Stand-in for Unity's UnityEngine.Object: identity, Unity's null semantics, Destroy, Instantiate, Find*.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of every engine object; destroyed objects compare equal to null.</summary>
    public class Object
    {
        static int nextId;
        internal readonly int id = ++nextId;
        internal bool destroyed;
        internal string objName = "";

        /// <summary>The object's name (a component shares its GameObject's name).</summary>
        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objName;

        internal virtual void SetName(string value) => objName = value;

        /// <summary>A number unique to this object.</summary>
        public int GetInstanceID() => id;

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        /// <summary>Unity's equality: a destroyed object equals null.</summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }

        /// <summary>Unity's inequality.</summary>
        public static bool operator !=(Object x, Object y) => !(x == y);

        /// <summary>True when the object exists and is not destroyed.</summary>
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Equality with Unity's null rule.</summary>
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        /// <summary>Hash by instance id.</summary>
        public override int GetHashCode() => id;

        /// <summary>"name (Type)".</summary>
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        /// <summary>Destroys the object at the end of the frame (or after t game seconds).</summary>
        public static void Destroy(Object obj, float t = 0f) => Engine.QueueDestroy(obj, t);

        /// <summary>Destroys the object now.</summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!IsNull(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        /// <summary>Keeps the object's root across scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsNull(go))
            {
                go.transform.root.gameObject.sceneData = SceneManagement.SceneManager.DontDestroyScene;
            }
        }

        /// <summary>Clones under a parent, keeping the local placement.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, false, null, null);

        /// <summary>Clones under a parent, optionally keeping the world placement.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Cloner.Clone(original, parent, worldPositionStays, null, null);

        /// <summary>Clones at a world position and rotation.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Clone(original, null, true, position, rotation);

        /// <summary>Clones under a parent; the returned operation is already complete.</summary>
        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original, Transform parent) where T : Object
        {
            var op = new AsyncInstantiateOperation<T> { Result = new[] { Instantiate(original, parent) } };
            op.Finish();
            return op;
        }

        /// <summary>First active object of type T.</summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        /// <summary>First object of type T, optionally among inactive ones.</summary>
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (var o in Engine.FindAll(typeof(T), includeInactive))
            {
                return (T)o;
            }
            return null;
        }

        /// <summary>All objects of type T.</summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var list = new List<T>();
            foreach (var o in Engine.FindAll(typeof(T), includeInactive))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }

        /// <summary>All objects of type T, inactive ones when asked (sorted by instance id when asked).</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var all = FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
            if (sortMode == FindObjectsSortMode.InstanceID)
            {
                Array.Sort(all, (a, b) => a.id.CompareTo(b.id));
            }
            return all;
        }

        /// <summary>First active object of type T.</summary>
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
    }

    /// <summary>Whether FindObjectsByType includes inactive objects.</summary>
    public enum FindObjectsInactive
    {
        /// <summary>Active objects only.</summary>
        Exclude,
        /// <summary>Inactive objects too.</summary>
        Include
    }

    /// <summary>Order of FindObjectsByType's result.</summary>
    public enum FindObjectsSortMode
    {
        /// <summary>Any order.</summary>
        None,
        /// <summary>By instance id.</summary>
        InstanceID
    }

    /// <summary>Options of SendMessage.</summary>
    public enum SendMessageOptions
    {
        /// <summary>Log an error when nobody receives the message.</summary>
        RequireReceiver,
        /// <summary>No receiver needed.</summary>
        DontRequireReceiver
    }

    /// <summary>Space of Transform.Rotate/Translate.</summary>
    public enum Space
    {
        /// <summary>World axes.</summary>
        World,
        /// <summary>The object's own axes.</summary>
        Self
    }
}
