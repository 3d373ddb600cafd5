// Stand-in for UnityEngine.Transform and RectTransform: the object hierarchy and the local/world
// position, rotation and scale maths (Vector3/Quaternion).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition = Vector3.zero;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public int childCount { get { return _children.Count; } }

        public Transform GetChild(int index) { return _children[index]; }

        /// <summary>
        /// Enumerates a copy of the child list taken when enumeration starts, so children added or
        /// removed inside a foreach are not seen; Unity's enumerator reads the live children by
        /// index.
        /// </summary>
        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }

        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }

        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = _localRotation * Vector3.Scale(_localScale, position) + _localPosition;
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = _parent == null ? position : _parent.InverseTransformPoint(position);
            return Div(Quaternion.Inverse(_localRotation) * (p - _localPosition), _localScale);
        }

        /// <summary>
        /// Internal method here, while Unity exposes world scale as the public read-only lossyScale
        /// property.
        /// </summary>
        internal Vector3 LossyScale()
        {
            return _parent == null ? _localScale : Vector3.Scale(_parent.LossyScale(), _localScale);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.x != 0f || dir.y != 0f || dir.z != 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == (object)_parent) return;
            for (Transform t = parent; t != null; t = t._parent)
                if (t == (object)this)
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself or of its descendant.");
                    return;
                }
            Vector3 wp = position, ws = LossyScale();
            Quaternion wr = rotation;
            GameObject go = gameObject;
            if (_parent != null) _parent._children.Remove(this);
            else if (go._live) Engine.Roots.Remove(go);
            _parent = parent;
            if (parent != null) parent._children.Add(this);
            else if (go._live) Engine.Roots.Add(go);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                _localScale = parent == null ? ws : Div(ws, parent.LossyScale());
            }
            Engine.Reconcile(go);
        }

        public void DetachChildren()
        {
            foreach (Transform child in _children.ToArray()) child.SetParent(null, true);
        }

        /// <summary>The child at that relative path ("A/B"), inactive ones included. Under a
        /// placeholder a missing child is made as a placeholder; elsewhere a missing one is null.</summary>
        public Transform Find(string name)
        {
            Transform cur = this;
            foreach (string seg in name.Split('/'))
            {
                if (seg.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in cur._children)
                    if (child.gameObject.name == seg) { next = child; break; }
                if (next == null)
                {
                    if (!cur.gameObject._placeholder) return null;
                    next = Engine.CreatePlaceholder(seg, cur)._transform;
                }
                cur = next;
            }
            return cur;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        internal static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }

    /// <summary>
    /// Holds only a rect field, zero-sized by default and set only from inside the assembly; unlike
    /// Unity it has no anchors, pivot, sizeDelta or anchoredPosition, so rect is not worked out
    /// from layout as in Unity.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        internal Rect _rect = new Rect(0f, 0f, 0f, 0f);

        public Rect rect { get { return _rect; } }
    }
}
