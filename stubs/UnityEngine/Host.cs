// The host's side of the stand-in engine (what Unity's editor, player and devices do, not Unity's scripting API):
// register scenes, run frames in game time, feed keys, mouse, speech and GUI clicks, set a serialized field as a
// scene file would, and see what a player would hear. Everything else in this folder reads like Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Windows.Speech;

namespace UnityEngine
{
    public static class Host
    {
        public static readonly List<string> log = new List<string>();
        // where Debug.Log's lines go besides Host.log; the console when none is set
        public static Action<string> onLog;
        public static bool quitRequested;
        public static string currentScene { get; internal set; }

        // clips started on an AudioSource, oldest first; the host empties it when it has shown them
        public static readonly List<(AudioSource source, string clip)> heard = new List<(AudioSource, string)>();

        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;

        public static void LoadScene(string name)
        {
            Engine.pendingScene = name;
            Engine.LoadSceneNow();
        }

        // a new session of the player: the game clock starts again at 0 (the next scene loads at time 0)
        public static void ResetClock()
        {
            Engine.time = Engine.fixedTime = 0;
        }

        public static void SetFrameRate(float framesPerSecond) => Engine.deltaTime = 1f / framesPerSecond;

        public static void Frame() => Engine.Frame();

        public static void Run(float seconds)
        {
            float end = Engine.time + seconds - 1e-4f;
            while (Engine.time < end && !quitRequested) Engine.Frame();
        }

        // a prefab: an asset object that Instantiate copies; it never receives messages
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.isAsset = true;
            return go;
        }

        public static GameObject CreateUI(string name) => new GameObject(name, true);

        // sets a serialized field as a scene or prefab file would (private fields and auto-properties too)
        public static void Set(object target, string field, object value) => FindField(target.GetType(), field).SetValue(target, value);

        public static object Get(object target, string field) => FindField(target.GetType(), field).GetValue(target);

        static FieldInfo FindField(Type type, string field)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     ?? t.GetField("<" + field + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new ArgumentException(type.Name + " has no field " + field);
        }

        // keys by Unity's names: "A".."Z", "1".."9", "Space" ...; the press is seen in the next frame
        public static void PressKey(string key) => Input.Queue(key, true);
        public static void ReleaseKey(string key) => Input.Queue(key, false);
        public static void MoveMouse(float dx, float dy) => Input.QueueMouse(dx, dy);

        // speech: the phrase reaches every running keyword recognizer that listens for it, and every running dictation
        public static void Say(string phrase) => SpeechSystem.Hear(phrase);

        // presses the GUI button with this label in the next OnGUI
        public static void Click(string label) => GUI.clicked.Add(label);

        // the microphone devices and the samples they record (mono, at the given frequency)
        public static void SetMicrophone(string[] devices, float[] samples, int frequency) => Microphone.Setup(devices, samples, frequency);

        // an animator controller asset, read from the project's JSON file
        public static RuntimeAnimatorController LoadAnimatorController(string path) =>
            RuntimeAnimatorController.FromJson(System.IO.Path.GetFileNameWithoutExtension(path), System.IO.File.ReadAllText(path));

        // the state that an animator's layer is in (what the editor's Animator window shows)
        public static string AnimatorState(Animator animator, int layer) => animator.StateName(layer);

        public static void SetTerrainHeight(Terrain terrain, Func<float, float, float> height) => terrain.height = height;

        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in Engine.objects.ToArray())
                if (!go.destroyed && !go.asset) yield return go;
        }
    }
}
