using UnityEngine;

//at entry of "shoot" animation: shoot if aimed.
//the untraditional firing-order musket-aim-reload is becauce of
//- it looks cool
//- aimstrength works more dynamic (if first aimed then reloaded, soldier may not have good aim by firing point)
//-the timing of the animation would be a complete mess if firing order was focused
public class rifleman_shoot : StateMachineBehaviour
{
    //the soldier fires at the start of the state
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Fires once per entry; re-entering the state fires again.
        animator.gameObject.GetComponent<RedCoat>().shootAction();
    }
}
