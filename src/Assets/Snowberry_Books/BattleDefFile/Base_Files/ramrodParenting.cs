using UnityEngine;
using UnityEngine.Animations;

//alternative to adjusting the parenting from hand when rifle is used. Then called when animation that drops rifle is exited
public class ramrodParenting : StateMachineBehaviour
{
    private ParentConstraint parentConstraint;
    //curently: disable parenting when ramrod is repositioned. A compromise for repositioning it out of hand
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        
        // Cached on first entry; needs a RedCoat whose ramrod carries a ParentConstraint.
        if(parentConstraint == null)
            parentConstraint = animator.gameObject.GetComponent<RedCoat>().getRamrod().GetComponent<ParentConstraint>();
        parentConstraint.constraintActive = false;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Depends on OnStateEnter having run first to fill the cache.
        parentConstraint.constraintActive = true;
    }
}
