/*
 * Each frame, switches a set of Behaviours on or off by the object's distance and direction from
 * the camera taken in Start. When no camera is set, the Behaviours stay on.
 */
using UnityEngine;

public class redcoat_constraints : MonoBehaviour
{

    [SerializeField]
    float distanceInFront;
    [SerializeField]
    float distanceBehind;
    
    [SerializeField]
    Behaviour[] constraints;

    private Camera camera;

    void Start()
    {
        camera = BattleControl.renderingCamera;
    }

    void Update()
    {
        if (camera != null)
        { 
            Vector3 relPos = camera.transform.position;
            // && binds tighter than ||. The Behaviours turn off when the object is farther than
            // distanceInFront, or when it is behind the camera (over 90 degrees) and farther than
            // distanceBehind. With values 50 and 10, an object 20 units behind is off, 5 behind is
            // on, and 60 ahead is off.
            if (Vector3.Distance(relPos, transform.position) > distanceInFront ||
                Vector3.Angle(camera.transform.rotation * Vector3.forward, transform.position - relPos) > 90.0f 
                && Vector3.Distance(relPos, transform.position) > distanceBehind) {
                foreach (Behaviour constr in constraints) {
                    constr.enabled = false;
                }
            }
            else {
                foreach (Behaviour constr in constraints) {
                    constr.enabled = true;
                }
            }
        }
        else // Fallback if camera is not set
        {
            Debug.LogWarning("Camera is null! Performance issues may arise!");
            foreach (Behaviour constr in constraints) {
                    constr.enabled = true;
                }
        }
    }
}
