using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

//monobehaviour which finishes the battle at the end, based on morale
public class BattleEnder : MonoBehaviour
{
    //game is on
    private BattleStatus status = BattleStatus.undecided;

    [SerializeField]
    private Company playerCompany;

    [SerializeField]
    private VR_Support vrsupport;



    private enum BattleStatus
    {
        undecided, lost, won
    };
    
    void Update()
    {
        //Check every frame if game is still on
        if(status == BattleStatus.undecided)
        {
            // Defeat is checked first, so if both sides break in the same frame the battle is
            // lost.
            if (playerCompany.morale <= 0)
            {
                status = BattleStatus.lost;
                StartCoroutine(endBattle());
                return;
            }
            bool win = true;
            foreach (Squad i in BattleControl.getAllEnemySquads(playerCompany.getFaction()))
            {
                // Winning needs every enemy squad at zero morale or below; with no enemy squads
                // the battle is won at once.
                if(i.morale > 0)
                {
                    win = false;
                    break;
                }
            }
            if (win)
            {
                status = BattleStatus.won;
                StartCoroutine(endBattle());
            }
        }
        
    }

    //end it with some extras before beginning to load next scene.
    private IEnumerator endBattle()
    {
        // The result scene loads five seconds after the decision.
        yield return new WaitForSeconds(5);
        Cursor.lockState = CursorLockMode.None;
        BattleControl.deleteAllTroops();
        if (vrsupport.isInVR())
            Application.Quit();
        if (status == BattleStatus.won)
        {
            SceneManager.LoadScene("BattleResultVictory");
        }
        else
            SceneManager.LoadScene("BattleResultDefeat");

    }
}
