/*
 * Holds Inspector-assigned arrays of clips for hits, shots, impacts and spoken drill commands, and
 * returns the array that matches a lookup key. Callers reach it through a static accessor that
 * finds the scene object named AudioClipLoader once and caches its component. GetAudioClips then
 * compares the key against a fixed set of strings and returns the matching array by reference.
 */
using System;
using UnityEngine;

public class AudioClipLoader : MonoBehaviour
{
    [SerializeField] private AudioClip[] hit;
    [SerializeField] private AudioClip[] firing_shot;
    [SerializeField] private AudioClip[] firing_impact;
    [SerializeField] private AudioClip[] commands_makeReady;
    [SerializeField] private AudioClip[] commands_present;
    [SerializeField] private AudioClip[] commands_fire;
    [SerializeField] private AudioClip[] commands_forward;
    [SerializeField] private AudioClip[] commands_halt;
    [SerializeField] private AudioClip[] commands_charge;
    [SerializeField] private AudioClip[] commands_leftWheel;
    [SerializeField] private AudioClip[] commands_rightWheel;
    [SerializeField] private AudioClip[] commands_march;
    [SerializeField] private AudioClip[] commands_shoulderArms;
    [SerializeField] private AudioClip[] commands_fix;
    [SerializeField] private AudioClip[] commands_bayonets;
    [SerializeField] private AudioClip[] commands_unfix;
    [SerializeField] private AudioClip[] commands_reload;    
    [SerializeField] private AudioClip[] commands_chargeBayonet;

    /// <summary>
    /// Compares name by exact, case-sensitive equality against each key in turn. An unrecognized
    /// key returns null, and a null name throws on the first Equals call. Keys and field names
    /// differ in places: "shoot" returns commands_fire, and "unfix_bayonets" returns
    /// commands_unfix.
    /// </summary>
    public AudioClip[] GetAudioClips(string name)
    {
        AudioClip[] source = null;
        if (name.Equals("shoot"))
        {
            source = commands_fire;
        } else if (name.Equals("shot"))
        {
            source = firing_shot;
        }
        else if (name.Equals("hit"))
        {
            source = hit;
        }
        else if (name.Equals("impact"))
        {
            source = firing_impact;
        } else if (name.Equals("make_ready"))
        {
            source = commands_makeReady;
        } else if (name.Equals("present"))
        {
            source = commands_present;
        } else if (name.Equals("forward"))
        {
            source = commands_forward;
        } else if (name.Equals("halt"))
        {
            source = commands_halt;
        } else if (name.Equals("charge"))
        {
            source = commands_charge;
        } else if (name.Equals("left_wheel"))
        {
            source = commands_leftWheel;
        } else if (name.Equals("right_wheel"))
        {
            source = commands_rightWheel;
        } else if (name.Equals("march"))
        {
            source = commands_march;
        } else if (name.Equals("shoulder_arms"))
        {
            source = commands_shoulderArms;
        } else if (name.Equals("fix"))
        {
            source = commands_fix;
        } else if (name.Equals("bayonets"))
        {
            source = commands_bayonets;
        } else if (name.Equals("unfix_bayonets"))
        {
            source = commands_unfix;
        } else if (name.Equals("reload")) {
            source = commands_reload;
        } else if (name.Equals("charge_bayonet")) {
            source = commands_chargeBayonet;
        }

        return source;
    }
    
    /// <summary>
    /// Cached instance shared by every caller; it stays null until the first getAudioClipLoader
    /// call.
    /// </summary>
    private static AudioClipLoader audioClipLoader;

    //Returns a singleton AudioClipLoader instance
    public static AudioClipLoader getAudioClipLoader()
    {
        // Unity's overloaded null check also treats a destroyed component as null, so after a
        // scene reload the lookup runs again. If no active object named AudioClipLoader exists,
        // Find returns null and GetComponent throws.
        if (audioClipLoader == null) {
            audioClipLoader = GameObject.Find("AudioClipLoader").GetComponent<AudioClipLoader>();
        }
        return audioClipLoader;
    }
}
