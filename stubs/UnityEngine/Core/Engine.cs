// Stand-in for the Unity player loop: the scene registry, the life-cycle messages found by name
// through reflection (Awake, Start, Update, LateUpdate, OnEnable, OnDisable, OnDestroy, ...),
// coroutines, the physics step, deferred destroys, level loads and Instantiate's deep clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class Callbacks
        {
            internal MethodInfo Awake, Start, Update, LateUpdate, OnEnable, OnDisable, OnDestroy,
                OnLevelWasLoaded, OnApplicationPause, OnApplicationQuit, OnTriggerEnter, OnCollisionEnter;
        }

        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        internal static readonly List<Behaviour> Animations = new List<Behaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static int LoadedLevel, PendingLevel = -1, FrameCount;
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double _lastFrame = -1;
        private static bool _compact;
        private static int _nextId;
        private static readonly Dictionary<Type, Callbacks> CallbackCache = new Dictionary<Type, Callbacks>();
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static int NextId()
        {
            return System.Threading.Interlocked.Increment(ref _nextId);
        }

        // ---- callbacks ----

        private static Callbacks For(Type type)
        {
            Callbacks cb;
            if (CallbackCache.TryGetValue(type, out cb)) return cb;
            cb = new Callbacks
            {
                Awake = Method(type, "Awake"), Start = Method(type, "Start"), Update = Method(type, "Update"),
                LateUpdate = Method(type, "LateUpdate"), OnEnable = Method(type, "OnEnable"),
                OnDisable = Method(type, "OnDisable"), OnDestroy = Method(type, "OnDestroy"),
                OnLevelWasLoaded = Method(type, "OnLevelWasLoaded", typeof(int)),
                OnApplicationPause = Method(type, "OnApplicationPause", typeof(bool)),
                OnApplicationQuit = Method(type, "OnApplicationQuit"),
                OnTriggerEnter = Method(type, "OnTriggerEnter", typeof(Collider)),
                OnCollisionEnter = Method(type, "OnCollisionEnter", typeof(Collision)),
            };
            CallbackCache[type] = cb;
            return cb;
        }

        private static MethodInfo Method(Type type, string name, params Type[] args)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, Declared, null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Call(MonoBehaviour b, MethodInfo m, params object[] args)
        {
            if (m == null) return;
            try
            {
                // Any message that returns an IEnumerator is started as a coroutine, Awake and
                // Update included, whereas Unity runs only some messages, such as Start, as
                // coroutines and does not allow Awake or Update to be one.
                IEnumerator routine = m.Invoke(b, args) as IEnumerator;
                if (routine != null) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e, b.GetType().Name + "." + m.Name);
            }
            catch (Exception e)
            {
                LogException(e, b.GetType().Name + "." + m.Name);
            }
        }

        internal static void LogException(Exception e, string where)
        {
            List<string> frames = new List<string>();
            foreach (string line in (e.StackTrace ?? "").Split('\n'))
                if (!line.Trim().StartsWith("at System.Reflection.")) frames.Add(line);
            Debug.LogError(e.GetType().FullName + ": " + e.Message + " (in " + where + ")\n" + string.Join("\n", frames));
        }

        // ---- registry and activation ----

        internal static void Register(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                b._cb = For(b.GetType());
                Behaviours.Add(b);
            }
            if (c is Collider) Colliders.Add((Collider)c);
            if (c is Rigidbody) Bodies.Add((Rigidbody)c);
            if (c is Animation || c is Animator) Animations.Add((Behaviour)c);
        }

        /// <summary>Pre-order walk of g's subtree: all of it, or only its active part.</summary>
        internal static void Walk(GameObject g, bool includeInactive, Action<GameObject> action)
        {
            if (g == null || g._destroyed || (!includeInactive && !g.activeInHierarchy)) return;
            WalkFrom(g, includeInactive, action);
        }

        private static void WalkFrom(GameObject g, bool includeInactive, Action<GameObject> action)
        {
            action(g);
            List<Transform> children = g._transform._children;
            for (int i = 0; i < children.Count; i++)
            {
                GameObject c = children[i].gameObject;
                if (!c._destroyed && (includeInactive || c._activeSelf)) WalkFrom(c, includeInactive, action);
            }
        }

        /// <summary>Tells g's subtree about a change of its active state: Awake and OnEnable when it
        /// becomes active in the hierarchy, OnDisable (and its coroutines stop) when it stops.</summary>
        internal static void Reconcile(GameObject g)
        {
            if (!g._live || g._destroyed) return;
            bool now = g.activeInHierarchy;
            if (now == g._activeNotified) return;
            g._activeNotified = now;
            if (!now)
                foreach (Coroutine co in Coroutines)
                    if (co.Owner._gameObject == (object)g) co.Done = true;
            foreach (Component c in g._components.ToArray())
                if (c is MonoBehaviour) ReconcileBehaviour((MonoBehaviour)c);
                else if (now && c is Animation) ((Animation)c).Activated();
            foreach (Transform child in g._transform._children.ToArray()) Reconcile(child.gameObject);
        }

        internal static void ReconcileBehaviour(MonoBehaviour b)
        {
            if (b._destroyed || !b._gameObject._activeNotified && !b._onNotified) return;
            if (b._gameObject._activeNotified && !b._awoken)
            {
                b._awoken = true;
                Call(b, b._cb.Awake);
                if (b._destroyed) return;
            }
            bool on = b._gameObject._activeNotified && b._enabled;
            if (on == b._onNotified) return;
            b._onNotified = on;
            Call(b, on ? b._cb.OnEnable : b._cb.OnDisable);
        }

        internal static GameObject CreatePlaceholder(string name, Transform parent)
        {
            GameObject g = new GameObject(name, parent == null || parent.gameObject._live, true);
            g._placeholder = true;
            if (parent != null) g._transform.SetParent(parent, false);
            return g;
        }

        // ---- destroy ----

        internal static void DestroyNow(Object o)
        {
            if (o._destroyed) return;
            GameObject g = o as GameObject;
            Component comp = o as Component;
            if (g != null)
            {
                List<GameObject> all = new List<GameObject>();
                WalkFrom(g, true, all.Add);
                foreach (GameObject x in all)
                    foreach (Component c in x._components.ToArray())
                        if (c is MonoBehaviour && ((MonoBehaviour)c)._onNotified)
                        {
                            ((MonoBehaviour)c)._onNotified = false;
                            Call((MonoBehaviour)c, ((MonoBehaviour)c)._cb.OnDisable);
                        }
                foreach (GameObject x in all)
                    foreach (Component c in x._components.ToArray())
                        if (c is MonoBehaviour && ((MonoBehaviour)c)._awoken && !c._destroyed)
                            Call((MonoBehaviour)c, ((MonoBehaviour)c)._cb.OnDestroy);
                Transform parent = g._transform._parent;
                if (parent != null) parent._children.Remove(g._transform);
                else Roots.Remove(g);
                foreach (GameObject x in all)
                {
                    x._destroyed = true;
                    foreach (Component c in x._components) c._destroyed = true;
                }
            }
            else if (comp != null && comp._gameObject != null)
            {
                MonoBehaviour b = comp as MonoBehaviour;
                if (b != null && b._onNotified)
                {
                    b._onNotified = false;
                    Call(b, b._cb.OnDisable);
                }
                if (b != null && b._awoken) Call(b, b._cb.OnDestroy);
                comp._gameObject._components.Remove(comp);
                comp._destroyed = true;
            }
            else o._destroyed = true;
            _compact = true;
        }

        private static void ProcessDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] list = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            if (!_compact) return;
            _compact = false;
            Behaviours.RemoveAll(b => b._destroyed);
            Colliders.RemoveAll(c => c._destroyed);
            Bodies.RemoveAll(r => r._destroyed);
            Animations.RemoveAll(a => a._destroyed);
            foreach (Coroutine co in Coroutines) if (co.Owner._destroyed) co.Done = true;
            Roots.RemoveAll(r => r._destroyed);
        }

        // ---- coroutines ----

        internal static void Step(Coroutine co)
        {
            if (co.Done) return;
            co.SteppedFrame = FrameCount;
            try
            {
                if (!co.Routine.MoveNext())
                {
                    co.Done = true;
                    return;
                }
                co.Wait = co.Routine.Current;
            }
            catch (Exception e)
            {
                co.Done = true;
                LogException(e, "coroutine of " + co.Owner.GetType().Name);
                return;
            }
            if (co.Wait is WaitForSeconds) co.WaitUntil = Time.time + ((WaitForSeconds)co.Wait).Seconds;
            else if (co.Wait is IEnumerator) co.Wait = co.Owner.StartCoroutine((IEnumerator)co.Wait);
        }

        private static bool Ready(Coroutine co)
        {
            if (co.Wait is WaitForSeconds) return Time.time >= co.WaitUntil;
            if (co.Wait is WWW) return ((WWW)co.Wait).isDone;
            if (co.Wait is Coroutine) return ((Coroutine)co.Wait).Done;
            return true;
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.Done) continue;
                if (co.Owner._destroyed || !co.Owner._gameObject._activeNotified) co.Done = true;
                else if (co.SteppedFrame != FrameCount && Ready(co)) Step(co);
            }
            Coroutines.RemoveAll(c => c.Done);
        }

        // ---- the frame ----

        internal static void Frame(float fixedDelta)
        {
            FrameCount++;
            double now = Clock.Elapsed.TotalSeconds;
            // The first frame gets zero time, and later frames get the real wall-clock gap capped
            // at 0.1 s, unless the host passes a step of 0 or more. For example, a 0.5 s stall
            // advances Time.time by only 0.1 s. Unity takes its cap from Time.maximumDeltaTime
            // instead.
            float dt = fixedDelta >= 0 ? fixedDelta : _lastFrame < 0 ? 0f : (float)Math.Min(now - _lastFrame, 0.1);
            _lastFrame = now;
            Time.Advance(dt);
            Input.NextFrame();

            MonoBehaviour[] bs = Behaviours.ToArray();
            foreach (MonoBehaviour b in bs)
                if (!b._destroyed && b._onNotified && !b._started)
                {
                    b._started = true;
                    Call(b, b._cb.Start);
                }
            foreach (MonoBehaviour b in bs)
                if (!b._destroyed && b._onNotified && b._started && b._cb.Update != null) Call(b, b._cb.Update);
            StepCoroutines();
            foreach (Behaviour a in Animations.ToArray())
                if (!a._destroyed && a._enabled && a._gameObject._activeNotified)
                    if (a is Animation) ((Animation)a).Tick(); else ((Animator)a).Tick();
            foreach (MonoBehaviour b in bs)
                if (!b._destroyed && b._onNotified && b._started && b._cb.LateUpdate != null) Call(b, b._cb.LateUpdate);
            // Physics runs once per frame, after LateUpdate, with the scaled frame time, whereas
            // Unity steps physics on its fixed timestep, zero or more times per frame, before
            // Update.
            Physics.Step(Time.deltaTime);
            ProcessDestroys();
            if (PendingLevel >= 0) LoadLevelNow();
        }

        private static void LoadLevelNow()
        {
            int n = PendingLevel;
            PendingLevel = -1;
            foreach (GameObject root in Roots.ToArray())
                if (!root._dontDestroyOnLoad) DestroyNow(root);
            ProcessDestroys();
            LoadedLevel = n;
            Time.timeSinceLevelLoad = 0f;
            BuildScene(n);
            foreach (MonoBehaviour b in Behaviours.ToArray())
                if (!b._destroyed && b._awoken && b._gameObject._activeNotified) Call(b, b._cb.OnLevelWasLoaded, n);
        }

        internal static void BuildScene(int n)
        {
            try
            {
                if (EngineHost.SceneBuilder != null) EngineHost.SceneBuilder(n);
            }
            catch (Exception e)
            {
                LogException(e, "scene builder, scene " + n);
            }
        }

        /// <summary>Sends a message with one argument to the awake behaviours on active objects.</summary>
        internal static void Broadcast(Func<Callbacks, MethodInfo> pick, object arg)
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
                if (!b._destroyed && b._awoken && b._gameObject._activeNotified)
                    Call(b, pick(b._cb), arg == null ? null : new[] { arg });
        }

        /// <summary>An animation event: calls the method of that name on the object's awake scripts.</summary>
        internal static void SendMessage(GameObject g, string method)
        {
            bool received = false;
            foreach (Component c in g._components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b._destroyed || !b._awoken) continue;
                MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                received |= m != null;
                Call(b, m);
            }
            if (!received) Debug.LogError("AnimationEvent '" + method + "' on " + g.name + " has no receiver");
        }

        internal static void SendTo(GameObject g, Func<Callbacks, MethodInfo> pick, object arg)
        {
            if (g._destroyed || !g._activeNotified) return;
            foreach (Component c in g._components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b._destroyed && b._awoken) Call(b, pick(b._cb), arg);
            }
        }

        internal static void Reset()
        {
            foreach (GameObject root in Roots.ToArray())
                Walk(root, true, g =>
                {
                    g._destroyed = true;
                    foreach (Component c in g._components) c._destroyed = true;
                });
            Roots.Clear();
            Behaviours.Clear();
            Colliders.Clear();
            Bodies.Clear();
            Animations.Clear();
            Coroutines.Clear();
            PendingDestroy.Clear();
            PendingLevel = -1;
            LoadedLevel = 0;
            _lastFrame = -1;
            Time.ResetClock();
            Input.Reset();
            Physics.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            EngineHost.QuitRequested = false;
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, bool posed, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original))
            {
                Debug.LogError("The Object you want to instantiate is null.");
                return null;
            }
            GameObject src = original as GameObject ?? (original as Component)?._gameObject;
            if (src == null)
            {
                Object copy = (Object)original.MemberwiseCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            GameObject root = CloneTree(src, null, map, sources);
            foreach (Component c in sources) CopyFields(c, (Component)map[c], map);
            root.name = src.name + "(Clone)";
            if (posed)
            {
                root._transform._localPosition = position;
                root._transform._localRotation = rotation;
            }
            else
            {
                root._transform._localPosition = src._transform.position;
                root._transform._localRotation = src._transform.rotation;
            }
            Roots.Add(root);
            WalkFrom(root, true, g =>
            {
                g._live = true;
                foreach (Component c in g._components) Register(c);
            });
            Reconcile(root);
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> sources)
        {
            GameObject g = new GameObject(src.name, false, src._transform is RectTransform);
            g.tag = src.tag;
            g.layer = src.layer;
            g._activeSelf = src._activeSelf;
            g._placeholder = src._placeholder;
            map[src] = g;
            map[src._transform] = g._transform;
            sources.Add(src._transform);
            g._transform._localPosition = src._transform._localPosition;
            g._transform._localRotation = src._transform._localRotation;
            g._transform._localScale = src._transform._localScale;
            if (parent != null)
            {
                g._transform._parent = parent;
                parent._children.Add(g._transform);
            }
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = g;
                g._components.Add(copy);
                map[c] = copy;
                sources.Add(c);
            }
            foreach (Transform child in src._transform._children)
                if (!child._destroyed) CloneTree(child.gameObject, g._transform, map, sources);
            return g;
        }

        private static readonly HashSet<Type> EngineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform)
        };

        /// <summary>Copies every field (walking base classes) as Unity's Instantiate does: references to
        /// objects inside the cloned hierarchy point at the clones, arrays and lists are new copies,
        /// delegates and the engine's own helper objects (events) stay the clone's own.</summary>
        private static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour) ((Behaviour)dst)._enabled = ((Behaviour)src)._enabled;
            // Every declared field is copied, private and non-serialized ones included, while
            // Unity's Instantiate copies only serialized fields and leaves the rest at what the
            // clone's constructor and initializers set.
            for (Type t = src.GetType(); t != null && !EngineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    object v = f.GetValue(src);
                    object fresh = f.GetValue(dst);
                    f.SetValue(dst, CopyValue(v, fresh, map));
                }
        }

        private static object CopyValue(object v, object fresh, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            if (v is Delegate) return fresh;
            if (v is Array)
            {
                Array a = (Array)((Array)v).Clone();
                for (int i = 0; i < a.Length; i++)
                    if (a.GetValue(i) is Object && map.TryGetValue(a.GetValue(i), out mapped)) a.SetValue(mapped, i);
                return a;
            }
            Type type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)v) list.Add(e is Object && map.TryGetValue(e, out mapped) ? mapped : e);
                return list;
            }
            // Dictionaries get a new copy with mapped values here, though Unity does not serialize
            // dictionaries and would leave the clone with its own initial one.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary d = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)v)
                    d[e.Key] = e.Value is Object && map.TryGetValue(e.Value, out mapped) ? mapped : e.Value;
                return d;
            }
            // Any other reference is shared by the original and the clone unless its type comes
            // from this engine assembly, in which case the clone keeps its fresh object; Unity
            // would give the clone its own copy of a field of a [Serializable] plain class.
            if (fresh != null && type.Assembly == typeof(Engine).Assembly) return fresh;
            return v;
        }
    }
}
