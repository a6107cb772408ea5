/*
 * Exercises voice phrases, messages forwarded as orders, and the Tools scene's microphone,
 * loopback, plot and bar components. Voice input is simulated with "say", and each phrase is
 * judged by a clip heard shortly after it. StartTools sets the simulated microphone samples and a
 * 16000 Hz rate before Game.Start and then switches to the Tools scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// jobs 21 to 27: voice orders, forwarded input and the development tools
public class VoiceAndToolsTests
{
    /// <summary>
    /// The property looks the object up on each use, so it finds the GeneralInput of whichever
    /// scene is loaded.
    /// </summary>
    static GeneralInput Input => Game.Find<GeneralInput>("GeneralInput");

    // job 21: every phrase gives its order to the addressed company
    [Fact]
    public void VoiceOrdersAreGiven()
    {
        Game.Start();
        Game.Do("say third company take care");
        Assert.Same(Game.Company("Company 3"), Host.Get(Input, "addressedCompany"));
        // Misheard forms such as "may credit" and "faia" are listed with the clip they must still
        // give, and heard is cleared before each so that a match comes from that phrase.
        var spoken = new (string phrase, string clip)[] {
            ("make ready", "make_ready"), ("may credit", "make_ready"), ("present", "present"), ("fire", "fire"), ("faia", "fire"),
            ("fix", "fix"), ("bayonets", "bayonets"), ("fix your bayonets", "fix"), ("unfix bayonets", "unfix_bayonets"),
            ("charge your bayonets", "charge_bayonet"), ("shoulder arms", "shoulder_arms"), ("reload arms", "reload"),
            ("forward quick march", "forward"), ("quick march", "march"), ("hold", "halt"), ("charge", "charge") };
        foreach (var (phrase, clip) in spoken)
        {
            Host.heard.Clear();
            Game.Do("say " + phrase, "wait 0.1");
            Assert.True(Game.Heard(clip), phrase + " gave no " + clip);
        }
        // halt must end the charge begun by the last phrase.
        Game.Do("say halt", "wait 1");
        var company = Game.Company("Company 3");
        Assert.False(company.isCharging);
        Game.Do("say eyes right", "wait 1");
        Assert.Equal(90f, company.transform.rotation.eulerAngles.y, 1);
        Game.Do("say form column", "wait 1");
        // Forming column makes Company 3 five wide.
        Assert.Equal(5, (int)Host.Get(Game.Formation(company), "width"));
        Game.Do("say fall back", "wait 1");
        Assert.True(company.isFallingBack);
        Host.heard.Clear();
        // An unknown phrase gives no sound at all.
        Game.Do("say good morning");
        Assert.Empty(Host.heard);
    }

    // voice_recognition's prefix rule: first/second/third address that company, left wheels left, others right
    [Fact]
    public void ThePhrasesFirstWordChoosesCompanyOrSide()
    {
        Game.Start();
        Game.Do("say second company");
        Assert.Same(Game.Company("Company 2"), Host.Get(Input, "addressedCompany"));
        Game.Do("say first company on my command");
        Assert.Same(Game.Company("Company 1"), Host.Get(Input, "addressedCompany"));
        // "left wheel" sets Company 1's private left flag, "right wheel march" clears it, and the
        // param is 0 afterwards.
        Game.Do("say left wheel", "wait 3");
        Assert.True((bool)Host.Get(Game.Company("Company 1"), "left"));
        Game.Do("say right wheel march", "wait 3");
        Assert.False((bool)Host.Get(Game.Company("Company 1"), "left"));
        Assert.Equal(0, Input.getParam());
        // After Battle is loaded again, "third company" must be logged exactly once.
        Game.Do("scene Battle");
        Host.log.Clear();
        Game.Do("say third company");
        Assert.Single(Host.log, "third company");
    }

    // job 22
    [Fact]
    public void ForwardedMessagesGiveTheirOrders()
    {
        Game.Start();
        Game.Do("press 3");
        foreach (var (message, clip) in new[] { ("OnPrepare", "make_ready"), ("OnFire", "fire"), ("OnBayonets", "fix"),
                                                 ("OnChargeBayonets", "charge_bayonet"), ("OnCharge", "charge") })
        {
            Host.heard.Clear();
            Game.Do("send " + message, "wait 0.1");
            Assert.True(Game.Heard(clip), message + " gave no " + clip);
        }
        // OnMovement logs "value::::::" and is checked by log, not by sound.
        Game.Do("send OnMovement");
        Assert.Contains("value::::::", Host.log);
    }

    static void StartTools(float[] samples = null)
    {
        Scenes.microphoneSamples = samples;
        Scenes.microphoneFrequency = 16000;
        Game.Start();
        Game.Do("scene Tools");
    }

    /// <summary>
    /// Phase i·2π·440/16000 gives a 440 Hz sine of amplitude 0.5, about 36 samples per cycle, so
    /// Tone(20) holds 320000 samples.
    /// </summary>
    static float[] Tone(float seconds) =>
        Enumerable.Range(0, (int)(seconds * 16000)).Select(i => 0.5f * (float)Math.Sin(i * 2 * Math.PI * 440 / 16000)).ToArray();

    // job 23
    [Fact]
    public void DictationFillsTheTexts()
    {
        StartTools();
        // Recognitions gets each result followed by a newline, while Hypotheses runs them
        // together; once back in Battle no dictation result is logged.
        Game.Do("say hello there", "say general");
        Assert.Equal("hello there\ngeneral\n", Game.Find<Text>("Recognitions").text);
        Assert.Equal("hello theregeneral", Game.Find<Text>("Hypotheses").text);
        Host.log.Clear();
        Game.Do("scene Battle", "say fire");
        Assert.DoesNotContain("Dictation result: fire", Host.log);
    }

    // job 24: choose the device, hold T to speak, hear it played back; each press records again
    [Fact]
    public void MicrophoneRecordsAndPlaysBack()
    {
        StartTools(Tone(20));
        var mic = Game.Find<MicControlC>("MicControl");
        // The first device is selected until the headset is clicked.
        Assert.Equal("Built-in Microphone", mic.selectedDevice);
        Game.Do("click Headset Microphone");
        Assert.Equal("Headset Microphone", mic.selectedDevice);
        // Two presses show that each press of T records again; on release recording stops, the
        // source plays, and loudness lies between 100 and 400.
        for (int press = 0; press < 2; press++)
        {
            Host.PressKey("T");
            Game.Do("wait 1");
            Assert.True(Microphone.IsRecording("Headset Microphone"));
            Host.ReleaseKey("T");
            Game.Do("wait 0.5");
            Assert.False(Microphone.IsRecording("Headset Microphone"));
            Assert.True(mic.GetComponent<AudioSource>().isPlaying);
            Assert.InRange(mic.loudness, 100f, 400f);
        }
        // G deselects the microphone.
        Game.Do("press G");
        Assert.False((bool)Host.Get(mic, "micSelected"));
    }

    [Fact]
    public void PushAndConstantSpeakStartTheMicrophone()
    {
        StartTools();
        var mic = Game.Find<MicControlC>("MicControl");
        Game.Do("click Headset Microphone");   // choosing the device starts it
        mic.micControl = MicControlC.micActivation.PushToSpeak;
        // With PushToSpeak the first press of T does not start recording, but the second does.
        Game.Do("press T");
        Assert.False(Microphone.IsRecording("Headset Microphone"));
        Game.Do("press T");
        Assert.True(Microphone.IsRecording("Headset Microphone"));

        // A fresh start for ConstantSpeak, which must record within 0.3 s without any key.
        StartTools();
        mic = Game.Find<MicControlC>("MicControl");
        Game.Do("click Headset Microphone");
        mic.micControl = MicControlC.micActivation.ConstantSpeak;
        Game.Do("wait 0.3");
        Assert.True(Microphone.IsRecording("Headset Microphone"));
        Host.log.Clear();
        Game.Do("wait 5");
        Assert.Contains(Host.log, l => l.StartsWith("Timer:"));   // the recording is flushed every 5 s
    }

    // job 25
    [Fact]
    public void LoopbackWritesTheExtremaForFiveSeconds()
    {
        // Deleting the file first means the lines read later come from this run.
        File.Delete("extrema_buffer.txt");
        StartTools(Tone(20));
        Game.Do("wait 4");
        Assert.True(Game.Heard("Microphone"));
        Game.Do("wait 2");
        Assert.Contains("done", Host.log);
        var lines = File.ReadAllLines("extrema_buffer.txt");
        Assert.NotEmpty(lines);
        // Each of the first 200 lines holds a value after " : " whose magnitude lies between 0.01
        // and 0.5, the tone's peak.
        Assert.All(lines.Take(200), l => Assert.InRange(Math.Abs(float.Parse(l.Split(" : ")[1])), 0.01f, 0.5f));
        long length = new FileInfo("extrema_buffer.txt").Length;
        // A second later the file's length is unchanged, so writing has stopped.
        Game.Do("wait 1");
        Assert.Equal(length, new FileInfo("extrema_buffer.txt").Length);
        // A second run that leaves for Battle after 2 s must still end its file with a newline.
        StartTools(Tone(20));
        Game.Do("wait 2", "scene Battle");   // left before the 5 s are up: what was found is in the file
        Assert.EndsWith("\n", File.ReadAllText("extrema_buffer.txt"));
    }

    // without a microphone the tools start all the same, and one plugged in is taken
    [Fact]
    public void WithoutAMicrophoneTheToolsStart()
    {
        Game.Start();
        // With no device names, Tools must load without logging an exception, and a device added
        // later is selected within 0.1 s.
        Host.SetMicrophone(new string[0], null, 16000);
        Host.log.Clear();
        Game.Do("scene Tools", "wait 1");
        Assert.DoesNotContain(Host.log, l => l.StartsWith("Exception"));
        Host.SetMicrophone(new[] { "USB Microphone" }, null, 16000);
        Game.Do("wait 0.1");
        Assert.Equal("USB Microphone", Game.Find<MicControlC>("MicControl").selectedDevice);
    }

    // job 26: plot curve, destroy after time, play on key
    [Fact]
    public void PlotDestroyAndPlayOnKey()
    {
        StartTools();
        var plot = Game.Find<PlotCurve>("Plotted");
        int markers = plot.canvas.transform.childCount;
        Game.Do("wait 1");
        // One second adds 30 children to the plot's canvas, and the newest lies within 0.1 of the
        // plot's own position.
        Assert.Equal(markers + 30, plot.canvas.transform.childCount);
        var last = plot.canvas.transform.GetChild(plot.canvas.transform.childCount - 1);
        Assert.True(Vector3.Distance(last.position, plot.transform.position) < 0.1f);
        Assert.True(plot.canvas.transform.position.x > 0.3f);
        Assert.NotNull(GameObject.Find("Ephemeral"));
        // Ephemeral is gone 3.5 s after the scene started.
        Game.Do("wait 2.5");
        Assert.Null(GameObject.Find("Ephemeral"));
        var key = Game.Find<AudioSource>("PlayOnKey");
        Assert.False(key.isPlaying);
        // Holding Space for 0.5 s starts the tune once, and a playback time past 0.4 shows that
        // holding did not restart it.
        Game.Do("press Space 0.5");
        Assert.True(key.isPlaying && Game.Heard("tune"));
        Assert.True(key.time > 0.4f, "held Space restarted the tune");
    }

    // job 27
    [Fact]
    public void TheBarShowsItsValue()
    {
        StartTools();
        var bar = Game.Find<UIBarUpdater>("LevelBar");
        // update must set the Slider's value to exactly the number passed.
        bar.update(42f);
        Assert.Equal(42f, bar.GetComponent<Slider>().value);
    }
}
