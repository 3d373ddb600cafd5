// Stand-in for UnityEngine.Object: the base of scene objects and assets, with Unity's null semantics
// (a destroyed object compares equal to null and is false as a bool), Destroy, Instantiate and
// FindObjectsOfType.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal int _id = Engine.NextId();
        internal bool _destroyed;
        private string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value ?? ""; }
        }

        internal Object MemberwiseCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy._id = Engine.NextId();
            copy._destroyed = false;
            return copy;
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return _id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Destroys the object at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
                return;
            }
            Engine.PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (IsNull(go)) return;
            // Unity logs a warning when DontDestroyOnLoad is given a child object or a component
            // on one. This stub instead marks that object's root as kept.
            Transform t = go.transform;
            while (t._parent != null) t = t._parent;
            t.gameObject._dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Instantiate(original, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Instantiate(original, true, position, rotation);
        }

        /// <summary>Components of type T on active live objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject root in Engine.Roots.ToArray())
                Engine.Walk(root, false, g =>
                {
                    if (g is T) found.Add(g as T);
                    foreach (Component c in g._components) if (c is T && !c._destroyed) found.Add(c as T);
                });
            return found.ToArray();
        }
    }
}
