/*
 * Replay loads the scene named Battle, restarting it from scratch.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class ButtonReplay : MonoBehaviour
{
    public void Replay()
    {
        SceneManager.LoadScene("Battle");
    }
}
