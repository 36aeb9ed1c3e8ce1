// Stand-in for Unity's GameObject: components, activation (OnEnable/OnDisable down the hierarchy), tags, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>An object in a scene: a Transform plus components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeApplied;   // active in hierarchy as far as the lifecycle is concerned
        internal bool isPrefabAsset;   // root of an asset: never gets lifecycle messages
        internal bool building;        // root of a clone under construction
        internal bool dying;           // being destroyed
        internal SceneData sceneData;
        bool active = true;

        /// <summary>A new active GameObject in the active scene.</summary>
        public GameObject() : this("New Game Object")
        {
        }

        /// <summary>A new active GameObject with the given name.</summary>
        public GameObject(string name) : this(name, typeof(Transform))
        {
        }

        internal GameObject(string name, Type transformType)
        {
            objName = name;
            sceneData = SceneManager.Active;
            var tr = (Transform)Activator.CreateInstance(transformType, true);
            tr.go = this;
            components.Add(tr);
            Engine.objects.Add(this);
            Refresh();
        }

        /// <summary>The object's Transform.</summary>
        public Transform transform => (Transform)components[0];

        /// <summary>This object.</summary>
        public GameObject gameObject => this;

        /// <summary>The local active flag.</summary>
        public bool activeSelf => active;

        /// <summary>Active itself and all its parents.</summary>
        public bool activeInHierarchy
        {
            get
            {
                var p = transform.parentTr;
                return active && (ReferenceEquals(p, null) || p.go.activeInHierarchy);
            }
        }

        /// <summary>The tag ("Untagged" by default).</summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>The layer (0..31).</summary>
        public int layer { get; set; }

        /// <summary>Whether the tag matches.</summary>
        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>Sets the local active flag; runs OnEnable/OnDisable down the hierarchy.</summary>
        public void SetActive(bool value)
        {
            if (active == value || destroyed)
            {
                return;
            }
            active = value;
            Refresh();
        }

        internal bool InScene
        {
            get
            {
                var r = transform.root.go;
                return !r.isPrefabAsset && !r.building;
            }
        }

        // Brings the lifecycle in line with the active state, for this object and its children.
        internal void Refresh()
        {
            var p = transform.parentTr;
            bool now = active && !dying && (ReferenceEquals(p, null) ? !isPrefabAsset && !building : p.go.activeApplied);
            if (now == activeApplied)
            {
                return;
            }
            activeApplied = now;
            foreach (var c in components.ToArray())
            {
                if (now)
                {
                    Engine.Activate(c);
                }
                else
                {
                    Engine.Deactivate(c);
                    if (c is MonoBehaviour mb)
                    {
                        Engine.StopCoroutines(mb);
                    }
                }
            }
            foreach (var child in transform.children.ToArray())
            {
                child.go.Refresh();
            }
        }

        /// <summary>Adds a component of type T (and those it requires).</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component of the given type (and those it requires).</summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                return transform is RectTransform rt0 ? rt0 : Transform.Upgrade(this);
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var t = req.m_Type0;
                if (t != null && !t.IsAbstract && GetComponent(t) == null)
                {
                    AddComponent(t);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeApplied)
            {
                Engine.Activate(c);
            }
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Engine.Register(c);
        }

        /// <summary>First component of type T (or implementing T).</summary>
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        /// <summary>First component of the given type.</summary>
        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>Gets the component of the type if there is one.</summary>
        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return !ReferenceEquals(component, null);
        }

        /// <summary>All components of type T.</summary>
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(this, list, true, false);
            return list.ToArray();
        }

        /// <summary>First T on this object or its children (depth first).</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Walk(this, list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }

        /// <summary>All T on this object and its children.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Walk(this, list, includeInactive, false);
            return list.ToArray();
        }

        /// <summary>First T on this object or its parents.</summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; !ReferenceEquals(t, null) && list.Count == 0; t = t.parentTr)
            {
                Collect(t.go, list, includeInactive, true);
            }
            return list.Count > 0 ? list[0] : default;
        }

        /// <summary>All T on this object and its parents.</summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; !ReferenceEquals(t, null); t = t.parentTr)
            {
                Collect(t.go, list, includeInactive, false);
            }
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list, bool includeInactive, bool first)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (var c in go.components)
            {
                if (c is T t && !c.destroyed)
                {
                    list.Add(t);
                    if (first)
                    {
                        return;
                    }
                }
            }
        }

        static void Walk<T>(GameObject go, List<T> list, bool includeInactive, bool first)
        {
            Collect(go, list, includeInactive, first);
            foreach (var child in go.transform.children)
            {
                if (first && list.Count > 0)
                {
                    return;
                }
                Walk(child.go, list, includeInactive, first);
            }
        }

        /// <summary>Calls the named method on every script of this object.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        /// <summary>Calls the named method without an argument, receiver optional.</summary>
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>An active object by name, or by path ("A/B", "/Root/B").</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.InScene || !go.activeInHierarchy || go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                var t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parentTr;
                    ok = !ReferenceEquals(t, null) && t.go.name == parts[i];
                }
                if (ok && (!name.StartsWith("/") || ReferenceEquals(t.parentTr, null)))
                {
                    return go;
                }
            }
            return null;
        }

    }
}
