// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour (coroutines, print), Coroutine and
// WaitForSeconds. Components are made only by GameObject.AddComponent; the life-cycle messages are
// sent by the engine loop (Engine.cs).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }

        public Transform transform { get { return _gameObject._transform; } }

        public override string name
        {
            get { return _gameObject != null ? _gameObject.name : base.name; }
            set { if (_gameObject != null) _gameObject.name = value; else base.name = value; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour && _gameObject != null && _gameObject._live)
                    Engine.ReconcileBehaviour((MonoBehaviour)this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal Engine.Callbacks _cb;
        internal bool _awoken, _started, _onNotified;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = null;
            // Only a parameterless method is looked up. There is also no overload that passes the
            // method an argument, as Unity's StartCoroutine(string, object) does.
            for (Type t = GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, null), methodName);
        }

        private Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (_destroyed || _gameObject == null || !_gameObject._live || !_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { Owner = this, Routine = routine, Method = methodName };
            Engine.Coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Engine.Coroutines) if (co.Owner == (object)this && co.Routine == routine) co.Done = true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.Owner == (object)this) routine.Done = true;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Engine.Coroutines) if (co.Owner == (object)this && co.Method == methodName) co.Done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Engine.Coroutines) if (co.Owner == (object)this) co.Done = true;
        }
    }

    /// <summary>A running coroutine; yielding it waits until it finishes.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string Method;
        internal object Wait;
        internal float WaitUntil;
        internal int SteppedFrame = -1;
        internal bool Done;

        internal Coroutine() { }
    }

    /// <summary>Yielded from a coroutine: resumes it after that many seconds of scaled time.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }
}
