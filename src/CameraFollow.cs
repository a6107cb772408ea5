/*
 * Eases this rig toward a reference transform each frame and turns its first child camera with
 * accumulated mouse input. LateUpdate moves toward the reference, snaps the position through
 * Unit.alignWidthHeight, then reapplies the stored mouse rotation, so the child's rotation is
 * replaced by that stored value every frame. Two static locks guard the reference and the camera
 * rotation.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    Transform actualCamera;
    public static Object refLock = new Object();
    public static Object cameraLock = new Object();

    [SerializeField] Transform reference = null;

    float smoothingFactor = 1.5f;

    Vector3 mouseRotation = new Vector3(0, 180, 0);

    public void Awake()
    {
        // GetChild(0) needs the rig to have at least one child at wake.
        Cursor.lockState = CursorLockMode.Locked;
        actualCamera = transform.GetChild(0);
    }

    public void updateReference(Transform reference)
    {
        lock (refLock) this.reference = reference;
    }

    void LateUpdate()
    {
        lock (refLock)
        {
            // With smoothingFactor 1.5 and a 1/60 s frame, each frame closes 2.5% of the remaining
            // gap.
            if (reference != null)
                transform.SetPositionAndRotation(Vector3.Lerp(transform.position, reference.position, smoothingFactor * Time.deltaTime), Quaternion.Lerp(transform.rotation, reference.rotation, smoothingFactor * Time.deltaTime));
        }
        transform.position = Unit.alignWidthHeight(transform.position);
        lock (cameraLock) setCameraRotation(mouseRotation);
    }

    public void setCameraRotation(Vector3 rot)
    {
        if (actualCamera == null)
            return;
        lock(cameraLock) actualCamera.transform.rotation = Quaternion.Euler(rot);
    }

    public void translateCameraRotation(Vector3 delta)
    {
        if (actualCamera == null)
            return;
        lock (cameraLock)
        {
            setMouseRotation(mouseRotation + Settings.mouseSensity * delta);
            actualCamera.transform.rotation = Quaternion.Euler(mouseRotation);
        }
    }

    void setMouseRotation(Vector3 newRotation)
    {
        // Clamps pitch to ±80 degrees so the view cannot tip past vertical; yaw and roll pass
        // through.
        if (newRotation.x > 80f)
            newRotation.x = 80f;
        else if (newRotation.x < -80f)
            newRotation.x = -80f;

        mouseRotation = newRotation;
    }
}
