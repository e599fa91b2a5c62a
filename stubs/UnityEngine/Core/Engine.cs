// The stand-in's player loop (what Unity's native player does): objects, messages, frames, coroutines, Invoke.
// Hosts (the Player and tests) call Engine.Reset, Engine.Step / Engine.Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static int s_DeferAwake;
        internal static bool s_BuildingAsset;
        internal static int CurrentSceneHandle { get { return SceneManagement.SceneManager.s_BuildingHandle ?? SceneManagement.SceneManager.s_ActiveHandle; } }

        /// <summary>Hooks for built-in components (physics before Update, audio/animation after it).</summary>
        public static event Action BeforeUpdate, AfterUpdate;
        public static bool QuitRequested { get; internal set; }

        class InvokeEntry { public MonoBehaviour Owner; public string Method; public float Time; public float Rate; }

        /// <summary>A fresh world: every object destroyed, time, input, scenes and PlayerPrefs reset, the game's statics reloaded.</summary>
        public static void Reset(string persistentDataPath = null)
        {
            // Objects are only flagged as destroyed here, so no OnDisable or OnDestroy message is
            // sent, unlike Unity, which sends both when the objects of a scene go away.
            foreach (GameObject go in s_Objects.ToArray()) { foreach (Component c in go.m_Components) c.m_Destroyed = true; go.m_Destroyed = true; }
            s_Objects.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_PendingDestroy.Clear();
            s_DeferAwake = 0; s_BuildingAsset = false; QuitRequested = false;
            BeforeUpdate = null; AfterUpdate = null;
            ResetHooks?.Invoke();
            if (persistentDataPath != null) Application.s_PersistentDataPath = persistentDataPath;
            Time.Reset();
            ReloadGameStatics();
        }

        /// <summary>Stand-in parts that keep static state register their reset here.</summary>
        public static event Action ResetHooks;

        static Dictionary<FieldInfo, object> s_Statics;

        /// <summary>What Unity's domain reload does at play: the game's static fields back to their first values.</summary>
        static void ReloadGameStatics()
        {
            Assembly game = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Assembly-CSharp");
            // Not loaded yet at the first reset: load it now, so that the first values are taken before any game code runs.
            if (game == null) try { game = Assembly.Load("Assembly-CSharp"); } catch (System.IO.IOException) { return; }
            if (s_Statics == null)
            {
                s_Statics = new Dictionary<FieldInfo, object>();
                foreach (Type t in game.GetTypes().Where(t => !t.ContainsGenericParameters))
                {
                    try { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle); }
                    catch (Exception) { continue; }
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral) s_Statics[f] = CopyStatic(f.GetValue(null));
                }
                return;
            }
            // Unlike a domain reload, which reruns every static initializer, this puts back the
            // values snapshotted at the first reset. A readonly field is refilled only when it
            // holds a growable IList or an IDictionary. Copied lists and dictionaries hold the
            // same element objects as the snapshot, so changes made inside those elements carry
            // over.
            foreach (var pair in s_Statics)
            {
                if (!pair.Key.IsInitOnly) pair.Key.SetValue(null, CopyStatic(pair.Value));
                else if (pair.Key.GetValue(null) is IList list && pair.Value is IList first && !list.IsFixedSize) { list.Clear(); foreach (object o in first) list.Add(o); }
                else if (pair.Key.GetValue(null) is IDictionary dict && pair.Value is IDictionary firstDict) { dict.Clear(); foreach (DictionaryEntry e in firstDict) dict.Add(e.Key, e.Value); }
            }
        }

        static object CopyStatic(object value)
        {
            if (value is Array a) return a.Clone();
            if (value is IDictionary || value is IList && value.GetType().IsGenericType) return Activator.CreateInstance(value.GetType(), value);
            return IsGameData(value) ? CopyGameData(value) : value;
        }

        // A plain object of the game's own classes (settings and such) held by a static is copied whole, arrays and
        // objects of its fields too, so that each reload starts from its first state.
        static bool IsGameData(object value)
        {
            return value != null && value.GetType().IsClass && !(value is Object) && !(value is Delegate) && value.GetType().Assembly.GetName().Name == "Assembly-CSharp";
        }

        static object CopyGameData(object value)
        {
            if (value is Array a && !a.GetType().GetElementType().IsValueType)
            {
                var array = (Array)a.Clone();
                for (int i = 0; i < array.Length; i++) array.SetValue(CopyGameData(array.GetValue(i)), i);
                return array;
            }
            if (!IsGameData(value)) return value;
            object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            for (Type t = value.GetType(); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, CopyGameData(f.GetValue(value)));
            return copy;
        }

        internal static void Register(GameObject go) { if (!go.m_IsAsset) s_Objects.Add(go); }
        internal static IEnumerable<GameObject> LiveObjects() { return s_Objects.Where(g => !g.m_Destroyed).ToArray(); }

        /// <summary>Runs build with Awake/OnEnable held back until all it created exists, as a scene load does.</summary>
        public static void Build(Action build)
        {
            int first = s_Objects.Count;
            s_DeferAwake++;
            try { build(); }
            finally { s_DeferAwake--; }
            if (s_DeferAwake == 0) AwakeAll(s_Objects.Skip(first).ToList());
        }

        internal static void AwakeAll(List<GameObject> created)
        {
            foreach (GameObject go in created)
                if (!go.m_Destroyed && go.activeInHierarchy)
                    foreach (Component c in go.m_Components.ToArray()) Activate(c);
        }

        // ---- lifecycle messages ----
        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b) || c.m_Destroyed) return;
            if (b is MonoBehaviour mb && !b.m_Awoken) { b.m_Awoken = true; Message(mb, "Awake"); }
            if (b.enabled && !b.m_EnableCalled && !b.m_Destroyed && b.gameObject.activeInHierarchy)
            {
                b.m_EnableCalled = true;
                if (b is MonoBehaviour m) Message(m, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (!(c is Behaviour b) || !b.m_EnableCalled) return;
            b.m_EnableCalled = false;
            if (b is MonoBehaviour m) Message(m, "OnDisable");
        }

        internal static void ChangeActive(GameObject root, bool active)
        {
            foreach (GameObject go in root.Walk(true).ToArray())
            {
                if (active && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (active) Activate(c);
                    else { Deactivate(c); if (c is MonoBehaviour m) StopCoroutines(m, x => true); }
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.ContainsGenericParameters)
                    .OrderBy(m => m.GetParameters().Length == args ? 0 : 1)
                    .FirstOrDefault(m => m.GetParameters().Length == args || m.GetParameters().Length == 0);
                if (found != null) break;
            }
            return s_Methods[key] = found;
        }

        /// <summary>Calls a message on a behaviour if it has it; exceptions are logged as Unity does.</summary>
        public static bool Message(MonoBehaviour mb, string name, params object[] args) { return Message(mb, name, args, false); }
        internal static bool Message(MonoBehaviour mb, string name, object[] args, bool any)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return false;
            try { if (m.Invoke(mb, m.GetParameters().Length == 0 ? null : args) is IEnumerator routine) StartCoroutine(mb, routine, null); } // IEnumerator Start() runs as a coroutine
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static object Call(MonoBehaviour mb, string name, object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) { Debug.LogError("Method " + name + " not found on " + mb.GetType().Name); return null; }
            try { return m.Invoke(mb, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            // Unity always puts off Destroy until after the current Update loop. Here a zero delay
            // outside Step destroys the object at once, with its OnDisable and OnDestroy.
            if (t <= 0f && s_InFrame == 0) { DestroyNow(obj); return; }
            s_PendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
                if (go.activeInHierarchy) foreach (Component c in go.m_Components.ToArray()) Deactivate(c);
                foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
                if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
                go.OnEngineDestroy();
                s_Objects.Remove(go);
            }
            else if (obj is Component c)
            {
                // Unity refuses to destroy a Transform component and logs an error, while here the
                // whole GameObject and its children are destroyed instead.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                Deactivate(c);
                DestroyComponent(c);
                c.gameObject.m_Components.Remove(c);
            }
            else obj.OnEngineDestroy();
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
                if (mb.m_Awoken) Message(mb, "OnDestroy");
            }
            c.OnEngineDestroy();
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            if (routine == null) { co.m_Done = true; return co; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.m_Done = true;
                return co;
            }
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_Coroutines.Where(c => c.m_Owner == owner && which(c)).ToArray()) { c.m_Done = true; s_Coroutines.Remove(c); }
        }

        static void Advance(Coroutine co)
        {
            bool more;
            try { more = co.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { co.m_Done = true; s_Coroutines.Remove(co); return; }
            object y = co.m_Routine.Current;
            co.m_Wait = y;
            co.m_ResumeFrame = Time.frameCount + 1;
            if (y is WaitForSeconds w) co.m_ResumeTime = Time.time + w.m_Seconds;
            else if (y is IEnumerator e && !(y is CustomYieldInstruction)) co.m_Wait = StartCoroutine(co.m_Owner, e, null);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object y = co.m_Wait;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (Time.frameCount < co.m_ResumeFrame) return false;
            if (y is WaitForSeconds) return Time.time >= co.m_ResumeTime;
            if (y is Coroutine c) return c.m_Done;
            if (y is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (!co.m_Done && !co.m_Owner.m_Destroyed && Ready(co, endOfFrame)) Advance(co);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + Math.Max(0f, time), Rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { s_Invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return s_Invokes.Any(i => i.Owner == owner && (method == null || i.Method == method)); }

        static void RunInvokes()
        {
            foreach (InvokeEntry i in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(i) || Time.time < i.Time) continue;
                if (i.Owner.m_Destroyed) { s_Invokes.Remove(i); continue; }
                if (i.Rate > 0f) i.Time += i.Rate; else s_Invokes.Remove(i);
                Call(i.Owner, i.Method, Array.Empty<object>());
            }
        }

        // ---- frames ----
        static int s_InFrame;

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return s_Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToArray();
        }

        static void StartNew()
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) { mb.m_Started = true; Message(mb, "Start"); }
        }

        /// <summary>Runs one frame of deltaTime seconds (scaled by Time.timeScale).</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            s_InFrame++;
            try
            {
                Time.Advance(deltaTime);
                SceneManagement.SceneManager.ProcessPending();
                Input.NextFrame();
                StartNew(); // before the physics step, as in Unity
                BeforeUpdate?.Invoke();
                StartNew();
                foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) Message(mb, "Update");
                RunInvokes();
                RunCoroutines(false);
                AfterUpdate?.Invoke();
                foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) Message(mb, "LateUpdate");
                // Unity resumes WaitForEndOfFrame after the frame is rendered. Here it resumes
                // right after LateUpdate and before this frame's pending destroys run.
                RunCoroutines(true);
                foreach (var d in s_PendingDestroy.ToArray())
                    if (d.time <= Time.time) { s_PendingDestroy.Remove(d); DestroyNow(d.obj); }
            }
            finally { s_InFrame--; }
        }

        /// <summary>Runs frames of deltaTime until seconds (unscaled, so a paused game still runs) have passed or the application quits.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-5f && !QuitRequested) Step(deltaTime);
        }

        /// <summary>Runs frames until condition holds (or maxSeconds of unscaled time pass); returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float deltaTime = 1f / 60f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || QuitRequested) return false;
                Step(deltaTime);
            }
            return true;
        }

        /// <summary>Host: the application goes to the background (true) or comes back (false).</summary>
        public static void Pause(bool paused) { SendToAll("OnApplicationPause", paused); }

        internal static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in Behaviours()) if (!mb.m_Destroyed) Message(mb, message, args);
        }
    }
}
