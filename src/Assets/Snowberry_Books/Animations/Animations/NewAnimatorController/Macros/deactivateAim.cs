using UnityEngine;

public class deactivateAim : StateMachineBehaviour
{
    //force aim to deactivate aiming with rifle so the rifle can fall back into the default position
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Requires an Aim_Musket on the animator's own GameObject, not on a child.
        animator.gameObject.GetComponent<Aim_Musket>().deactivateAim();
    }
}
