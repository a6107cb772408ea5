using UnityEngine;

public class PlayOnKey : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Needs an AudioSource on the same object; each press restarts the clip.
        if(Input.GetKeyDown(KeyCode.Space))
            GetComponent<AudioSource>().Play();
    }
}
