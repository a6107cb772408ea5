/*
 * On state entry, retriggers the idle animation, marks the RedCoat idling and passes its soldier
 * ID to the company's notifyNewPosition.
 */
using UnityEngine;

public class restartIdle : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetTrigger("restartIdleAnimation");
        RedCoat r = animator.gameObject.GetComponent<RedCoat>();
        r.setIdling(true);
        r.getCompany().notifyNewPosition(r.getSoldierData().getID());
    }
}
