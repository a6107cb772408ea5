/*
 * Keeps one global mouseSensity value, 0.01 by default, that any script can read or change.
 */
using UnityEngine;
using UnityEngine.UI;

public static class Settings {
    public static float mouseSensity = 0.01f;
}
