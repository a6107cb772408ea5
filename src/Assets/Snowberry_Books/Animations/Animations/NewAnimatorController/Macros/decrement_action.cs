using UnityEngine;

public class decrement_action : StateMachineBehaviour
{
    //when transitioning to another state action is decreased by one
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Not clamped: repeated exits can drive action below zero.
        animator.SetInteger("action", animator.GetInteger("action")-1);
    }

}
