using UnityEngine;

public class melee : StateMachineBehaviour
{
    //meele animation of soldier

    //called when the attack ends: the soldier deals his damage
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Damage is dealt when the state is left, not when it starts.
        animator.gameObject.GetComponent<Soldier>().dealDamage();
    }
}
