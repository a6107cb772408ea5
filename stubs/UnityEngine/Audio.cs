// Stand-in of Unity's audio and microphone: not Unity's code. Clips hold samples; an AudioSource's play position
// runs in game time; nothing is sounded, the host is told which clips start (Host.heard). The microphone records
// the samples that the host hands it, in game time, into a looping clip.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;

        /// <summary>
        /// The stream argument is ignored in this stub, which always allocates every sample; in
        /// Unity it marks a clip whose data is generated while it plays.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // reads from offsetSamples on, wrapping around the clip's end
        public bool GetData(float[] buffer, int offsetSamples)
        {
            if (data.Length == 0) return false;
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[((offsetSamples * channels + i) % data.Length + data.Length) % data.Length];
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (data.Length == 0) return false;
            for (int i = 0; i < buffer.Length; i++) data[((offsetSamples * channels + i) % data.Length + data.Length) % data.Length] = buffer[i];
            return true;
        }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        float vol = 1;
        [NonSerialized] bool playing;
        [NonSerialized] float position;

        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public bool isPlaying => playing;
        public float time { get => position; set => position = value; }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            position = 0;
            Host.heard.Add((this, clip.name));
        }

        public void Stop()
        {
            playing = false;
            position = 0;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// volumeScale is ignored in this stub, which only records the clip's name in Host.heard;
        /// Unity scales the one-shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            Host.heard.Add((this, clip.name));
        }

        // the samples that this source plays now, ending at its play position
        public void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!playing || mute || clip == null || clip.samples == 0) return;
            var buffer = new float[samples.Length * clip.channels];
            clip.GetData(buffer, (int)(position * clip.frequency) - samples.Length);
            for (int i = 0; i < samples.Length; i++) samples[i] = vol * buffer[i * clip.channels + Math.Min(channel, clip.channels - 1)];
        }

        internal void Tick(float dt)
        {
            if (!playing || clip == null) return;
            position += dt;
            if (position >= clip.length)
            {
                if (loop && clip.length > 0) position %= clip.length;
                else Stop();
            }
        }
    }

    public sealed class Microphone
    {
        static string[] names = new string[0];
        static float[] source = new float[0];
        static int sourceFrequency = 44100;
        static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();

        class Recording
        {
            public AudioClip clip;
            public bool loop;
            public int position;
            public double read;   // position in the host's samples
        }

        internal static void Setup(string[] devices, float[] samples, int frequency)
        {
            names = devices;
            recordings.Clear();
            source = samples ?? new float[0];
            sourceFrequency = frequency;
        }

        public static string[] devices => (string[])names.Clone();

        // any frequency is supported
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }

        /// <summary>
        /// A null or empty device name fails here with an error and a null clip, unlike Unity,
        /// where it selects the default microphone; IsRecording and GetPosition likewise give false
        /// and 0 for null.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (Array.IndexOf(names, deviceName) < 0)
            {
                Debug.LogError("Starting Microphone failed. Device '" + deviceName + "' does not exist");
                return null;
            }
            var r = new Recording { clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false), loop = loop };
            recordings[deviceName] = r;
            Record(r, frequency / 100); // the device delivers its first 10 ms block at once
            return r.clip;
        }

        public static bool IsRecording(string deviceName) => deviceName != null && recordings.ContainsKey(deviceName);

        public static int GetPosition(string deviceName) => deviceName != null && recordings.TryGetValue(deviceName, out var r) ? r.position : 0;

        public static void End(string deviceName)
        {
            if (deviceName != null) recordings.Remove(deviceName);
        }

        internal static void Tick(float dt)
        {
            foreach (var kv in new List<KeyValuePair<string, Recording>>(recordings))
            {
                Record(kv.Value, (int)Math.Round(dt * kv.Value.clip.frequency));
                if (!kv.Value.loop && kv.Value.position >= kv.Value.clip.samples) recordings.Remove(kv.Key);
            }
        }

        static void Record(Recording r, int count)
        {
            var block = new float[count];
            double step = (double)sourceFrequency / r.clip.frequency;
            for (int i = 0; i < count; i++, r.read += step)
                block[i] = r.read < source.Length ? source[(int)r.read] : 0f;
            r.clip.SetData(block, r.position);
            r.position += count;
            if (r.loop) r.position %= r.clip.samples;
        }
    }
}
