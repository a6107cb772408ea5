/*
 * Plays a random death or shot clip through the assigned AudioSource; the clip arrays are static,
 * so the first instance to start fills them and every instance shares them.
 */
using UnityEngine;

public class RedCoatSounds : MonoBehaviour
{
    private static AudioClip[] deathSounds;
    private static AudioClip[] shotSounds;
    [SerializeField]
    private AudioSource source;

    // Start is called before the first frame update
    void Start()
    {
        // Loading runs only while an array is still null, so later instances reuse the cached
        // clips.
        if (deathSounds == null)
        {
            deathSounds = AudioClipLoader.getAudioClipLoader().GetAudioClips("hit");
        }

        if (shotSounds == null)
        {
            shotSounds = AudioClipLoader.getAudioClipLoader().GetAudioClips("shot");
        }

    }

    public void playDeath()
    {
        // Death sounds come from the clips loaded under "hit".
        source.PlayOneShot((AudioClip)Util.pickRandom(deathSounds));
    }

    public void playShot()
    {
        source.PlayOneShot((AudioClip)Util.pickRandom(shotSounds));
    }

}
