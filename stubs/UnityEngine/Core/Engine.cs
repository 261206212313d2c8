// Stand-in for the Unity engine (UnityEngine): the frame loop and life cycle (hook class Engine, not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static Action<string> Log = Console.WriteLine;
        public static bool QuitRequested;
        public static string LastOpenedURL;
        public static Action<string> OpenURLHandler;

        internal static readonly List<GameObject> sObjects = new List<GameObject>();
        internal static readonly List<Component> sComponents = new List<Component>();
        static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        static readonly List<Component> sToStart = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> sToDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
        internal static readonly List<string> sSceneOrder = new List<string>();
        static string sPendingLoad; static bool sPendingAdditive;
        static float sFixedAccum;

        public static void RegisterScene(string name, Action setup)
        {
            sScenes[name] = setup;
            if (!sSceneOrder.Contains(name)) sSceneOrder.Add(name);
        }

        public static void Step(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += dt;
            // Real time moves by the step's dt, not by the wall clock, so two runs with the same
            // steps see the same values; it still ignores Time.timeScale.
            Time.realtimeSinceStartup += dt;
            RunStarts();
            sFixedAccum += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // There is no cap like Unity's Time.maximumDeltaTime: with fixedDeltaTime 0.02 a
            // 1-second step runs FixedUpdate about 50 times, and float rounding may carry one into
            // the next step.
            while (Time.fixedDeltaTime > 0f && sFixedAccum >= Time.fixedDeltaTime)
            {
                sFixedAccum -= Time.fixedDeltaTime;
                // Only deltaTime is swapped for the fixed step; Time.time keeps the frame's value
                // inside FixedUpdate, whereas Unity reports fixedTime there.
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            RunStarts();
            Broadcast("Update");
            RunCoroutines(false);
            RunStarts();
            Broadcast("LateUpdate");
            Broadcast("OnGUI");
            RunCoroutines(true);
            RunDestroys();
            if (sPendingLoad != null) DoLoad();
        }

        public static void Reset()
        {
            foreach (var go in sObjects.ToArray()) if (go.m_Transform.m_Parent is null) DestroyNow(go);
            sObjects.Clear(); sComponents.Clear(); sCoroutines.Clear(); sToStart.Clear(); sToDestroy.Clear();
            sPendingLoad = null; sFixedAccum = 0f; QuitRequested = false; LastOpenedURL = null;
            Time.ResetAll(); Input.ResetAll(); Screen.SetResolution(1280, 720, false);
            Application.loadedLevelName = "";
            Resources.ClearCache();
            PlayerPrefs.ClearCache();
            Network.ResetAll(); GUI.ResetAll();
        }

        internal static void LoadLevel(string name, bool additive)
        {
            sPendingLoad = name; sPendingAdditive = additive;
        }
        static void DoLoad()
        {
            string name = sPendingLoad; bool additive = sPendingAdditive;
            sPendingLoad = null;
            // Objects are destroyed before the setup is looked up, so an unregistered name still
            // empties the scene, whereas Unity logs an error and keeps the loaded level.
            if (!additive)
            {
                foreach (var go in sObjects.ToArray())
                    if (!go.m_Destroyed && go.m_Transform.m_Parent is null && !go.m_DontDestroy) DestroyNow(go);
                Application.loadedLevelName = name;
            }
            Log("[scene] load " + name + (additive ? " (additive)" : ""));
            Action setup;
            // No OnLevelWasLoaded message follows the setup, unlike Unity.
            if (sScenes.TryGetValue(name, out setup)) Safe(setup);
            else Log("[scene] no setup registered for '" + name + "': empty scene");
        }

        // ---- registry and life cycle ----
        internal static void Register(GameObject go) { sObjects.Add(go); go.m_ActiveCached = go.activeInHierarchy; }

        internal static void Refresh(GameObject go)
        {
            if (go.m_IsAsset || go.m_Destroyed) return;
            bool now = go.activeInHierarchy;
            if (now != go.m_ActiveCached)
            {
                go.m_ActiveCached = now;
                foreach (var c in go.m_Components.ToArray()) Sync(c);
            }
            foreach (var ch in go.m_Transform.m_Children.ToArray()) Refresh(ch.m_GameObject);
        }

        internal static void Sync(Component c)
        {
            var go = c.m_GameObject;
            if (c.m_Destroyed || go.m_IsAsset) return;
            if (go.m_ActiveCached && !c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, "Awake");
            }
            bool should = go.m_ActiveCached && !c.m_Destroyed && c.IsEnabledForMessages;
            if (should && !c.m_EnabledState)
            {
                c.m_EnabledState = true;
                if (!c.m_Started && !sToStart.Contains(c)) sToStart.Add(c);
                Call(c, "OnEnable");
            }
            else if (!should && c.m_EnabledState)
            {
                c.m_EnabledState = false;
                Call(c, "OnDisable");
            }
            if (!go.m_ActiveCached) StopWhere(co => ReferenceEquals(co.m_Owner, c));
        }

        static void RunStarts()
        {
            while (sToStart.Count > 0)
            {
                var list = sToStart.ToArray();
                sToStart.Clear();
                foreach (var c in list)
                {
                    if (c.m_Started || c.m_Destroyed || !c.m_EnabledState) continue;
                    c.m_Started = true;
                    var r = Call(c, "Start");
                    var e = r as IEnumerator;
                    if (e != null && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, e, null);
                }
            }
        }

        internal static void BroadcastAll(string message)
        {
            foreach (var c in sComponents.ToArray()) if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) Call(c, message);
        }

        static void Broadcast(string message)
        {
            foreach (var c in sComponents.ToArray())
                if (c.m_Started && c.m_EnabledState && !c.m_Destroyed) Call(c, message);
        }

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> sMethods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static MethodInfo FindMethod(Type type, string name, bool oneArg)
        {
            Dictionary<string, MethodInfo> d;
            if (!sMethods.TryGetValue(type, out d)) sMethods[type] = d = new Dictionary<string, MethodInfo>();
            string key = oneArg ? name + "/1" : name;
            MethodInfo m;
            if (d.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (oneArg ? 1 : 0));
            return d[key] = m;
        }

        static object Call(Component c, string message)
        {
            var m = FindMethod(c.GetType(), message, false);
            if (m == null) return null;
            try { return m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }
        static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static bool SendTo(GameObject go, string name, object value)
        {
            bool any = false;
            if (!go.activeInHierarchy) return false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                var m = FindMethod(c.GetType(), name, true);
                object[] args = null;
                if (m != null) args = new[] { value };
                else m = FindMethod(c.GetType(), name, false);
                if (m == null) continue;
                any = true;
                try { m.Invoke(c, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                catch (ArgumentException e) { Debug.LogException(e); }
            }
            return any;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine) { m_MethodName = methodName };
            sCoroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            StopWhere(c => ReferenceEquals(c.m_Owner, owner) && which(c));
        }
        static void StopWhere(Func<Coroutine, bool> which)
        {
            foreach (var co in sCoroutines.Where(which).ToArray()) Finish(co);
        }

        static void Advance(Coroutine co)
        {
            co.m_LastFrame = Time.frameCount;
            co.m_Wait = null;
            while (co.m_Stack.Count > 0)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!more) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is CustomYieldInstruction || y is Coroutine || y is WaitForEndOfFrame) { co.m_Wait = y; return; }
                if (y is WaitForSeconds) { co.m_Wait = y; co.m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds; return; }
                if (y is IEnumerator) { co.m_Stack.Push((IEnumerator)y); continue; }
                return;
            }
            Finish(co);
        }
        static void Finish(Coroutine co) { co.m_Done = true; sCoroutines.Remove(co); }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in sCoroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { Finish(co); continue; }
                var w = co.m_Wait;
                if (endOfFrame) { if (w is WaitForEndOfFrame) Advance(co); continue; }
                if (w is WaitForEndOfFrame) continue;
                if (co.m_LastFrame >= Time.frameCount && !(w is Coroutine)) continue;
                if (w is WaitForSeconds && Time.time < co.m_WaitUntil) continue;
                if (w is CustomYieldInstruction && ((CustomYieldInstruction)w).keepWaiting) continue;
                if (w is Coroutine && !((Coroutine)w).m_Done) continue;
                Advance(co);
            }
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t) { sToDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
        static void RunDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = sToDestroy.Where(p => p.Value <= Time.time).ToArray();
                if (due.Length == 0) return;
                sToDestroy.RemoveAll(p => p.Value <= Time.time);
                foreach (var p in due) if (!p.Key.m_Destroyed) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            var go = obj as GameObject;
            var comp = obj as Component;
            if (go != null)
            {
                foreach (var ch in go.m_Transform.m_Children.ToArray()) DestroyNow(ch.m_GameObject);
                foreach (var c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
                go.m_Destroyed = true;
                go.m_Transform.m_Destroyed = true;
                var p = go.m_Transform.m_Parent;
                if (!(p is null)) p.m_Children.Remove(go.m_Transform);
                sObjects.Remove(go);
                sComponents.Remove(go.m_Transform);
            }
            else if (comp is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (comp != null) DestroyComponent(comp);
            else obj.m_Destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c.m_EnabledState) { c.m_EnabledState = false; Call(c, "OnDisable"); }
            if (c.m_Awoken) Call(c, "OnDestroy");
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
            sComponents.Remove(c);
            StopWhere(co => ReferenceEquals(co.m_Owner, c));
        }

        internal static Object[] TypedArray(List<Object> list, Type type)
        {
            var a = Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
            return (Object[])a;
        }
    }
}
