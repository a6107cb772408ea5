/*
 * Records from a microphone into a looping ten-second clip, started and stopped with the T key in
 * one of three modes. Each stop copies the recording into the AudioSource's clip and plays it.
 * Update runs the mode logic and recomputes loudness from the AudioSource's output. OnGUI draws
 * device buttons and, while recording, restarts the recording every ramFlushSpeed seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MicControlC : MonoBehaviour
{
    private int timer;
    /// <summary>
    /// Transfer buffer between the recorded clip and the AudioSource clip. At 480000 floats it is
    /// larger than ten seconds of one channel at 44100 Hz, which is 441000 samples.
    /// </summary>
    private float[] array = new float[480000];
    AudioClip ac;

    public enum micActivation
    {
        HoldToSpeak,
        PushToSpeak,
        ConstantSpeak
    }

    public micActivation micControl;

    public float sensitivity = 100;
    public float ramFlushSpeed = 5f;

    [Range(0f, 100f)]
    public float sourceVolume = 100;

    public bool GuiSelectDevice = true;
    public string selectedDevice { get; private set; }
    private bool micSelected;
    private float ramFlushTimer;

    private int minFreq;
    private int maxFreq;
    private int amountSamples = 256;
    public float loudness { get; private set; }

    void Start()
    {
        GetComponent<AudioSource>().loop = true;
        GetComponent<AudioSource>().mute = false;

        if (Microphone.devices.Length > 0)
        {
            selectedDevice = Microphone.devices[0].ToString();
            micSelected = true;
        }

        GetMicCaps();
    }

    void OnGUI()
    {
        // With width 300 and buttonSpaceLeft -300, the horizontal step is (300 - 300) * i = 0. The
        // buttons therefore stack in one column, each 110 pixels (100 + 10) below the previous
        // one.
        MicDeviceGUI(Screen.width / 2 - 150, Screen.height / 2 - 75, 300f, 100f, 10f, -300f);
        // OnGUI runs several times per frame for different events; counting only Repaint advances
        // the flush timer once per frame.
        if (Microphone.IsRecording(selectedDevice) && Event.current.type == EventType.Repaint)
        {
            ramFlushTimer += Time.deltaTime;
            RamFlush();
        }
    }

    public void MicDeviceGUI(float left, float top, float width, float height, float buttonSpaceTop, float buttonSpaceLeft)
    {
        // && binds tighter than ||. Buttons appear when there are several devices and GUI
        // selection is on, or whenever no device is selected yet, as after pressing G.
        if (Microphone.devices.Length > 1 && GuiSelectDevice || !micSelected)
        {
            for (int i = 0; i < Microphone.devices.Length; i++)
            {
                if (GUI.Button(new Rect(left + (width + buttonSpaceLeft) * i,
                    top + (height + buttonSpaceTop) * i, width, height),
                    Microphone.devices[i].ToString()))
                {
                    StopMicrophone();
                    selectedDevice = Microphone.devices[i].ToString();
                    GetMicCaps();
                    StartMicrophone();
                    micSelected = true;
                }
            }
        }

        // A single device is picked automatically, but recording isn't started here.
        if (Microphone.devices.Length == 1 && !micSelected)
        {
            selectedDevice = Microphone.devices[0].ToString();
            GetMicCaps();
            micSelected = true;
        }
    }

    public void GetMicCaps()
    {
        Microphone.GetDeviceCaps(selectedDevice, out minFreq, out maxFreq);

        // Unity reports 0 for both values when the device accepts any rate; 44100 is then used as
        // the rate passed to Microphone.Start.
        if (minFreq + maxFreq == 0)
        {
            maxFreq = 44100;
        }
    }

    public void StartMicrophone()
    {
        if (!Microphone.IsRecording(selectedDevice))
        {
            ac = Microphone.Start(selectedDevice, true, 10, maxFreq);
        }
        timer++;
        Debug.Log("Timer: " + timer);
        lock (array) {
        }
    }

    private IEnumerator worker() {
            foreach (float i in array) {
                    Debug.Log("Val: " + i);
                    yield return new WaitForEndOfFrame();
            }
    }

    public void StopMicrophone()
    {
        if (ac != null && Microphone.IsRecording(selectedDevice))
        {
            Microphone.End(selectedDevice);
            ac.GetData(array, 0);
            // Writes into the clip already assigned to the AudioSource, not into ac, so the source
            // needs a clip before the first stop.
            GetComponent<AudioSource>().clip.SetData(array, 0);
            Debug.Log(GetComponent<AudioSource>().clip.samples + " ; " + GetComponent<AudioSource>().clip.channels);
            Debug.Log("tres");
            GetComponent<AudioSource>().Play();
        }
    }

    void Update()
    {
        GetComponent<AudioSource>().volume = sourceVolume / 100;
        // Example: mean output amplitude 0.02, sensitivity 100 and volume 100 give 0.02 * 100 *
        // (100 / 10) = 20.
        loudness = GetAveragedVolume() * sensitivity * (sourceVolume / 10);
        // In hold mode, the first check stops recording on any frame where T isn't held.
        // GetKeyDown then starts recording again on the press.
        if (micControl == micActivation.HoldToSpeak)
        {
            //Hold to speak
            if (Microphone.IsRecording(selectedDevice) && !Input.GetKey(KeyCode.T))
            {
                StopMicrophone();
            }
            if (Input.GetKeyDown(KeyCode.T))
            {
                StartMicrophone();
            }
            if (Input.GetKeyUp(KeyCode.T))
            {
                StopMicrophone();
            }
        }
        if (micControl == micActivation.PushToSpeak && Input.GetKeyDown(KeyCode.T))
        {
            //Push to speak
            if (Microphone.IsRecording(selectedDevice))
            {
                StopMicrophone();
            }  else if (!Microphone.IsRecording(selectedDevice))
            {
                StartMicrophone();
            }
        }
        if (micControl == micActivation.ConstantSpeak && !Microphone.IsRecording(selectedDevice))
        {
            //Constant speak
            StartMicrophone();
        }
        if (Input.GetKeyDown(KeyCode.G))
        {
            // Clearing micSelected makes OnGUI show the device buttons again.
            micSelected = false;
        }
    }

    void RamFlush()
    {
        //Reducing the ram usage when holding mic recording for a long time
        if (ramFlushTimer >= ramFlushSpeed && Microphone.IsRecording(selectedDevice))
        {
            StopMicrophone();
            StartMicrophone();

            ramFlushTimer = 0;
        }
    }

    float GetAveragedVolume()
    {
        // Mean absolute value of the latest 256 output samples of channel 0. For example, samples
        // alternating 0.1 and -0.1 average 0.1.
        float[] data = new float[amountSamples];
        float a = 0;

        GetComponent<AudioSource>().GetOutputData(data, 0);
        foreach (float s in data)
        {
            a += Mathf.Abs(s);
        }

        return a / amountSamples;
    }
    
}
