using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable IteratorNeverReturns

public class Magical_marching_synchronizer_script : MonoBehaviour
{
    [SerializeField] private float secondsOffset = 0.5f;
    
    //This is the song to serve as a reference point for the generic version
    //of this script
    [SerializeField]
    AudioSource marchingSong;

    //To be calculated
    private float secondsLength;

    //This is the amount of unit beats of steps (each unit beat is one step)
    //that the battalion will go for after they reach the end of their first
    //bit of marching
    [SerializeField]
    int stepsAfterEnd;

    [SerializeField]
    int totalBeats;

    //Used to prevent the delegation from triggering twice
    int lastBeat;

    private float timeOfLastStep;

    private bool firstStep = true;

    [SerializeField]
    Delegator[] delegators;
    

    void Start() {
        //Sound information
        secondsLength = marchingSong.clip.length;
        lastBeat = 0;

        StartCoroutine(sync());
    }
    
    IEnumerator sync() {
        while (true)
        {
            //This inner loop breaks if the marching song is not playing
            while (marchingSong.isPlaying)
            {
                //Calculate the new beat with the offset
                int currentBeat =
                    (int) (totalBeats * (marchingSong.time + secondsOffset) / secondsLength);

                // Comparing modulo totalBeats counts the wrap back to beat 0 when the song loops,
                // while each beat still fires only once.
                if (currentBeat % totalBeats != lastBeat % totalBeats) {
                    timeOfLastStep = Time.time;
                    foreach (Delegator delegator in delegators) {
                        // Animation delegators skip the very first beat and the others play on it.
                        // currentBeat % 2 alternates the feet.
                        if (!delegator.GetType().Equals(typeof(AnimationDelegator)) || !firstStep)
                            StartCoroutine(delegator.invokeStep((currentBeat%2)));
                    }
                    if (firstStep) firstStep = false;
                    lastBeat = currentBeat;
                }

                yield return new WaitForFixedUpdate();
            }
        
            // Once the song stops after marching, the state is reset and stepsAfterEnd further
            // steps continue at the song's tempo.
            if (!firstStep) {
                    lastBeat = 0;
                    firstStep = true;
            
                    StartCoroutine(delegateAfterSound(timeOfLastStep, stepsAfterEnd));
            }

            yield return new WaitForFixedUpdate();
        }
    }

    IEnumerator delegateAfterSound(float timeOfLastStep, int steps) {
        // Beat length. For example, 32 s / 64 = 0.5 s. The first wait is shortened by the time
        // already passed since the last step.
        float timeToWait = secondsLength/totalBeats;
        float initialDelta = Time.time - timeOfLastStep;
        for (int i = 0; i < steps; ++i) {
            yield return new WaitForSeconds(timeToWait - initialDelta);
            initialDelta = 0.0f;

            foreach (Delegator delegator in delegators) {
                // Only sound is kept going after the song. The exact type match skips subclasses.
                if (delegator.GetType().Equals(typeof(SoundDelegator)))
                    StartCoroutine(delegator.invokeStep());
            }
        }
    }
}
