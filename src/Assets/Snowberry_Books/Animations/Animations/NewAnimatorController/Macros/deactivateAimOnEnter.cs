using UnityEngine;

public class deactivateAimOnEnter : StateMachineBehaviour
{
    //same as deactivateAim, but already at the start of the state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Runs on entry, so the rifle is released for the whole state.
        animator.gameObject.GetComponent<Aim_Musket>().deactivateAim();
    }
}
