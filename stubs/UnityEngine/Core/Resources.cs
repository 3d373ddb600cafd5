// Stand-in for UnityEngine.Resources and TextAsset: assets are files under EngineHost.ResourcesRoot
// (<path>.json or <path>.txt). Text files load as TextAssets, JSON files as prefab templates (see
// PREFAB FILE below); anything missing is a blank placeholder asset named after the path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private string _text = "";

        public string text { get { return _text; } }

        internal static TextAsset Of(string name, string text)
        {
            return new TextAsset { name = name, _text = text };
        }

        public override string ToString() { return _text; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        internal static Object Load(string path, Type type)
        {
            string file = Path.Combine(EngineHost.ResourcesRoot, path);
            string json = File.Exists(file + ".json") ? file + ".json" : null;
            string txt = File.Exists(file + ".txt") ? file + ".txt" : null;
            if (type == typeof(Object))
            {
                // Unity returns the asset at the path, whatever its type: one already loaded there by type is it.
                foreach (KeyValuePair<string, Object> known in Cache)
                    if (known.Key.StartsWith(path + "|", StringComparison.Ordinal) && !Object.IsNull(known.Value)) return known.Value;
                type = json == null && txt != null ? typeof(TextAsset) : typeof(GameObject);
            }
            bool component = typeof(Component).IsAssignableFrom(type);
            string key = path + "|" + (component ? typeof(GameObject) : type).FullName;
            Object asset;
            if (!Cache.TryGetValue(key, out asset) || Object.IsNull(asset))
            {
                string name = Path.GetFileName(path);
                if (type == typeof(TextAsset))
                    asset = json != null || txt != null ? TextAsset.Of(name, File.ReadAllText(json ?? txt)) : null;
                else if (type == typeof(GameObject) || component)
                    asset = json != null ? ReadPrefab(json, name) : Placeholder(name);
                else
                {
                    // Any other type gets a new instance, named after the path and cached, even
                    // when no file exists. Unity's Resources.Load returns null for an asset it
                    // cannot find.
                    asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = name;
                }
                Cache[key] = asset;
            }
            if (component && asset != null) return ((GameObject)asset).GetComponent(type);
            return asset;
        }

        /// <summary>
        /// A missing prefab, or a component asked for by type, yields this blank template here,
        /// where Unity returns null. GetComponent on the template then adds the component asked
        /// for.
        /// </summary>
        private static GameObject Placeholder(string name)
        {
            return new GameObject(name, false, true) { _placeholder = true };
        }

        internal static void Reset()
        {
            Cache.Clear();
        }

        // ---- PREFAB FILE ----
        // { "name", "tag", "layer", "active", "position": [x,y,z], "rotation": [euler x,y,z], "scale",
        //   "components": [ { "type": full or simple type name, "fields": { name: value } } ],
        //   "children": [ same shape ] }
        // A field value "@A/B" is the object at that path under the prefab root ("@" = the root), given
        // as the GameObject, Transform or component the field's type asks for; "res:path" is
        // Resources.Load(path) of the field's type; anything else converts with JToken.ToObject.

        private static GameObject ReadPrefab(string file, string name)
        {
            try
            {
                JObject data = JObject.Parse(File.ReadAllText(file));
                List<KeyValuePair<Component, JObject>> pending = new List<KeyValuePair<Component, JObject>>();
                GameObject root = BuildNode(data, null, name, pending);
                foreach (KeyValuePair<Component, JObject> p in pending)
                    foreach (JProperty field in p.Value.Properties())
                        SetMember(p.Key, field.Name, field.Value, root);
                return root;
            }
            catch (Exception e)
            {
                Debug.LogError("Prefab file " + file + " could not be read: " + e.Message);
                return null;
            }
        }

        private static GameObject BuildNode(JObject data, Transform parent, string name,
            List<KeyValuePair<Component, JObject>> pending)
        {
            GameObject g = new GameObject((string)data["name"] ?? name, false, false);
            g.tag = (string)data["tag"] ?? "Untagged";
            g.layer = (int?)data["layer"] ?? 0;
            g._activeSelf = (bool?)data["active"] ?? true;
            Transform t = g.transform;
            if (data["components"] != null)
                foreach (JObject comp in data["components"])
                {
                    Type type = FindType((string)comp["type"]);
                    if (type == null)
                    {
                        Debug.LogError("Prefab " + g.name + ": unknown component type " + comp["type"]);
                        continue;
                    }
                    Component c = g.GetExisting(type) is Transform ? g.GetExisting(type) : g.AddComponent(type);
                    t = g.transform;
                    if (comp["fields"] is JObject) pending.Add(new KeyValuePair<Component, JObject>(c, (JObject)comp["fields"]));
                }
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            if (data["position"] != null) t._localPosition = (Vector3)Convert(data["position"], typeof(Vector3), null);
            if (data["rotation"] != null) t._localRotation = (Quaternion)Convert(data["rotation"], typeof(Quaternion), null);
            if (data["scale"] != null) t._localScale = (Vector3)Convert(data["scale"], typeof(Vector3), null);
            if (data["children"] != null)
                foreach (JObject child in data["children"]) BuildNode(child, t, "GameObject", pending);
            return g;
        }

        private static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Type found;
            if (Types.TryGetValue(name, out found)) return found;
            for (int pass = 0; pass < 2 && found == null; pass++)
            {
                if (pass == 1) LoadReferencedAssemblies();
                found = Search(name);
            }
            if (found != null) Types[name] = found;
            return found;
        }

        private static Type Search(string name)
        {
            Type best = null;
            foreach (Type t in typeof(Object).Assembly.GetTypes())
                if (t.Name == name && typeof(Component).IsAssignableFrom(t) && (best == null || t.Namespace == "UnityEngine"))
                    best = t;
            if (best != null) return best;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name);
                if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
            }
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) return t;
            }
            return null;
        }

        private static void LoadReferencedAssemblies()
        {
            HashSet<string> loaded = new HashSet<string>();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) loaded.Add(asm.GetName().Name);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (AssemblyName r in asm.GetReferencedAssemblies())
                    if (loaded.Add(r.Name))
                        try { Assembly.Load(r); }
                        catch (Exception) { }
        }

        private static void SetMember(Component c, string name, JToken value, GameObject root)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            try
            {
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(name, flags);
                    if (f != null)
                    {
                        f.SetValue(c, Convert(value, f.FieldType, root));
                        return;
                    }
                    PropertyInfo p = t.GetProperty(name, flags);
                    if (p != null && p.CanWrite)
                    {
                        p.SetValue(c, Convert(value, p.PropertyType, root));
                        return;
                    }
                }
                Debug.LogError("Prefab " + root.name + ": " + c.GetType().Name + " has no field " + name);
            }
            catch (Exception e)
            {
                Debug.LogError("Prefab " + root.name + ": cannot set " + c.GetType().Name + "." + name + ": " + e.Message);
            }
        }

        private static object Convert(JToken v, Type type, GameObject root)
        {
            if (v.Type == JTokenType.Null) return null;
            if (v.Type == JTokenType.String && typeof(Object).IsAssignableFrom(type))
            {
                string s = (string)v;
                if (s.StartsWith("res:")) return Load(s.Substring(4), type);
                if (s.StartsWith("@"))
                {
                    Transform t = s.Length == 1 ? root.transform : PathUnder(root.transform, s.Substring(1));
                    if (t == null) throw new ArgumentException("no object at " + s);
                    if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
                    return t.gameObject.GetExisting(type) ?? throw new ArgumentException(s + " has no " + type.Name);
                }
            }
            JArray a = v as JArray;
            if (a != null)
            {
                if (type.IsArray)
                {
                    Array arr = Array.CreateInstance(type.GetElementType(), a.Count);
                    for (int i = 0; i < a.Count; i++) arr.SetValue(Convert(a[i], type.GetElementType(), root), i);
                    return arr;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                    foreach (JToken e in a) list.Add(Convert(e, type.GetGenericArguments()[0], root));
                    return list;
                }
                float[] n = a.ToObject<float[]>();
                float At(int i) => i < n.Length ? n[i] : 0f;
                if (type == typeof(Vector3)) return new Vector3(At(0), At(1), At(2));
                if (type == typeof(Quaternion)) return Quaternion.Euler(At(0), At(1), At(2));
                if (type == typeof(Color))
                {
                    Color c = new Color(At(0), At(1), At(2));
                    c.a = n.Length > 3 ? n[3] : 1f;
                    return c;
                }
            }
            return v.ToObject(type);
        }

        private static Transform PathUnder(Transform t, string path)
        {
            foreach (string seg in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t._children)
                    if (child.gameObject.name == seg) { next = child; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }
}
