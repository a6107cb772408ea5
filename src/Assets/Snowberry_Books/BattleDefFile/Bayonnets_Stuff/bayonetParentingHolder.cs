using UnityEngine;

public class bayonetParentingHolder : StateMachineBehaviour
{
    //puts the bayonet back into its holder
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Index 0 is the holder; the fixed flags are left unchanged.
        animator.GetComponent<RedCoat>().parentBayonet(0);
    }
    
}
