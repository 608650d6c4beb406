// Stand-in for the Unity engine: the scene, the life cycle and the player loop (not the engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static readonly List<KeyValuePair<string, bool>> pendingLoads = new List<KeyValuePair<string, bool>>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
        static int deferDepth;

        internal static GameObject[] SceneObjects() { return objects.Where(go => !go.destroyed).ToArray(); }

        static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform)
                foreach (GameObject go in Hierarchy(child.gameObject))
                    yield return go;
        }

        internal static IDisposable DeferLifeCycle()
        {
            deferDepth++;
            return new Deferral();
        }

        sealed class Deferral : IDisposable
        {
            public void Dispose()
            {
                if (--deferDepth > 0)
                    return;
                Component[] queued = pendingAwake.ToArray();
                pendingAwake.Clear();
                foreach (Component c in queued)
                    if (!c.destroyed && c.gameObjectValue.inScene && c.gameObjectValue.activeInHierarchy)
                        AwakenNow(c);
            }
        }

        internal static void Enter(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root).ToArray())
                if (!go.inScene)
                {
                    go.inScene = true;
                    objects.Add(go);
                }
            if (root.activeInHierarchy)
                Activate(root);
        }

        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            Transform parent = go.transform.parent;
            bool inScene = parent == null ? go.inScene : parent.gameObject.inScene;
            if (inScene && !go.inScene)
            {
                Enter(go);
                return;
            }
            if (!inScene && go.inScene)
            {
                foreach (GameObject child in Hierarchy(go))
                {
                    child.inScene = false;
                    objects.Remove(child);
                }
                return;
            }
            if (go.inScene && wasActive != go.activeInHierarchy)
            {
                if (wasActive)
                    Deactivate(go);
                else
                    Activate(go);
            }
        }

        internal static void Activate(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root).ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        Awaken(c);
        }

        internal static void Awaken(Component c)
        {
            if (deferDepth > 0)
                pendingAwake.Add(c);
            else
                AwakenNow(c);
        }

        static void AwakenNow(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                    Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b.enableCalled && !c.destroyed && c.gameObjectValue.activeInHierarchy)
                SetEnabledState(b, true);
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root).ToArray())
                foreach (Component c in go.components.ToArray())
                {
                    if (c is Behaviour b && b.enableCalled)
                        SetEnabledState(b, false);
                    if (c is MonoBehaviour m)
                        m.StopAllCoroutines();
                }
        }

        internal static void SetEnabledState(Behaviour b, bool value)
        {
            if (b.enableCalled == value)
                return;
            b.enableCalled = value;
            if (b is MonoBehaviour)
                Call(b, value ? "OnEnable" : "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject root)
            {
                GameObject[] all = Hierarchy(root).ToArray();
                foreach (GameObject go in all)
                    foreach (Component c in go.components.ToArray())
                        Retire(c);
                foreach (GameObject go in all)
                {
                    go.destroyed = true;
                    objects.Remove(go);
                    foreach (Component c in go.components)
                        c.destroyed = true;
                }
                root.transform.parent?.children.Remove(root.transform);
            }
            else if (obj is Component component)
            {
                if (component is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed.");
                    return;
                }
                Retire(component);
                component.destroyed = true;
                component.gameObjectValue.components.Remove(component);
            }
            else
                obj.destroyed = true;
        }

        static void Retire(Component c)
        {
            if (c is Behaviour b && b.enableCalled)
                SetEnabledState(b, false);
            if (c is MonoBehaviour m)
            {
                m.StopAllCoroutines();
                if (m.awoken)
                    Call(m, "OnDestroy");
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = Tuple.Create(type, name);
            if (methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract);
            methods[key] = found;
            return found;
        }

        // Calls a message by name as the engine does; false where the component has no such method.
        internal static bool Call(Component c, string name, object arg = null)
        {
            MethodInfo method = FindMethod(c.GetType(), name);
            if (method == null)
                return false;
            try
            {
                object result = method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine && c is MonoBehaviour m && !m.destroyed)
                    m.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        internal static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (GameObject go in SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour m && !m.destroyed && m.enabled && m.awoken && m.gameObjectValue.activeInHierarchy)
                            yield return m;
        }

        internal static void Broadcast(string message, object arg = null)
        {
            foreach (MonoBehaviour m in LiveBehaviours().ToArray())
                if (!m.destroyed)
                    Call(m, message, arg);
        }

        internal static void RunFrame(float frameTime)
        {
            WWW.WaitForPending();
            Time.Advance(frameTime);
            StartPending();
            int steps = 0;
            // Runs at most 10 fixed steps a frame, then moves fixedTime up to time and drops the
            // rest; Unity instead limits catch-up through Time.maximumDeltaTime, which caps each
            // frame's deltaTime.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && steps++ < 10)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                RunMessage("FixedUpdate");
                Simulation.Step(Time.fixedDeltaTime);
            }
            if (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
                Time.fixedTime = Time.time;
            RunMessage("Update");
            StepCoroutines(false);
            RunMessage("LateUpdate");
            StepCoroutines(true);
            foreach (KeyValuePair<Object, float> due in pendingDestroys.ToArray())
                if (due.Value <= Time.time)
                {
                    pendingDestroys.Remove(due);
                    if (!due.Key.destroyed)
                        DestroyNow(due.Key);
                }
            while (pendingLoads.Count > 0)
            {
                KeyValuePair<string, bool> load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                Host.LoadNow(load.Key, load.Value);
            }
        }

        static void StartPending()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour m in LiveBehaviours().ToArray())
                    if (!m.started && !m.destroyed && m.enabled && m.gameObjectValue.activeInHierarchy)
                    {
                        m.started = true;
                        any = true;
                        Call(m, "Start");
                    }
            }
        }

        static void RunMessage(string message)
        {
            foreach (MonoBehaviour m in LiveBehaviours().ToArray())
                if (m.started && !m.destroyed && m.enabled && m.gameObjectValue.activeInHierarchy)
                    Call(m, message);
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished || co.owner.destroyed)
                {
                    co.finished = true;
                    coroutines.Remove(co);
                    continue;
                }
                if (co.Ready(endOfFrame))
                    co.Advance();
            }
        }

        internal static void Clear()
        {
            foreach (GameObject go in SceneObjects())
                if (go.transform.parent == null)
                    DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            pendingLoads.Clear();
            pendingAwake.Clear();
            deferDepth = 0;
        }
    }

    /// <summary>The host's side of the stand-in (not part of Unity): the scene table, prefab templates and the frame loop.</summary>
    public static class Host
    {
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        public static float frameTime = 1f / 30f;
        public static bool quitRequested;

        public static void AddScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        /// <summary>A prefab template: kept out of the scene, with no life cycle, until Instantiate copies it in.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name, null, true);
            foreach (Type type in components)
                go.AddComponent(type);
            return go;
        }

        internal static void LoadNow(string name, bool additive)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            if (index < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (!additive)
            {
                foreach (GameObject go in World.SceneObjects())
                    if (go.transform.parent == null && !go.keptOnLoad)
                        World.DestroyNow(go);
                Application.loadedLevelName = name;
                Application.loadedLevel = index;
            }
            using (World.DeferLifeCycle())
                scenes[index].Value();
            World.Broadcast("OnLevelWasLoaded", index);
        }

        public static void Frame() { World.RunFrame(frameTime); }
        public static void RunFrames(int count) { for (int i = 0; i < count && !quitRequested; i++) Frame(); }
        public static void RunFor(float seconds) { RunUntil(() => false, seconds); }
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end || quitRequested)
                    return false;
                Frame();
            }
            return true;
        }

        public static void SetFocus(bool focused) { World.Broadcast("OnApplicationFocus", focused); }
        public static void Reset()
        {
            World.Clear();
            scenes.Clear();
            quitRequested = false;
            Time.Reset();
            Physics2D.Reset();
            Application.loadedLevelName = "";
            Application.loadedLevel = -1;
            PlayerPrefs.Reload();
        }
    }

    public static class Time
    {
        /// <summary>
        /// Keeps the frame's time even while FixedUpdate runs; Unity returns fixedTime from
        /// Time.time, and fixedDeltaTime from deltaTime, when they are read inside FixedUpdate.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Advances only by the simulated frame time in Advance; Unity's value follows the wall
        /// clock and keeps running whatever timeScale is.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Advance(float frameTime)
        {
            frameCount++;
            unscaledTime += frameTime;
            realtimeSinceStartup += frameTime;
            // There is no Time.maximumDeltaTime cap here, so a long frame gives a deltaTime of its
            // full scaled length; Unity would clamp it.
            deltaTime = frameTime * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = realtimeSinceStartup = fixedTime = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        static string dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-data");

        /// <summary>
        /// Comes from the GAME_DATA_PATH environment variable or a game-data folder in the temp
        /// directory. It can be set, which also reloads PlayerPrefs. In Unity this property is
        /// read-only and fixed by the platform.
        /// </summary>
        public static string persistentDataPath
        {
            get { return dataPath; }
            set { dataPath = value; PlayerPrefs.Reload(); }
        }
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; } = -1;
        /// <summary>
        /// Always true here; Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Only stored: frames advance by Host.frameTime whatever this holds, while Unity paces its
        /// frames to the target.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static void LoadLevel(string name) { World.pendingLoads.Add(new KeyValuePair<string, bool>(name, false)); }
        public static void LoadLevelAdditive(string name) { World.pendingLoads.Add(new KeyValuePair<string, bool>(name, true)); }
        public static void Quit()
        {
            if (Host.quitRequested)
                return;
            Host.quitRequested = true;
            World.Broadcast("OnApplicationQuit");
        }
    }
}
