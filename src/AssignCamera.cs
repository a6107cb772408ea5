/*
 * Registers this object's camera as BattleControl's rendering camera if it is active on Awake.
 */
using UnityEngine;
[RequireComponent(typeof(Camera))]
public class AssignCamera : MonoBehaviour
{
    void Awake()
    {
        if(GetComponent<Camera>().isActiveAndEnabled)
            BattleControl.renderingCamera = GetComponent<Camera>();
    }
}
