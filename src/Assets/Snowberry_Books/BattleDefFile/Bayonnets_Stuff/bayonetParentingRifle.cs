/*
 * On state exit, parents the bayonet at index 1 and marks it fixed in both the Animator bool and
 * the RedCoat.
 */
using UnityEngine;

public class bayonetParentingRifle : StateMachineBehaviour
{
    //attach a bayonet onto the rifle
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<RedCoat>().parentBayonet(1);
        animator.SetBool("bayonetFixed", true);
        animator.gameObject.GetComponent<RedCoat>().setBayonetFixed(true);
    }

    
}
