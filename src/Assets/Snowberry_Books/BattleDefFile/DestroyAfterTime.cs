using UnityEngine;

//destroys its game object after a set time
public class DestroyAfterTime : MonoBehaviour
{
    [SerializeField]
    private float secondsUntilDeath;

    // Update is called once per frame
    void Update()
    {
        secondsUntilDeath-= Time.deltaTime;
        // A starting time of zero or less destroys the object on the first Update.
        if(secondsUntilDeath <= 0)
        {
            Destroy(gameObject);
        }
    }
}
