/*
 * Runs the game from the command line and steers it from standard input. The arguments set VR mode
 * and the microphone samples on Scenes before Scenes.Register; then Battle is loaded and a frame
 * runs before the first prompt. Each input line goes to Command, which maps it to Host calls and
 * frames. Afterwards ShowLevel feeds the microphone loudness to the level bar, and PrintLog and
 * PrintHeard print and clear what was logged and heard. Status reads private fields through
 * Host.Get.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The host: builds the scenes, loads "Battle", runs the frames in game time and reads typed commands, one a line:
//   press KEY [SECONDS] | say PHRASE | mouse DX DY | wait SECONDS | click BUTTON | send MESSAGE | scene NAME | status
// Options: --vr (VR mode), a .wav file (what the microphone records; silence without one).
public static class Program
{
    public static int Main(string[] args)
    {
        Scenes.vr = args.Contains("--vr");
        // The first argument ending in .wav, in any letter case, is used. Without one, the
        // microphone fields of Scenes keep their values.
        string wav = args.FirstOrDefault(a => a.EndsWith(".wav", StringComparison.OrdinalIgnoreCase));
        if (wav != null) Scenes.microphoneSamples = ReadWav(wav, out Scenes.microphoneFrequency);
        Scenes.Register();
        // Log lines wait here so PrintLog can print them after each command, with repeats folded.
        Host.onLog = line => logLines.Add(line);
        Host.LoadScene("Battle");
        Host.Frame();
        Console.WriteLine("Battle" + (Scenes.vr ? " (VR)" : "") + ". Type: press KEY [SECONDS], say PHRASE, mouse DX DY, wait SECONDS, click BUTTON, send MESSAGE, scene NAME, status.");
        string line;
        // The loop ends at end of input or once Host.quitRequested is set (Application.Quit sets
        // it). The flag is checked before each read, so the command that quits still has its
        // output printed.
        while (!Host.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, so a command script can hold
            // comments.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // Only FormatException (a bad number) and IndexOutOfRangeException (a missing
            // argument, e.g. "mouse 5") are caught and printed after "? ". In that case ShowLevel
            // is skipped, but the log and the heard clips are still printed. Any other exception
            // ends the program.
            try { Command(line); ShowLevel(); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { Console.WriteLine("? " + e.Message); }
            PrintLog();
            PrintHeard();
        }
        if (Host.quitRequested) Console.WriteLine("The game quit.");
        return 0;
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any locale. Text that is not a number
    /// throws FormatException.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    public static void Command(string line)
    {
        // rest is everything after the command word, with inner spaces kept: "say fix bayonets"
        // gives "fix bayonets". A line of only spaces would make w[0] throw, but Main skips such
        // lines.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(w[0].Length).Trim();
        switch (w[0].ToLowerInvariant())
        {
            case "press":
                // "press W 2" holds W for 2 seconds of game time, and "press W" holds it for none.
                // The press and the release each get their own frame, so scripts see the key go
                // down and come up in separate frames.
                float held = w.Length > 2 ? Number(w[2]) : 0f;
                Host.PressKey(w[1]);
                Host.Frame();
                Host.Run(held);
                Host.ReleaseKey(w[1]);
                Host.Frame();
                break;
            case "say":
                Host.Say(rest);
                Host.Frame();
                break;
            case "mouse":
                Host.MoveMouse(Number(w[1]), Number(w[2]));
                Host.Frame();
                Host.Frame();
                break;
            case "wait":
                Host.Run(Number(w[1]));
                break;
            case "click":
                Click(rest);
                break;
            case "send":
                // The frame below runs whether or not the message was sent.
                var target = GameObject.Find("PlayerInput");
                if (target == null) Console.WriteLine("no PlayerInput in this scene");
                else target.SendMessage(rest);
                Host.Frame();
                break;
            case "scene":
                if (rest == "Battle") BattleControl.deleteAllTroops();   // a fresh battle, as BattleEnder leaves it for Replay
                // SceneManager.LoadScene only records the name. Engine.Frame loads the pending
                // scene at its start and logs an error there for a name that was never registered.
                SceneManager.LoadScene(rest);
                Host.Frame();
                break;
            case "status":
                Status();
                break;
            default:
                Console.WriteLine("? unknown command " + w[0]);
                break;
        }
    }

    // the Tools scene's level bar shows the microphone's loudness
    static void ShowLevel()
    {
        // The first MicControlC and the first UIBarUpdater among the scene objects are paired. In
        // a scene lacking either, nothing happens.
        var mic = Host.SceneObjects().Select(o => o.GetComponent<MicControlC>()).FirstOrDefault(m => m != null);
        var bar = Host.SceneObjects().Select(o => o.GetComponent<UIBarUpdater>()).FirstOrDefault(b => b != null);
        if (mic != null && bar != null) bar.update(mic.loudness);
    }

    static void Click(string label)
    {
        // A label is tried as an object of that name with ButtonReplay, then ButtonExit, then as a
        // GUI label. The frame at the end runs even when nothing matched.
        var button = GameObject.Find(label);
        if (button != null && button.GetComponent<ButtonReplay>() != null) button.GetComponent<ButtonReplay>().Replay();
        else if (button != null && button.GetComponent<ButtonExit>() != null) button.GetComponent<ButtonExit>().Exit();
        else if (GUI.shown.Contains(label)) Host.Click(label);
        else Console.WriteLine("no button '" + label + "' (GUI shows: " + string.Join(", ", GUI.shown) + ")");
        Host.Frame();
    }

    static readonly List<string> logLines = new List<string>();

    // what Debug.Log wrote, a repeated line once with its count
    static void PrintLog()
    {
        // Only neighbouring equal lines are folded: A, A, B, A prints "A (x2)", "B", "A".
        for (int i = 0; i < logLines.Count;)
        {
            int n = 1;
            while (i + n < logLines.Count && logLines[i + n] == logLines[i]) n++;
            Console.WriteLine(logLines[i] + (n > 1 ? " (x" + n + ")" : ""));
            i += n;
        }
        logLines.Clear();
    }

    static void PrintHeard()
    {
        if (Host.heard.Count == 0) return;
        // A trailing underscore and digits are dropped, so shot_1, shot_2 and shot print as "shot
        // x3". Unlike PrintLog, grouping spans the whole list, in first-seen order.
        var groups = Host.heard.GroupBy(h => System.Text.RegularExpressions.Regex.Replace(h.clip, "_[0-9]+$", ""))
            .Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key);
        Console.WriteLine("heard: " + string.Join(", ", groups));
        Host.heard.Clear();
    }

    /// <summary>
    /// At most one decimal: 3.14159 gives "3.1", and 2.0 gives "2".
    /// </summary>
    static string F(float v) => v.ToString("0.#", CultureInfo.InvariantCulture);

    public static void Status()
    {
        Console.WriteLine("scene " + Host.currentScene + ", t = " + F(Time.time) + " s");
        var input = Host.SceneObjects().Select(o => o.GetComponent<GeneralInput>()).FirstOrDefault(g => g != null);
        if (input != null) BattleStatus(input);
        foreach (var text in Host.SceneObjects().Select(o => o.GetComponent<Text>()).Where(t => t != null))
            Console.WriteLine("text " + text.name + ": " + text.text.Replace("\n", " | "));
        foreach (var button in Host.SceneObjects().Where(o => o.GetComponent<ButtonReplay>() != null || o.GetComponent<ButtonExit>() != null))
            Console.WriteLine("button " + button.name);
        if (GUI.shown.Count > 0) Console.WriteLine("GUI buttons: " + string.Join(", ", GUI.shown));
        ToolsStatus();
    }

    static void BattleStatus(GeneralInput input)
    {
        // The HUD values and the addressed company are read from GeneralInput's fields by name
        // through Host.Get, then cast to the types used here.
        var hud = (Text)Host.Get(input, "soldierCount");
        Console.WriteLine("HUD: soldiers " + hud.text + ", morale " + F(((Slider)Host.Get(input, "morale")).value) + ", energy " + F(((Slider)Host.Get(input, "energy")).value));
        var addressed = (Company)Host.Get(input, "addressedCompany");
        foreach (var company in Host.SceneObjects().Select(o => o.GetComponent<Company>()).Where(c => c != null))
        {
            var soldiers = ((Dictionary<long, RedCoat>)Host.Get(company, "soldiers")).Values;
            var formation = Host.Get(company, "formation");
            // A dead soldier counts as Dead whatever its currentState. Groups are sorted by name,
            // e.g. "Dead 3, Idle 12, Loading 5".
            var states = soldiers.GroupBy(s => s.died() ? "Dead" : s.currentState).OrderBy(g => g.Key).Select(g => g.Key + " " + g.Count());
            string motion = (company.isCharging ? " charging" : "") + (company.isFallingBack ? " falling back" : "") +
                            (company.isMoving ? " moving" : "") + (company.isStepping ? " stepping" : "");
            Vector3 p = company.transform.position;
            Console.WriteLine((company == addressed ? "* " : "  ") + company.name + " (faction " + company.getFaction() + "): at (" + F(p.x) + ", " + F(p.z) +
                ") heading " + F(company.transform.rotation.eulerAngles.y) + ", formation " + Host.Get(formation, "width") + "x" + Host.Get(formation, "depth") +
                ", " + company.soldierCount + " soldiers (" + string.Join(", ", states) + "), loaded " + company.getNumberOfSoldiersWithLoadedGuns() +
                ", bayonets fixed " + soldiers.Count(s => !s.died() && (bool)Host.Get(s, "bayonetFixed")) +
                ", casualties " + ((int)Host.Get(company, "initialSoldierCount") - company.soldierCount) + ", morale " + F(company.morale) +
                ", energy " + F(company.energy) + motion);
        }
        var rig = Host.SceneObjects().Select(o => o.GetComponent<CameraFollow>()).FirstOrDefault(c => c != null);
        if (rig != null)
        {
            Vector3 look = rig.transform.GetChild(0).rotation.eulerAngles, p = rig.transform.position;
            // eulerAngles.x lies in 0 to 360; values above 180 are shown as negative, e.g. 350
            // becomes -10.
            float pitch = look.x > 180 ? look.x - 360 : look.x;
            // A soldier counts as off when none of its constraint behaviours is enabled, which
            // includes an empty array.
            int off = Host.SceneObjects().Select(o => o.GetComponent<redcoat_constraints>()).Count(r => r != null &&
                !((Behaviour[])Host.Get(r, "constraints")).Any(b => b.enabled));
            Console.WriteLine("camera at (" + F(p.x) + ", " + F(p.y) + ", " + F(p.z) + ") looking heading " + F(look.y) + ", pitch " + F(pitch) +
                "; soldiers with constraints off: " + off);
        }
        var canvas = ((GameObject)Host.Get(input, "canvas")).GetComponent<Canvas>();
        Console.WriteLine("view: " + (BattleControl.renderingCamera == null ? "no camera" : BattleControl.renderingCamera.name) +
            ", HUD canvas " + canvas.renderMode + (canvas.transform.parent == null ? "" : " on " + canvas.transform.parent.name));
        var ender = Host.SceneObjects().Select(o => o.GetComponent<BattleEnder>()).FirstOrDefault(b => b != null);
        if (ender != null) Console.WriteLine("battle: " + Host.Get(ender, "status"));
    }

    static void ToolsStatus()
    {
        foreach (var go in Host.SceneObjects())
        {
            var mic = go.GetComponent<MicControlC>();
            if (mic != null)
                Console.WriteLine("microphone " + mic.selectedDevice + ": " + mic.micControl + ", recording " + Microphone.IsRecording(mic.selectedDevice) +
                    " at " + Microphone.GetPosition(mic.selectedDevice) + ", playback " + go.GetComponent<AudioSource>().isPlaying + ", loudness " + mic.loudness.ToString("0.###", CultureInfo.InvariantCulture));
            var plot = go.GetComponent<PlotCurve>();
            if (plot != null) Console.WriteLine("plot: " + plot.canvas.transform.childCount + " markers, object at " + go.transform.position + ", canvas at " + plot.canvas.transform.position);
            if (go.GetComponent<DestroyAfterTime>() != null && Host.currentScene == "Tools") Console.WriteLine(go.name + " still exists");
            var key = go.GetComponent<PlayOnKey>();
            if (key != null) Console.WriteLine("PlayOnKey playing " + go.GetComponent<AudioSource>().isPlaying);
            var bar = go.GetComponent<UIBarUpdater>();
            if (bar != null) Console.WriteLine("bar " + go.name + ": " + F(go.GetComponent<Slider>().value));
        }
        if (Host.currentScene == "Tools" && File.Exists("extrema_buffer.txt"))
            Console.WriteLine("extrema_buffer.txt: " + new FileInfo("extrema_buffer.txt").Length + " bytes");
    }

    // 16-bit PCM WAV, mono or the first channel
    public static float[] ReadWav(string path, out int frequency)
    {
        // The channel count is read at byte 22 and the sample rate at byte 24, where they sit when
        // the fmt chunk comes first after the 12-byte RIFF/WAVE header.
        var bytes = File.ReadAllBytes(path);
        int channels = BitConverter.ToInt16(bytes, 22);
        frequency = BitConverter.ToInt32(bytes, 24);
        int pos = 12;
        while (pos + 8 <= bytes.Length && System.Text.Encoding.ASCII.GetString(bytes, pos, 4) != "data") pos += 8 + BitConverter.ToInt32(bytes, pos + 4);
        // The declared data size is capped at the bytes left in the file, so a cut-off file gives
        // the samples it holds.
        int length = Math.Min(BitConverter.ToInt32(bytes, pos + 4), bytes.Length - pos - 8);
        // Two bytes per sample per channel: 44100 bytes of stereo data give 44100 / 2 / 2 = 11025
        // samples.
        var samples = new float[length / 2 / channels];
        // The first sample of each frame is taken and scaled by 1/32768 into -1 to just under 1,
        // e.g. 16384 gives 0.5.
        for (int i = 0; i < samples.Length; i++) samples[i] = BitConverter.ToInt16(bytes, pos + 8 + i * 2 * channels) / 32768f;
        return samples;
    }
}
