// Stand-in for the Unity engine (UnityEngine): Instantiate, copying the fields Unity serializes and remapping references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static Object Clone(Object original, bool placed, Vector3 pos, Quaternion rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo is null)
            {
                // Objects that are neither GameObjects nor Components are built without running
                // any constructor, then get every instance field copied, private and unserialized
                // ones included, with class-typed values shared. Unity copies only serialized data
                // into such a clone.
                var copy = (Object)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(), true);
                copy.m_Id = Object.NewId();
                copy.hideFlags = original.hideFlags;
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(srcGo, map);
            foreach (var pair in map.ToArray())
            {
                var src = pair.Key as Component;
                if (src == null || src is Transform) continue;
                CopyFields(src, pair.Value, map, false);
                var b = src as Behaviour;
                if (b != null) ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
            }
            root.m_Name = srcGo.m_Name + "(Clone)";
            var rt = root.m_Transform;
            if (placed) { rt.position = pos; rt.rotation = rot; }
            MakeLive(root);
            Refresh(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_Name, true) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            var st = src.m_Transform;
            go.m_Transform.localPosition = st.localPosition;
            go.m_Transform.localRotation = st.localRotation;
            go.m_Transform.localScale = st.localScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in st.m_Children)
            {
                var cg = CloneTree(ch.m_GameObject, map);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        internal static void MakeLive(GameObject go)
        {
            go.m_IsAsset = false;
            Register(go);
            go.m_ActiveCached = false;
            foreach (var c in go.m_Components) if (!(c is Transform)) sComponents.Add(c);
            foreach (var ch in go.m_Transform.m_Children) MakeLive(ch.m_GameObject);
        }

        static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] r;
            if (sFields.TryGetValue(type, out r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
                        list.Add(f);
            return sFields[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            // Custom [Serializable] classes count only when they live in the same assembly as this
            // stub, whereas Unity serializes such classes from any script assembly.
            return t.IsValueType || (t.IsSerializable && t.Assembly == typeof(Engine).Assembly);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all)
        {
            var fields = all
                ? AllFields(src.GetType())
                : SerializedFields(src.GetType());
            foreach (var f in fields) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, all));
        }
        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool shallowClasses)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            var o = v as Object;
            if (!(o is null)) { Object m; return map.TryGetValue(o, out m) ? m : v; }
            var t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1, shallowClasses), i);
                return na;
            }
            if (v is IList && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1, shallowClasses));
                return nl;
            }
            if (v is IDictionary && shallowClasses)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v) nd[e.Key] = e.Value;
                return nd;
            }
            if (t.IsValueType || shallowClasses || depth > 7 || !Serializable(t) || typeof(Delegate).IsAssignableFrom(t)) return v;
            var copy = Activator.CreateInstance(t, true);
            foreach (var f in SerializedFields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1, false));
            return copy;
        }
    }
}
