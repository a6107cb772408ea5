using UnityEngine;

public class startAimingProcess : StateMachineBehaviour
{
    //after aiming process you can aim at enemy in soldier scripts
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Aiming starts only once the state is left, not while it plays.
        animator.gameObject.GetComponent<RedCoat>().startAiming();
    }
}
