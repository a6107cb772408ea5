/*
 * Streams the first microphone through a looping AudioSource. On every physics step it pulls the
 * samples between the last read position and the current playback position into a 20000-sample
 * ring buffer. For five seconds after start, each step scans that buffer for local peaks and
 * troughs and writes them to extrema_buffer.txt, then closes the file once. The field old is a
 * shared read cursor: processAllNew and plotAllNew both read from it and advance it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Audio_Loopback : MonoBehaviour
{
        public string selectedDevice { get; private set; }

        private int minFreq;
        private int maxFreq;
        private float[] array;
        private float[] storedInput;
        /// <summary>
        /// Next write slot of storedInput; once the buffer has filled, it is also the oldest
        /// sample.
        /// </summary>
        private int currentIndex;
        private System.IO.StreamWriter writer;
        
        private struct Extremum
        {
                /// <summary>
                /// Index into storedInput, not into the clip.
                /// </summary>
                public int position;
                public float value;

                public Extremum(int pos, float val)
                {
                        position = pos;
                        value = val;
                }
        }

        private struct AudioCharacteristic
        {
                private List<Extremum> extrema;
                private int start, end;
        }

        private const int maxInputBuffer = 20000;
        private const int extremumBatchSize = 5;
        /// <summary>
        /// Samples whose absolute value is at most 0.01 are never reported as extrema.
        /// </summary>
        private const float noiseGate = 0.01f;
        
        private float startTime;
        /// <summary>
        /// Stays 0 until the writer has been closed, then becomes 1, so the close runs only once.
        /// </summary>
        private int situation;
        public GameObject secondAudio;
        public GameObject marker;
        public GameObject canvas;
        /// <summary>
        /// Clip sample index up to which data has already been consumed.
        /// </summary>
        private int old;

        void Start()
        {
                // Get Microphone device name
                if (Microphone.devices.Length == 0)
                {
                        // Disabling the component stops FixedUpdate, so nothing later uses the
                        // unset fields; writer stays null, which OnDestroy allows for.
                        enabled = false;
                        return;
                }
                selectedDevice = Microphone.devices[0].ToString();
                Microphone.GetDeviceCaps(selectedDevice, out minFreq, out maxFreq);
                if (minFreq + maxFreq == 0)
                {
                        maxFreq = 44100;
                }
               
                GetComponent<AudioSource>().clip = Microphone.Start(selectedDevice, true, 10, maxFreq);
                
                // Blocks the main thread until the microphone has written its first sample, so
                // playback starts only after recording has.
                while (Microphone.GetPosition(selectedDevice) <= 0)
                {
                }
                
                GetComponent<AudioSource>().Play();
                startTime = Time.time;

                // Seconds per sample, which is the reciprocal of the clip's frequency: about 22.7
                // microseconds at 44100 Hz.
                timeBetweenSamples = GetComponent<AudioSource>().clip.length / GetComponent<AudioSource>().clip.samples;
                // Starting at the last sample makes the first step take the wrap branch. That step
                // reads this one sample, then everything from 0 up to the playback position.
                old = GetComponent<AudioSource>().clip.samples - 1;

                // used for the circular buffer
                storedInput = new float[maxInputBuffer];
                writer = new System.IO.StreamWriter("extrema_buffer.txt");
        }

        void OnDestroy()
        {
                writer?.Close();
        }

        private float timeBetweenSamples;

        void FixedUpdate()
        {
                processAllNew(getSampleLocation(GetComponent<AudioSource>().time));

                if (Time.time < startTime + 5f)
                {
                        // The whole ring buffer is rescanned every step, so an extremum still held
                        // in it is written again on later steps.
                        foreach (Extremum extremum in getExtrema())
                        {
                                writer.WriteLine(extremum.position.ToString() + " : " + extremum.value.ToString());
                        }
                }
                else if (situation == 0)
                {
                        situation = 1;
                        writer.Close();
                        Debug.Log("done");
                }
        }

        private float getSampleAtTime(float time)
        {
                int sampleLocation = getSampleLocation(time);
                float[] tempStorage = new float[1];
                
                GetComponent<AudioSource>().clip.GetData(tempStorage, sampleLocation);
                return tempStorage[0];
        }

        /// <summary>
        /// The conversion truncates. For a 10-second clip of 441000 samples, time 2.5 gives 441000
        /// * 0.25 = 110250.
        /// </summary>
        private int getSampleLocation(float time)
        {
                return (int) ((GetComponent<AudioSource>().clip.samples) *
                              (time / GetComponent<AudioSource>().clip.length));
        }

        /// <summary>
        /// Consumes the same range as processAllNew and advances old, so calling both in one step
        /// leaves the second with nothing new. Every tenth sample becomes a marker at x = index *
        /// timeBetweenSamples, y = value * 10 + 10. In the wrap case, the head part continues along
        /// the x axis after the tail part.
        /// </summary>
        private void plotAllNew(int location)
        {
                if (location < old)
                {
                        int clipSamples = GetComponent<AudioSource>().clip.samples;
                        Debug.Log(clipSamples - old);
                        float[] dataAfterLocation = new float[clipSamples - old];
                        
                        float[] dataBeforeLocation = new float[location];
                        
                        if (dataAfterLocation.Length != 0)
                        {
                                GetComponent<AudioSource>().clip.GetData(dataAfterLocation, old);
                        }

                        for (int i = 0; i < dataAfterLocation.Length; i += 10)
                        {
                                GameObject mk = Instantiate(marker, canvas.transform);
                                mk.transform.position =
                                        new Vector3(i * timeBetweenSamples, dataAfterLocation[i] * 10 + 10, 0);
                        }
                        
                        if (dataBeforeLocation.Length != 0)
                        {
                                GetComponent<AudioSource>().clip.GetData(dataBeforeLocation, 0);
                        }

                        for (int i = 0; i < dataBeforeLocation.Length; i += 10)
                        {
                                GameObject mk = Instantiate(marker, canvas.transform);
                                mk.transform.position =
                                        new Vector3(((clipSamples - old) + i) * timeBetweenSamples, dataBeforeLocation[i] * 10 + 10, 0);
                        }
                }
                else
                {
                        float[] dataBetweenLocation = new float[location - old];
                        
                        if (dataBetweenLocation.Length != 0)
                        {
                                GetComponent<AudioSource>().clip.GetData(dataBetweenLocation, old);
                        }

                        for (int i = 0; i < dataBetweenLocation.Length; i+=10)
                        {
                                GameObject mk = Instantiate(marker, canvas.transform);
                                mk.transform.position =
                                        new Vector3(i * timeBetweenSamples, dataBetweenLocation[i] * 10 + 10, 0);
                        }
                }

                old = location;
        }

        /// <summary>
        /// Writes newInput into the ring buffer after currentIndex, wrapping at the end. Example:
        /// with currentIndex 19000 and 3000 new samples, 1000 go into slots 19000 to 19999 and 2000
        /// into slots 0 to 1999. This leaves currentIndex at 22000 % 20000 = 2000.
        /// </summary>
        private void pushBackInput(float[] newInput)
        {
                // Input longer than the buffer keeps only its first 20000 samples and resets the
                // write slot to 0.
                if (newInput.Length > maxInputBuffer)
                {
                        Array.Copy(newInput, 0, storedInput, 0, maxInputBuffer);
                        currentIndex = 0;
                        Debug.Log("Received input was too big to entirely fit into buffer!");
                        return;
                }
                
                if (newInput.Length + currentIndex > maxInputBuffer)
                {
                        Array.Copy(newInput, 0, storedInput, currentIndex, maxInputBuffer - currentIndex);
                        Array.Copy(newInput, maxInputBuffer - currentIndex, storedInput, 0,
                                newInput.Length - (maxInputBuffer - currentIndex));
                }
                else
                {
                        Array.Copy(newInput, 0, storedInput, currentIndex, newInput.Length);
                }

                currentIndex = (currentIndex + newInput.Length) % maxInputBuffer;
        }

        /// <summary>
        /// Walks the buffer from its oldest sample in strides of 10, comparing each strided sample
        /// with its neighbours one stride before and after. A strict local maximum or minimum above
        /// the noise gate is recorded with its buffer index. This gives (20000 - 20) / 10 = 1998
        /// comparisons, and equal neighbours on a plateau yield no extremum.
        /// </summary>
        private List<Extremum> getExtrema()
        {
                const int step = 10;
                
                float curr = storedInput[(currentIndex + step) % maxInputBuffer], prev = storedInput[currentIndex];
                
                List<Extremum> extremums = new List<Extremum>();


                for (int i = currentIndex + 2 * step; i < currentIndex + maxInputBuffer; i = i + step)
                {
                        float next = storedInput[i % maxInputBuffer];

                        if (Mathf.Abs(curr) > noiseGate)
                        {
                                if (curr > prev && curr > next || curr < prev && curr < next)
                                {
                                        extremums.Add(new Extremum(((i - step) % maxInputBuffer), storedInput[(i - step) % maxInputBuffer]));
                                }
                        }

                        prev = curr;
                        curr = next;
                }

                return extremums;
        }

        /// <summary>
        /// A location below old means playback has wrapped around the looping clip. The tail from
        /// old to the end is then pushed first, followed by the head from 0 to location, which
        /// keeps the ring buffer in time order. Equal positions give an empty read, which is
        /// skipped.
        /// </summary>
        private void processAllNew(int location)
        {
                if (location < old)
                {
                        float[] dataBeforeLocation = new float[GetComponent<AudioSource>().clip.samples - old];
                        float[] dataAfterLocation = new float[location];

                        if (dataBeforeLocation.Length != 0)
                        {
                                GetComponent<AudioSource>().clip.GetData(dataBeforeLocation, old);
                                pushBackInput(dataBeforeLocation);
                          
                        }
                        
                        if (dataAfterLocation.Length != 0)
                        {
                                GetComponent<AudioSource>().clip.GetData(dataAfterLocation, 0);
                                pushBackInput(dataAfterLocation);
                        }
                }
                else
                {
                        float[] dataBetweenLocation = new float[location - old];
                        
                        if (dataBetweenLocation.Length != 0)
                        {
                                GetComponent<AudioSource>().clip.GetData(dataBetweenLocation, old);
                                pushBackInput(dataBetweenLocation);
                          
                        }
                }

                old = location;
        }
}
