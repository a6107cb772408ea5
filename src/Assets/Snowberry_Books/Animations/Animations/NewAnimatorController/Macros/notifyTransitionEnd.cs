using System;
using UnityEngine;

public class notifyTransitionEnd : StateMachineBehaviour
{
    //tells the soldier that a transition has ended and lets him check which state was entered
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The lambda captures this call's stateInfo, so every check answers for the state just
        // entered.
        Func<string, bool> isState = (string name) => stateInfo.IsName(name);
        animator.gameObject.GetComponent<RedCoat>().notifyTransitionEnd(isState);
    }
}
