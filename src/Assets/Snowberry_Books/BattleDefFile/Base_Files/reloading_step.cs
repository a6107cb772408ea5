using UnityEngine;


//monobehaviours of reloading animations/states
//soldier has different hands, depending on which stage of reloading he is: n-1
public class reloading_step : StateMachineBehaviour
{
    //changes hands. (0-3)
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // partN maps to reloading state N-1; part1 is not matched, so entering it leaves the state
        // unchanged.
        if (stateInfo.IsName("part2"))
        {
            animator.gameObject.GetComponent<Rifleman>().setReloadingState(1);
        }
        else if (stateInfo.IsName("part3"))
        {
            animator.gameObject.GetComponent<Rifleman>().setReloadingState(2);
        }
        else if(stateInfo.IsName("part4"))
        {
            animator.gameObject.GetComponent<Rifleman>().setReloadingState(3);
        }
    }
}
