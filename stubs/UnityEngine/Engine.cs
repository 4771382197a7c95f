// Stand-in for the Unity player loop: the object registry, levels, and one frame after another with a fixed time step
// (Awake when a component is added, Start before its first Update, FixedUpdate, Update, coroutines, LateUpdate, OnGUI,
// end of frame, then the destroys that are due). The host (or a test) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> s_levels = new Dictionary<string, Action>(StringComparer.Ordinal);
        static readonly List<KeyValuePair<string, bool>> s_pendingLevels = new List<KeyValuePair<string, bool>>();
        static readonly HashSet<MonoBehaviour> s_notifiedEnabled = new HashSet<MonoBehaviour>();

        public const float FrameStep = 1f / 30f;
        public static string DataFolder { get; set; }
        public static string ResourcesFolder { get; set; }
        public static List<string> Errors { get; } = new List<string>();
        public static Action<string> OnOpenURL;
        public static bool QuitRequested { get; internal set; }

        // Starts from nothing: no objects, time zero, the given folders (a new temp folder for the player's data when none).
        public static void Reset(string dataFolder = null, string resourcesFolder = null)
        {
            foreach (GameObject go in s_objects.ToList()) if (!go.m_destroyed) go.DestroyInternal();
            s_objects.Clear();
            s_pendingDestroy.Clear();
            s_levels.Clear();
            s_notifiedEnabled.Clear();
            s_pendingLevels.Clear();
            Errors.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            GUI.Reset();
            Application.loadedLevelName = "";
            DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "threekingdoms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            ResourcesFolder = resourcesFolder ?? FindResourcesFolder();
            PlayerPrefs.Load();
            Resources.ClearCache();
        }

        static string FindResourcesFolder()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string p = Path.Combine(d.FullName, "Assets", "Resources");
                    if (Directory.Exists(p)) return p;
                }
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources");
        }

        public static void RegisterLevel(string name, Action builder) { s_levels[name] = builder; }
        public static bool HasLevel(string name) { return s_levels.ContainsKey(name); }

        internal static void RequestLevel(string name, bool additive)
        {
            s_pendingLevels.Add(new KeyValuePair<string, bool>(name, additive));
        }
        public static bool IsLoadingLevel { get { return s_pendingLevels.Count > 0; } }

        // Loads a level at once (the host's start, and pending LoadLevel calls at the start of a frame).
        public static void LoadLevelNow(string name, bool additive = false)
        {
            if (!additive)
            {
                foreach (GameObject go in s_objects.Where(g => g.transform.parent == null && !g.m_keepOnLoad).ToList())
                    if (!go.m_destroyed) go.DestroyInternal();
                Time.OnLevelLoaded();
                Application.loadedLevelName = name;
            }
            if (!s_levels.TryGetValue(name, out Action builder))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            builder();
            // Every behaviour gets 0 as the level index, whatever level was built, unlike Unity,
            // which passes the loaded level's index in the build settings.
            foreach (MonoBehaviour mb in Behaviours().ToList()) Messages.Invoke(mb, "OnLevelWasLoaded", 0);
        }

        static int s_buildingAssets, s_deferAwake;
        sealed class Scope : IDisposable
        {
            readonly Action m_end;
            public Scope(Action end) { m_end = end; }
            public void Dispose() { m_end(); }
        }
        // Objects made inside this scope are assets (prefabs): not in the level, their components not awake.
        internal static IDisposable BuildingAssets() { s_buildingAssets++; return new Scope(() => s_buildingAssets--); }
        // Components added inside this scope wait for Awake until the caller wakes them.
        internal static IDisposable DeferAwake() { s_deferAwake++; return new Scope(() => s_deferAwake--); }

        internal static void Register(GameObject go) { if (s_buildingAssets == 0 && !s_objects.Contains(go)) s_objects.Add(go); }
        internal static void Unregister(GameObject go) { s_objects.Remove(go); }
        public static IEnumerable<GameObject> AllGameObjects() { return s_objects.Where(g => !g.m_destroyed).ToList(); }
        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return s_objects.Where(g => !g.m_destroyed && g.activeInHierarchy)
                .SelectMany(g => g.m_components.OfType<MonoBehaviour>()).Where(b => !b.m_destroyed).ToList();
        }

        // The game's and the plugins' assemblies, loaded on first need as Unity loads the project's scripts.
        static readonly string[] ScriptAssemblies = { "Game", "Plugins" };
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        public static Type FindType(string name)
        {
            if (s_types.TryGetValue(name, out Type found)) return found;
            if (s_types.Count == 0)
                foreach (string a in ScriptAssemblies)
                    try { Assembly.Load(a); } catch (IOException) { }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name);
                if (t != null) return s_types[name] = t;
            }
            return null;
        }

        // Runs a piece of game code as Unity does: an exception is logged and the frame goes on.
        internal static void Guard(Action a, Object context)
        {
            try { a(); }
            catch (TargetInvocationException e) when (e.InnerException != null) { Debug.LogException(e.InnerException, context); }
            catch (Exception e) { Debug.LogException(e, context); }
        }

        internal static void OnComponentAdded(Component c)
        {
            if (s_buildingAssets > 0 || s_deferAwake > 0) return;
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) SyncBehaviour(mb);
        }

        static void SyncBehaviour(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            bool active = mb.gameObject != null && mb.gameObject.activeInHierarchy;
            if (active && !mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Invoke(mb, "Awake", null);
            }
            bool enabled = active && mb.enabled && mb.m_awoken;
            if (enabled && s_notifiedEnabled.Add(mb)) Messages.Invoke(mb, "OnEnable", null);
            else if (!enabled && s_notifiedEnabled.Remove(mb)) Messages.Invoke(mb, "OnDisable", null);
        }

        internal static void OnEnabledChanged(MonoBehaviour mb) { SyncBehaviour(mb); }
        internal static void OnActiveChanged(GameObject go)
        {
            foreach (Transform t in go.transform.SelfAndDescendants().ToList())
                foreach (MonoBehaviour mb in t.gameObject.m_components.OfType<MonoBehaviour>().ToList())
                {
                    if (!t.gameObject.activeInHierarchy) mb.StopAllCoroutines();
                    SyncBehaviour(mb);
                }
        }
        internal static void OnBehaviourDestroyed(MonoBehaviour mb)
        {
            if (s_notifiedEnabled.Remove(mb)) Messages.Invoke(mb, "OnDisable", null);
            if (mb.m_awoken) Messages.Invoke(mb, "OnDestroy", null);
            mb.StopAllCoroutines();
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            if (!obj.m_destroyed) obj.DestroyInternal();
        }

        // One frame of the player loop.
        public static void Step()
        {
            // the levels asked for during the last frame, in order (LoadLevel then LoadLevelAdditive both happen)
            while (s_pendingLevels.Count > 0)
            {
                KeyValuePair<string, bool> level = s_pendingLevels[0];
                s_pendingLevels.RemoveAt(0);
                LoadLevelNow(level.Key, level.Value);
            }
            Time.Advance();
            Input.BeginFrame();

            foreach (MonoBehaviour mb in Behaviours())
                if (mb.isActiveAndEnabled && !mb.m_started)
                {
                    mb.m_started = true;
                    Messages.Invoke(mb, "Start", null);
                }

            Physics.Simulate();
            // FixedUpdate runs exactly once in each Step here, while Unity runs it zero or more
            // times per frame to keep pace with its fixed time step.
            RunMessage("FixedUpdate");
            ResumeCoroutines(c => c.m_waitFor is WaitForFixedUpdate);
            RunMessage("Update");
            WWW.CompleteAll();
            foreach (MonoBehaviour mb in Behaviours()) if (mb.m_invokes.Count > 0) mb.RunInvokes();
            ResumeCoroutines(c => c.m_lastStepFrame != Time.frameCount && c.IsReady());
            foreach (GameObject go in AllGameObjects())
                if (go.activeInHierarchy) foreach (Animation a in go.GetComponents<Animation>()) if (a.enabled) a.Advance(Time.deltaTime);
            RunMessage("LateUpdate");
            GUI.RunFrame(Behaviours().Where(mb => mb.isActiveAndEnabled && Messages.Has(mb, "OnGUI")).ToList());
            ResumeCoroutines(c => c.m_waitFor is WaitForEndOfFrame);

            foreach (var pair in s_pendingDestroy.Where(p => p.Value <= Time.time).ToList())
            {
                s_pendingDestroy.Remove(pair);
                if (!pair.Key.m_destroyed) pair.Key.DestroyInternal();
            }
            Input.EndFrame();
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        static void RunMessage(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.isActiveAndEnabled && mb.m_started && !mb.m_destroyed) Messages.Invoke(mb, message, null);
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (MonoBehaviour mb in Behaviours())
                foreach (Coroutine c in mb.m_coroutines.ToList())
                {
                    if (c.m_done || mb.m_destroyed || !mb.gameObject.activeInHierarchy || !ready(c)) continue;
                    Guard(() => { if (!c.Step()) mb.m_coroutines.Remove(c); }, mb);
                }
        }

        public static int PendingRequests { get { return WWW.InFlight; } }
    }
}
