// Stand-in for Unity's Transform and RectTransform: hierarchy, sibling order, local/world position, rotation, scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation, scale and the parent/child hierarchy.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal Transform()
        {
        }

        /// <summary>Position relative to the parent.</summary>
        public Vector3 localPosition
        {
            get => localPos;
            set => localPos = value;
        }

        /// <summary>Rotation relative to the parent.</summary>
        public Quaternion localRotation
        {
            get => localRot;
            set => localRot = value;
        }

        /// <summary>Scale relative to the parent.</summary>
        public Vector3 localScale
        {
            get => localScl;
            set => localScl = value;
        }

        /// <summary>World position.</summary>
        public Vector3 position
        {
            get => ReferenceEquals(parentTr, null) ? localPos : parentTr.TransformPoint(localPos);
            set => localPos = ReferenceEquals(parentTr, null) ? value : parentTr.InverseTransformPoint(value);
        }

        /// <summary>World rotation.</summary>
        public Quaternion rotation
        {
            get => ReferenceEquals(parentTr, null) ? localRot : parentTr.rotation * localRot;
            set => localRot = ReferenceEquals(parentTr, null) ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }

        /// <summary>World scale (approximate under rotated non-uniform parents, as in Unity).</summary>
        public Vector3 lossyScale => ReferenceEquals(parentTr, null) ? localScl : Vector3.Scale(parentTr.lossyScale, localScl);

        /// <summary>World +Z axis.</summary>
        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        /// <summary>World +X axis.</summary>
        public Vector3 right => rotation * Vector3.right;

        /// <summary>The parent (setting it keeps the world placement).</summary>
        public Transform parent
        {
            get => parentTr;
            set => SetParent(value, true);
        }

        /// <summary>The top of the hierarchy.</summary>
        public Transform root => ReferenceEquals(parentTr, null) ? this : parentTr.root;

        /// <summary>Number of children.</summary>
        public int childCount => children.Count;

        /// <summary>Child by sibling index.</summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>Sets the parent, keeping the world placement.</summary>
        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Sets the parent; worldPositionStays keeps the world placement, else the local one.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTr))
            {
                return;
            }
            for (var t = p; !ReferenceEquals(t, null); t = t.parentTr)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot make a transform a child of itself.");
                    return;
                }
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (ReferenceEquals(parentTr, null) && !ReferenceEquals(p, null))
            {
                go.sceneData = null;
            }
            parentTr?.children.Remove(this);
            parentTr = p;
            if (ReferenceEquals(p, null))
            {
                go.sceneData = SceneManagement.SceneManager.Active;
            }
            else
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = ReferenceEquals(p, null) ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            go.Refresh();
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>A descendant by name or path ("A/B"), active or not.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.go.name == part && !c.destroyed);
                if (ReferenceEquals(t, null))
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>Moves this among the parent's children.</summary>
        public void SetSiblingIndex(int index)
        {
            if (ReferenceEquals(parentTr, null))
            {
                return;
            }
            var list = parentTr.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        /// <summary>Local point to world.</summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPos + localRot * Vector3.Scale(localScl, p);
            return ReferenceEquals(parentTr, null) ? v : parentTr.TransformPoint(v);
        }

        /// <summary>World point to local.</summary>
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = ReferenceEquals(parentTr, null) ? p : parentTr.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRot) * (v - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        /// <summary>World direction to local (rotation only).</summary>
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        /// <summary>Rotates so forward points at the world position.</summary>
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        /// <summary>Rotates so forward points at the world position, with the given up hint.</summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }

        /// <summary>Rotates around an axis by an angle in degrees.</summary>
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => ApplyRotation(Quaternion.AngleAxis(angle, axis), relativeTo);

        void ApplyRotation(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localRot = localRot * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        /// <summary>Iterates over the children.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        // Swaps a GameObject's Transform for a RectTransform, as AddComponent<RectTransform> does.
        internal static RectTransform Upgrade(GameObject go)
        {
            var old = go.transform;
            var rt = new RectTransform { go = go, localPos = old.localPos, localRot = old.localRot, localScl = old.localScl, parentTr = old.parentTr };
            rt.children.AddRange(old.children);
            foreach (var c in rt.children)
            {
                c.parentTr = rt;
            }
            if (!ReferenceEquals(old.parentTr, null))
            {
                var list = old.parentTr.children;
                list[list.IndexOf(old)] = rt;
            }
            go.components[0] = rt;
            return rt;
        }

        internal void CopyLocal(Transform from)
        {
            localPos = from.localPos;
            localRot = from.localRot;
            localScl = from.localScl;
        }
    }

    /// <summary>A Transform for UI: anchors, pivot, size.</summary>
    public class RectTransform : Transform
    {
        /// <summary>Lower-left anchor (fractions of the parent).</summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);

        /// <summary>Upper-right anchor (fractions of the parent).</summary>
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        /// <summary>Pivot (fractions of the own rect).</summary>
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>Size beyond the anchors' span.</summary>
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>Pivot position relative to the anchors.</summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>The rect in local space (relative to the pivot).</summary>
        public Rect rect
        {
            get
            {
                var ps = parentTr is RectTransform prt ? prt.rect.size : new Vector2(Screen.width, Screen.height);
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x;
                float h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        internal void CopyRect(RectTransform from)
        {
            anchorMin = from.anchorMin;
            anchorMax = from.anchorMax;
            pivot = from.pivot;
            sizeDelta = from.sizeDelta;
        }
    }
}
