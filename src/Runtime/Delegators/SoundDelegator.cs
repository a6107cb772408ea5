/*
 * After secondsDelay seconds, plays the clip Util.pickRandom returns from audioToTrigger through
 * PlayOneShot at volume scale 0.5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundDelegator : Delegator
{
        [SerializeField] private AudioClip[] audioToTrigger;
        [SerializeField] private AudioSource source;
        
        public override IEnumerator invokeStep(int optionalArgument = 0)
        {
                yield return new WaitForSeconds(secondsDelay);
                source.PlayOneShot((AudioClip) Util.pickRandom(audioToTrigger), 0.5f);
        }
}
