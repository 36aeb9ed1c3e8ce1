// Stand-in for Unity's Instantiate: deep copy of a hierarchy with its components' serialized fields,
// references inside the copied hierarchy remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly object Skip = new object();

        public static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) where T : Object
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.CreateInstance(so.GetType());
                CopyFields(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                return (T)(object)copy;
            }
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // Only GameObjects, components and ScriptableObjects can be copied here, whereas
                // Unity's Instantiate also copies other engine objects such as materials and
                // meshes.
                throw new ArgumentException("Cannot instantiate " + original.GetType().Name);
            }
            var map = new Dictionary<Object, Object>();
            var root = Build(srcGo, map);
            root.building = true;
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
            {
                if (kv.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, kv.Value, map);
                }
            }
            var t = root.transform;
            if (pos.HasValue)
            {
                t.SetParent(parent, false);
                t.position = pos.Value;
                t.rotation = rot.Value;
            }
            else if (!ReferenceEquals(parent, null))
            {
                var src = srcGo.transform;
                t.SetParent(parent, false);
                if (worldStays)
                {
                    t.position = src.position;
                    t.rotation = src.rotation;
                }
            }
            root.building = false;
            root.Refresh();
            return (T)map[original];
        }

        // Creates the copy of the object and its children, components attached but without lifecycle.
        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType()) { tag = src.tag, layer = src.layer, building = true };
            go.Refresh();
            go.SetActive(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocal(src.transform);
            if (src.transform is RectTransform srt)
            {
                ((RectTransform)go.transform).CopyRect(srt);
            }
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabled = b.enabled;
                }
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cgo = Build(child.go, map);
                cgo.building = false;
                cgo.transform.parentTr = go.transform;
                go.transform.children.Add(cgo.transform);
                cgo.sceneData = null;
            }
            return go;
        }

        // Copies the fields Unity would serialize (all fields of stand-in types), values cloned, references remapped.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool stub = t.Assembly == stubs;
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)
                        || (!stub && (!JsonUtility.IsSerialized(f) || !Serializable(f.FieldType))))
                    {
                        continue;
                    }
                    var v = CloneValue(f.GetValue(src), map, depth);
                    if (v != Skip)
                    {
                        f.SetValue(dst, v);
                    }
                }
            }
        }

        static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform);

        static bool Serializable(Type t)
        {
            if (t.IsArray)
            {
                // Jagged arrays and lists of lists pass this check and are copied, although
                // Unity's serializer skips nested collections.
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            // Any non-generic struct counts as serializable here, while Unity copies custom
            // structs only when they carry [Serializable].
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && !t.IsGenericType) || ByValue(t);
        }

        // Plain classes Unity serializes by value: [Serializable] ones, and the engine's own (UnityEvent, AnimationCurve, RectOffset...).
        static bool ByValue(Type t) => !t.IsGenericTypeDefinition && !t.IsInterface && !t.IsAbstract
            && ((t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true)
                || (t.Assembly == stubs && (t.Namespace?.StartsWith("UnityEngine") == true || t.Namespace == "TMPro")));

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var m) ? m : o;
                case string _:
                    return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        var e = CloneValue(a.GetValue(i), map, depth);
                        arr.SetValue(e == Skip ? null : e, i);
                    }
                    return arr;
            }
            var t = v.GetType();
            if (t.IsValueType)
            {
                return v;
            }
            if (depth > 8)
            {
                return Skip;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var e in list)
                {
                    var c = CloneValue(e, map, depth + 1);
                    copy.Add(c == Skip ? null : c);
                }
                return copy;
            }
            if (v is IDictionary dict && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict)
                {
                    copy[e.Key] = CloneValue(e.Value, map, depth + 1);
                }
                return copy;
            }
            if (ByValue(t))
            {
                var copy = RuntimeHelpers.GetUninitializedObject(t);
                var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null)
                {
                    copy = ctor.Invoke(null);
                }
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}
