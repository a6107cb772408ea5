using UnityEngine;

public class chuffle_deck : StateMachineBehaviour
{
    //shuffle a rifleman to ensure his rifle's position isnt interpolated from weird pos
    private const string id_string = "action";
    private const int max = 2; //included

    //at the beginning of state (usually idle) shuffle the deck
    //"action" is holding an int that defines what is shown. e.g. what ramrod method is selected
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (id_string.Equals(""))
        {
            return;
        }
        else
        {
            // The int overload of Random.Range excludes its upper bound, so max+1 gives 0..max,
            // that is 0, 1 or 2.
            int i = UnityEngine.Random.Range(0, max+1);
            i = i == max + 1 ? 0 : i;
            
            animator.SetInteger(id_string, i);
        }
    }
    
}
