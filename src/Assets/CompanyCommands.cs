/*
 * Plays spoken command clips for a company and, every frame, fades its charge and retreat sound
 * loops to match the company's state. The clip loader is static, so all companies share the one
 * created by the first Start.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Company))]
public class CompanyCommands : MonoBehaviour {
    public static string baseFolder = "Assets/SoundEffects/Commands";
    public static string[] additionalCases = new string[] { "company", "left_wheel", "right_wheel", "march" };

    private static AudioClipLoader clipLoader = null;

    [SerializeField] private AudioSource source;
    [SerializeField] private AudioSource chargeSound;
    [SerializeField] private AudioSource retreatSound;
    [SerializeField] private Dictionary<string, AudioClip[]> audioClips;

    private Company company;

    private void Start() {
        if (clipLoader == null) {
            clipLoader = AudioClipLoader.getAudioClipLoader();
        }

        company = gameObject.GetComponent<Company>();
    }

    private void Update() {
        // The charge loop aims for full volume while the company has morale and is either charging
        // or has more than a third of its soldiers in melee.
        float goalVolChargeSound = (company.morale > 0 && (company.isCharging || company.numberOfSoldiersEngagedInMelee > company.soldierCount * 0.333f)) ? 1 : 0;
        // A factor of 0.5 per frame halves the gap to the goal each frame (0, 0.5, 0.75), so the
        // fade speed depends on the frame rate.
        chargeSound.volume = Mathf.Lerp(chargeSound.volume, goalVolChargeSound, 0.5f);

        // The retreat loop is silent only while morale is positive and the company is not falling
        // back; otherwise it aims for 0.6.
        float goalVolRetreatSound = (company.morale > 0 && !company.isFallingBack) ? 0 : 0.6f;
        retreatSound.volume = Mathf.Lerp(retreatSound.volume, goalVolRetreatSound, 0.5f);
    }

    /// <summary>
    /// Picks a random clip from those the loader returns for the action name and plays it as a
    /// one-shot on the source.
    /// </summary>
    public void playClipForAction(string action) {
        source.PlayOneShot((AudioClip)Util.pickRandom(clipLoader.GetAudioClips(action)));
    }
}
