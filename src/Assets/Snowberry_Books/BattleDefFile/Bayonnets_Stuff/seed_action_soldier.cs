using UnityEngine;

//seeding animations. some animations have different states depending on a "action" flag
public class seed_action_soldier : StateMachineBehaviour
{
    //number of variants per seeded state
    private static int deaths = 5;
    private static int maxBayonetFails = 5;
    private static int idleActions = 13;
    private static int meleeAttacks = 3;
    private static int meleeWeakAttacks = 2;

    //at the beginning of states that require a new seed, init the value. (seed an "animation form" for this animation-state-run, then loop)
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // States not named as a seeder are ignored.
        if (stateInfo.IsName("Death_Seeder"))
        {
            animator.SetInteger("action", UnityEngine.Random.Range(0, deaths));
        }
        else if (stateInfo.IsName("Bayonet_Seeder"))
        {
            animator.SetInteger("action", UnityEngine.Random.Range(0, maxBayonetFails));
        }
        else if (stateInfo.IsName("Idle_Seeder"))
        {
            animator.SetInteger("action", UnityEngine.Random.Range(0, idleActions));
        }
        else if (stateInfo.IsName("Melee_Seeder"))
        {
            // Melee seeders write meleeAction, not action, so an attack seed leaves action
            // untouched.
            animator.SetInteger("meleeAction", UnityEngine.Random.Range(0, meleeAttacks));
        }
        else if (stateInfo.IsName("MeleeWeak_Seeder"))
        {
            animator.SetInteger("meleeAction", UnityEngine.Random.Range(0, meleeWeakAttacks));
        }
    }
}
