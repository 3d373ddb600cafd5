// Stand-in for UnityEngine.GameObject: name, tag, layer, active state, a Transform and components,
// and the scene look-ups (Find, FindGameObjectWithTag...) that make blank placeholders for scene
// content that is not shipped.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _live;              // in the scene (false: a prefab template)
        internal bool _placeholder;       // stands for scene content: GetComponent adds what is missing
        internal bool _activeNotified;    // activation state last told to its components
        internal bool _dontDestroyOnLoad;
        internal HashSet<string> _absent; // names of children this scene does not hold (EngineHost.Absent)

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true, false) { }

        internal GameObject(string name, bool live, bool rectTransform)
        {
            this.name = name;
            _live = live;
            _activeNotified = live;
            _transform = rectTransform ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (live) Engine.Roots.Add(this);
        }

        public Transform transform { get { return _transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                    if (!t.gameObject._activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.Reconcile(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return _transform;
            if (componentType == typeof(RectTransform)) return SwapToRectTransform();
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetExisting(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            if (_live)
            {
                Engine.Register(c);
                if (c is MonoBehaviour) Engine.ReconcileBehaviour((MonoBehaviour)c);
            }
            return c;
        }

        internal Component GetExisting(Type type)
        {
            foreach (Component c in _components)
                if (type.IsInstanceOfType(c) && !c._destroyed) return c;
            return null;
        }

        /// <summary>The component of that type; on a placeholder a missing one is added.</summary>
        public Component GetComponent(Type type)
        {
            Component c = GetExisting(type);
            if (c != null || !_placeholder || _destroyed) return c;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return null;
            return AddComponent(type);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        /// <summary>The components of type T that exist on this object (never adds any).</summary>
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in _components) if (c is T && !c._destroyed) list.Add((T)(object)c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            Component found = null;
            Engine.Walk(this, includeInactive, g =>
            {
                if (found == null) found = g.GetExisting(typeof(T));
            });
            if (found == null && _placeholder) return GetComponent<T>();
            return (T)(object)found;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Engine.Walk(this, includeInactive, g =>
            {
                foreach (Component c in g._components) if (c is T && !c._destroyed) list.Add((T)(object)c);
            });
            return list.ToArray();
        }

        internal RectTransform SwapToRectTransform()
        {
            Transform old = _transform;
            if (old is RectTransform) return (RectTransform)old;
            RectTransform rt = new RectTransform();
            rt._gameObject = this;
            rt._localPosition = old._localPosition;
            rt._localRotation = old._localRotation;
            rt._localScale = old._localScale;
            rt._parent = old._parent;
            rt._children.AddRange(old._children);
            foreach (Transform child in rt._children) child._parent = rt;
            if (rt._parent != null) rt._parent._children[rt._parent._children.IndexOf(old)] = rt;
            _components[_components.IndexOf(old)] = rt;
            _transform = rt;
            old._destroyed = true;
            return rt;
        }

        /// <summary>
        /// The object at that path ("A/B/C": an active root, or any active object, named A, then its
        /// children, inactive ones included, as in Unity); a single name matches an active object at
        /// any depth, an inactive one gives null. Where nothing stands there a blank placeholder is made,
        /// unless the scene builder declared that child absent: then null.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name[0] == '/';
            string[] segs = name.Trim('/').Split('/');
            bool inactive = false;
            GameObject start = null;
            foreach (GameObject root in Engine.Roots)
            {
                if (root._destroyed || root.name != segs[0]) continue;
                if (root._activeSelf) { start = root; break; }
                inactive = true;
            }
            if (start == null && !rooted)
            {
                foreach (GameObject root in Engine.Roots.ToArray())
                    Engine.Walk(root, true, g =>
                    {
                        if (start != null || g.name != segs[0]) return;
                        if (g.activeInHierarchy) start = g; else inactive = true;
                    });
            }
            if (start == null)
            {
                if (inactive) return null;
                start = Engine.CreatePlaceholder(segs[0], null);
            }
            Transform cur = start._transform;
            for (int i = 1; i < segs.Length; i++)
            {
                Transform next = null;
                foreach (Transform child in cur._children)
                    if (child.gameObject.name == segs[i]) { next = child; break; }
                if (next == null && cur.gameObject._absent != null && cur.gameObject._absent.Contains(segs[i])) return null;
                if (next == null) next = Engine.CreatePlaceholder(segs[i], cur)._transform;
                cur = next;
            }
            return cur.gameObject;
        }

        /// <summary>The first active object with the tag; if none exists at all, a placeholder root
        /// named after the tag and carrying it (an inactive one gives null, as in Unity).</summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject found = null;
            bool inactive = false;
            foreach (GameObject root in Engine.Roots.ToArray())
                Engine.Walk(root, true, g =>
                {
                    if (found != null || g.tag != tag) return;
                    if (g.activeInHierarchy) found = g; else inactive = true;
                });
            if (found != null || inactive) return found;
            found = Engine.CreatePlaceholder(tag, null);
            found.tag = tag;
            return found;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in Engine.Roots.ToArray())
                Engine.Walk(root, false, g => { if (g.tag == tag) list.Add(g); });
            return list.ToArray();
        }
    }
}
