using UnityEngine;

//monobehaviour on impactdust-place prefab which plays a "has-hit-something" sound effect and dies
public class ImpactSoundSeeder : MonoBehaviour
{
    [SerializeField]
    private AudioSource source;

    // Start is called before the first frame update
    void Start()
    {
        // Picks a random clip from the impact set for each spawn.
        source.clip = (AudioClip)Util.pickRandom(AudioClipLoader.getAudioClipLoader().GetAudioClips("impact"));
        source.Play();
    }

    void Update()
    {
        // The object lives exactly as long as its sound plays.
        if (!source.isPlaying)
        {
            Destroy(gameObject);
        }
    }
}
