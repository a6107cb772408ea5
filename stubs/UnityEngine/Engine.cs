// Stand-in of Unity's player loop: not Unity's code. It keeps the scene's objects, calls the scripts' messages in
// Unity's documented order (Awake, OnEnable, Start, FixedUpdate at a fixed step, Update, coroutines, animation,
// LateUpdate, OnGUI, end of frame, OnDisable, OnDestroy), runs coroutines, game time, Instantiate/Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Component> engineComponents = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingScene;
        internal static int deferDepth;

        internal static int frame;
        /// <summary>
        /// deltaTime is a fixed 1/30 s here, so every frame advances game time by the same step. In
        /// Unity it is the measured length of the last frame.
        /// </summary>
        internal static float time, fixedTime, deltaTime = 1f / 30f;
        internal const float fixedDeltaTime = 0.02f;
        internal static bool inFixed;

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb))
            {
                engineComponents.Add(c);
                return;
            }
            behaviours.Add(mb);
            if (deferDepth > 0) pendingAwake.Add(mb);
            else if (!c.gameObject.asset && c.gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.awoken) return;
            mb.awoken = true;
            Invoke(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Invoke(mb, "OnEnable");
        }

        // awakes what was created since 'from' in the pending list (objects that are live and active)
        static void FlushAwake(int from)
        {
            var list = pendingAwake.GetRange(from, pendingAwake.Count - from);
            pendingAwake.RemoveRange(from, pendingAwake.Count - from);
            foreach (var mb in list)
                if (!mb.gameObject.asset && mb.gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (deferDepth > 0 || go.asset) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (nowActive)
                {
                    if (!mb.awoken) AwakeAndEnable(mb);
                    else if (mb.enabled) Invoke(mb, "OnEnable");
                }
                else
                {
                    if (mb.awoken && mb.enabled) Invoke(mb, "OnDisable");
                    StopCoroutines(mb);
                }
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool value)
        {
            if (!mb.awoken || mb.gameObject.asset) return;
            Invoke(mb, value ? "OnEnable" : "OnDisable");
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            methods[(type, name)] = m;
            return m;
        }

        internal static bool HasMethod(MonoBehaviour mb, string name) => Method(mb.GetType(), name) != null;

        // calls a message; an exception is logged and the game goes on, as in Unity
        internal static void Invoke(MonoBehaviour mb, string name)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && !mb.gameObject.destroyed && !mb.gameObject.asset;

        static void CallAll(string name)
        {
            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && mb.awoken && mb.started && mb.enabled && mb.gameObject.activeInHierarchy) Invoke(mb, name);
        }

        static void StartPass()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && Live(mb) && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Invoke(mb, "Start");
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!Live(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner) co.done = true;
        }

        static void Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogException(e);
                return;
            }
            co.setFrame = frame;
            switch (co.routine.Current)
            {
                case WaitForSeconds w: co.wait = 1; co.resumeAt = Time.time + w.seconds; break;
                case WaitForFixedUpdate _: co.wait = 2; break;
                case WaitForEndOfFrame _: co.wait = 3; break;
                case Coroutine other: co.wait = 4; co.waitingFor = other; break;
                default: co.wait = 0; break;
            }
        }

        // wait kinds: 0 next frame, 1 seconds, 4 another coroutine (after Update); 2 after FixedUpdate; 3 end of frame
        static void Resume(int phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Live(co.owner) || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                bool go;
                switch (co.wait)
                {
                    case 0: go = phase == 0 && co.setFrame < frame; break;
                    case 1: go = phase == 0 && Time.time >= co.resumeAt; break;
                    case 4: go = phase == 0 && co.waitingFor.done; break;
                    default: go = co.wait == phase; break;
                }
                if (go) Step(co);
            }
        }

        internal static void Frame()
        {
            if (pendingScene != null) LoadSceneNow();
            frame++;
            time += deltaTime;
            StartPass();
            while (fixedTime + fixedDeltaTime <= time + 1e-5f)
            {
                fixedTime += fixedDeltaTime;
                inFixed = true;
                CallAll("FixedUpdate");
                Physics.Simulate(fixedDeltaTime);
                Resume(2);
                inFixed = false;
            }
            Input.Update();
            StartPass();
            CallAll("Update");
            Resume(0);
            foreach (var c in engineComponents.ToArray())
                if (c is Animator a && !a.destroyed && !a.gameObject.asset && a.isActiveAndEnabled) a.Tick(deltaTime);
            CallAll("LateUpdate");
            CallAll("OnGUI");
            GUI.EndFrame();
            Resume(3);
            foreach (var c in engineComponents.ToArray())
                if (c is AudioSource s && !s.destroyed && !s.gameObject.asset) s.Tick(deltaTime);
            Microphone.Tick(deltaTime);
            DestroyPending();
        }

        internal static void Destroy(Object obj)
        {
            if ((object)obj != null && !obj.destroyed) toDestroy.Add(obj);
        }

        static void DestroyPending()
        {
            var list = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (var o in list)
            {
                if (o is GameObject go) DestroyObject(go);
                else if (o is Component c && !(c is Transform)) DestroyComponent(c);
            }
            if (list.Length > 0 || frame % 100 == 0) Purge();
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken && mb.enabled && c.gameObject.activeInHierarchy && !c.gameObject.asset) Invoke(mb, "OnDisable");
                if (mb.awoken && !c.gameObject.asset) Invoke(mb, "OnDestroy");   // also when disabled, once it was awoken
                StopCoroutines(mb);
            }
            c.destroyed = true;
        }

        static void DestroyObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToArray()) DestroyObject(child.gameObject);
            foreach (var c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
        }

        static void Purge()
        {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            engineComponents.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        internal static GameObject Find(string name)
        {
            foreach (var go in objects)
                if (!go.destroyed && !go.asset && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        // loads a registered scene: every object of the old scene is destroyed, the builder makes the new one,
        // then its scripts are awoken as a loaded scene's are
        internal static void LoadSceneNow()
        {
            string name = pendingScene;
            pendingScene = null;
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyObject(go);
            toDestroy.Clear();
            Purge();
            Host.currentScene = name;
            deferDepth++;
            int from = pendingAwake.Count;
            try { build(); }
            finally { deferDepth--; }
            FlushAwake(from);
        }

        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component, Component)>();
            deferDepth++;
            int from = pendingAwake.Count;
            GameObject clone;
            try
            {
                clone = CloneTree(src, map, pairs);
                foreach (var (s, d) in pairs) Serialization.CopyFields(s, d, map);
                clone.name = src.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally { deferDepth--; }
            if (deferDepth == 0) FlushAwake(from);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform);
            go.layer = src.layer;
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.attach(go);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
                ComponentAdded(copy);
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Only these four values exist and there is no timeScale, so game time always advances by
        /// the full step. Unity's Time also offers timeScale and unscaled time.
        /// </summary>
        public static float time => Engine.inFixed ? Engine.fixedTime : Engine.time;
        public static float deltaTime => Engine.inFixed ? Engine.fixedDeltaTime : Engine.deltaTime;
        public static float fixedDeltaTime => Engine.fixedDeltaTime;
        public static int frameCount => Engine.frame;
    }

    public static class Application
    {
        public static void Quit()
        {
            // Only a flag is set, which ends Program's input loop. Unity's Application.Quit shuts
            // down the player and is ignored in the editor.
            Host.quitRequested = true;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// The value is only stored; nothing locks or hides a cursor, as Unity does.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is a fixed 1920 x 1080, whereas Unity reports the current window or screen
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Debug
    {
        static void Write(string kind, object message)
        {
            string line = kind + message;
            Host.log.Add(line);
            if (Host.log.Count > 2000) Host.log.RemoveRange(0, 1000);
            if (Host.onLog != null) Host.onLog(line);
            else Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e.GetType().Name + ": " + e.Message + " " + e.StackTrace);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        // a renderer draws debug rays; there is none here
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // as in Unity, the scene is loaded at the start of the next frame
        public static void LoadScene(string sceneName)
        {
            Engine.pendingScene = sceneName;
        }
    }
}

namespace UnityEngine.Events
{
    // Unity's UnityEngine.Events holds UnityEvent; the scripts only import the namespace
    internal static class Namespace { }
}

namespace UnityEngine.Windows
{
    internal static class Namespace { }
}
