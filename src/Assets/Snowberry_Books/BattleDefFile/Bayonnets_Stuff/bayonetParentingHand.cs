using UnityEngine;

public class bayonetParentingHand : StateMachineBehaviour
{
    //moves the bayonet to the hand and marks it as no longer fixed
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // -1 here is the hand; 0 is the holder and 1 the rifle in the sibling behaviours.
        animator.GetComponent<RedCoat>().parentBayonet(-1);
        // The parameter and the RedCoat flag are updated together so they agree.
        animator.SetBool("bayonetFixed", false);
        animator.gameObject.GetComponent<RedCoat>().setBayonetFixed(false);
    }
}
