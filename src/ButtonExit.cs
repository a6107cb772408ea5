/*
 * Exposes Exit, which closes the running player through Application.Quit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class ButtonExit : MonoBehaviour
{
    public void Exit()
    {
        Application.Quit();
    }
}
