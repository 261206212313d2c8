// Stand-in for the Unity engine (UnityEngine): Resources (JSON prefabs and assets), TextAsset, ScriptableObject, LayerMask.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        public string text { get { return new StreamReader(new MemoryStream(m_Bytes), true).ReadToEnd(); } }
    }

    public class ScriptableObject : Object { }

    public struct LayerMask
    {
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        static string[] sNames;
        static string[] Names
        {
            get
            {
                if (sNames == null)
                {
                    string f = Resources.Root == null ? null : Path.Combine(Resources.Root, "layers.txt");
                    // Without layers.txt only "Default" exists, at layer 0. Names such as "UI" or
                    // "Water" then give -1 here, while Unity has them as built-in layers.
                    sNames = f != null && File.Exists(f) ? File.ReadAllLines(f).Select(l => l.Trim()).ToArray() : new[] { "Default" };
                }
                return sNames;
            }
        }
        internal static void ClearCache() { sNames = null; }
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = Array.IndexOf(Names, layerName);
            return i < 32 ? i : -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
        static string sRoot;

        internal static string Root
        {
            get
            {
                if (sRoot != null) return sRoot;
                // CodeBase: the assembly's own folder, also when the test runner runs a shadow copy of it.
                string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Resources).Assembly.CodeBase).LocalPath), "Resources");
                if (Directory.Exists(dir)) return sRoot = dir;
                for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                {
                    string r = Path.Combine(d.FullName, "001_Spine", "Resources");
                    if (Directory.Exists(r)) return sRoot = r;
                }
                return null;
            }
        }

        internal static void ClearCache() { sCache.Clear(); LayerMask.ClearCache(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance;
            string file = FindFile(path);
            Object obj;
            string key = file ?? ("?" + path.ToLowerInvariant() + "|" + type.FullName);
            if (!sCache.TryGetValue(key, out obj))
            {
                if (file != null) obj = LoadFile(file, type);
                else if (IsArtType(type)) obj = Placeholder(type, Path.GetFileName(path));
                if (!(obj is null)) sCache[key] = obj;
            }
            if (obj is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)obj).GetComponent(type);
            return !(obj is null) && type.IsInstanceOfType(obj) ? obj : null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var all = new List<Object>();
            var gos = Engine.sObjects.Concat(sCache.Values.OfType<GameObject>().SelectMany(Tree)).Distinct().ToList();
            foreach (var go in gos)
            {
                if (go.m_Destroyed) continue;
                if (type.IsInstanceOfType(go)) all.Add(go);
                all.AddRange(go.m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)));
            }
            all.AddRange(sCache.Values.Where(o => !(o is GameObject) && !o.m_Destroyed && type.IsInstanceOfType(o)));
            return Engine.TypedArray(all, type);
        }
        static IEnumerable<GameObject> Tree(GameObject go)
        {
            return new[] { go }.Concat(go.m_Transform.m_Children.SelectMany(c => Tree(c.m_GameObject)));
        }

        /// <summary>
        /// Empty body: nothing is unloaded and every cached asset stays in the cache. It also
        /// returns no AsyncOperation, unlike Unity's.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        static bool IsArtType(Type t)
        {
            return !t.IsAbstract && typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && t != typeof(GameObject)
                && !typeof(Component).IsAssignableFrom(t) && !typeof(TextAsset).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t);
        }
        static Object Placeholder(Type t, string name)
        {
            Object o;
            try { o = (Object)Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { o = (Object)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t); o.m_Id = Object.NewId(); }
            o.m_Name = name;
            return o;
        }

        static string FindFile(string path)
        {
            string dir = Root;
            if (dir == null) return null;
            var parts = path.Replace('\\', '/').Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                dir = Directory.GetDirectories(dir).OrderBy(d => Path.GetFileName(d) == parts[i] ? 0 : 1)
                    .FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            string last = parts[parts.Length - 1];
            return Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), last, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta"))
                .OrderBy(f => Path.GetFileNameWithoutExtension(f) == last ? 0 : 1)
                .ThenBy(f => f.EndsWith(".prefab") ? 0 : f.EndsWith(".asset") ? 1 : 2).FirstOrDefault();
        }

        static Object LoadFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file), ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".prefab") return Prefab.Build(JObject.Parse(File.ReadAllText(file)), name, file);
            if (ext == ".asset") return Prefab.BuildAsset(JObject.Parse(File.ReadAllText(file)), name, file);
            if (ext == ".txt" || ext == ".json" || ext == ".bytes" || ext == ".csv" || ext == ".xml")
                return new TextAsset { m_Name = name, m_Bytes = File.ReadAllBytes(file) };
            // Files with other extensions, such as images, are not read. An art type gets an empty
            // object named after the file, without the content Unity would load.
            return IsArtType(type) ? Placeholder(type, name) : null;
        }

        internal static void Cache(string file, Object o) { sCache[file] = o; }
    }

    // The JSON prefab/asset format of DESIGN.md.
    static class Prefab
    {
        static Dictionary<string, Type> sTypes;
        internal static Type FindType(string name)
        {
            if (sTypes == null)
            {
                sTypes = new Dictionary<string, Type>();
                foreach (var t in typeof(Prefab).Assembly.GetTypes().OrderBy(t => typeof(Object).IsAssignableFrom(t) ? 0 : 1))
                    if (!sTypes.ContainsKey(t.Name)) sTypes[t.Name] = t;
            }
            Type r;
            return sTypes.TryGetValue(name, out r) ? r : null;
        }

        internal static GameObject Build(JObject j, string name, string file)
        {
            var pending = new List<KeyValuePair<object, JObject>>();
            var root = BuildGo(j, null, pending);
            root.m_Name = (string)j["name"] ?? name;
            Resources.Cache(file, root);
            foreach (var p in pending) SetFields(p.Key, p.Value, root, file);
            return root;
        }

        internal static Object BuildAsset(JObject j, string name, string file)
        {
            var t = FindType((string)j["type"] ?? "");
            if (t == null || !typeof(Object).IsAssignableFrom(t)) { Debug.LogError("Unknown asset type in " + file); return null; }
            var o = (Object)Activator.CreateInstance(t, true);
            o.m_Name = name;
            Resources.Cache(file, o);
            SetFields(o, j, null, file);
            return o;
        }

        static GameObject BuildGo(JObject j, Transform parent, List<KeyValuePair<object, JObject>> pending)
        {
            var go = new GameObject((string)j["name"] ?? "GameObject", true);
            var layer = j["layer"];
            if (layer != null) go.layer = layer.Type == JTokenType.String ? Math.Max(0, LayerMask.NameToLayer((string)layer)) : (int)layer;
            if (j["tag"] != null) go.tag = (string)j["tag"];
            if (j["active"] != null) go.m_ActiveSelf = (bool)j["active"];
            var t = go.m_Transform;
            var pos = j["localPosition"] ?? j["position"];
            if (pos != null) t.localPosition = (Vector3)Convert(pos, typeof(Vector3), null, null);
            var rot = j["rotation"];
            if (rot != null) t.localRotation = rot.Type == JTokenType.Array ? Quaternion.Euler((Vector3)Convert(rot, typeof(Vector3), null, null)) : Quaternion.Euler(0f, 0f, (float)rot);
            var scale = j["localScale"] ?? j["scale"];
            if (scale != null) t.localScale = (Vector3)Convert(scale, typeof(Vector3), null, null);
            if (!(parent is null)) { t.m_Parent = parent; parent.m_Children.Add(t); }
            var claimed = new HashSet<Component>();
            foreach (JObject jc in (j["components"] as JArray ?? new JArray()))
            {
                var type = FindType((string)jc["type"] ?? "");
                if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Unknown component type '" + jc["type"] + "' in prefab " + go.m_Name); continue; }
                var c = go.m_Components.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x)) ?? go.AddComponent(type);
                claimed.Add(c);
                pending.Add(new KeyValuePair<object, JObject>(c, jc));
            }
            foreach (JObject jch in (j["children"] as JArray ?? new JArray())) BuildGo(jch, t, pending);
            return go;
        }

        /// <summary>
        /// Fields are matched by name at any access level, searching up through the base classes,
        /// and writable properties are set too. Unity's serializer fills only public or
        /// [SerializeField] fields and never properties.
        /// </summary>
        static void SetFields(object target, JObject j, GameObject root, string file)
        {
            var type = target.GetType();
            foreach (var prop in j.Properties())
            {
                if (prop.Name == "type") continue;
                try
                {
                    FieldInfo f = null; PropertyInfo p = null;
                    for (var t = type; t != null && f == null && p == null; t = t.BaseType)
                    {
                        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                        f = t.GetField(prop.Name, all);
                        if (f == null) { p = t.GetProperty(prop.Name, all); if (p != null && !p.CanWrite) p = null; }
                    }
                    if (f != null) f.SetValue(target, Convert(prop.Value, f.FieldType, root, file));
                    else if (p != null) p.SetValue(target, Convert(prop.Value, p.PropertyType, root, file), null);
                    else Debug.LogWarning("No field '" + prop.Name + "' on " + type.Name + " (" + file + ")");
                }
                catch (Exception e) { Debug.LogError("Cannot set " + type.Name + "." + prop.Name + " in " + file + ": " + e.Message); }
            }
        }

        static object Convert(JToken tok, Type t, GameObject root, string file)
        {
            if (tok.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (tok.Type == JTokenType.String && typeof(Object).IsAssignableFrom(t))
            {
                string s = (string)tok;
                if (s.StartsWith("@")) return Resources.Load(s.Substring(1), t);
                if (s.StartsWith("#") && !(root is null)) return Ref(root, s.Substring(1), t);
                return null;
            }
            if (t.IsEnum) return tok.Type == JTokenType.String ? Enum.Parse(t, (string)tok, true) : Enum.ToObject(t, (long)tok);
            if (t == typeof(LayerMask))
            {
                if (tok.Type == JTokenType.Integer) return (LayerMask)(int)tok;
                return (LayerMask)LayerMask.GetMask(tok.Type == JTokenType.Array ? tok.Select(x => (string)x).ToArray() : new[] { (string)tok });
            }
            if (tok is JArray)
            {
                var arr = (JArray)tok;
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(t.GetElementType(), arr.Count);
                    for (int i = 0; i < arr.Count; i++) a.SetValue(Convert(arr[i], t.GetElementType(), root, file), i);
                    return a;
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var l = (IList)Activator.CreateInstance(t);
                    foreach (var e in arr) l.Add(Convert(e, t.GetGenericArguments()[0], root, file));
                    return l;
                }
                if (t.IsValueType)
                {
                    var ctor = t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == arr.Count && c.GetParameters().All(p => p.ParameterType == typeof(float)));
                    if (ctor != null) return ctor.Invoke(arr.Select(x => (object)(float)x).ToArray());
                }
            }
            if (tok is JObject)
            {
                var o = Activator.CreateInstance(t, true);
                SetFields(o, (JObject)tok, root, file);
                return o;
            }
            return tok.ToObject(t);
        }

        static object Ref(GameObject root, string path, Type t)
        {
            Transform tr = root.m_Transform;
            if (path != "" && path != ".")
            {
                tr = root.m_Transform.Find(path);
                if (tr is null && path.StartsWith(root.m_Name + "/")) tr = root.m_Transform.Find(path.Substring(root.m_Name.Length + 1));
                if (tr is null) { Debug.LogError("No object '#" + path + "' in prefab " + root.m_Name); return null; }
            }
            if (t == typeof(Object) || t == typeof(GameObject)) return tr.m_GameObject;
            return tr.m_GameObject.GetComponent(t);
        }
    }
}
