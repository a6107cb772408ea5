/*
 * Test harness for the formation logic. Awake asks the formation for soldierCount data entries,
 * gives each a marker instance and sets its death counter to zero. When trigger is set, the next
 * Update finds the soldier whose rank and file equal rankkill and filekill. It reports that
 * soldier's death to the formation, flattens its marker and sets its counter to 1.
 * notifyNewPosition lowers a counter, and moveTowards eases a marker toward a target only while
 * that counter keeps its starting value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class FormationTest : MonoBehaviour
{
    //tester which positions the marker trough formation logic
    public int soldierCount = 1000;

    public int rankkill;
    public int filekill;
    public GameObject marker;

    [SerializeField]
    private List<FormationConstraints.SoldierData> soldiers = new List<FormationConstraints.SoldierData>();
    [SerializeField]
    private List<GameObject> soldierInstances = new List<GameObject>();
    
    private List<int> death = new List<int>();
    
    private FormationConstraints.Formation formation;

    public bool trigger =false;
    void Awake()
    {
        for (int i = 0; i < soldierCount; i++)
        {
            FormationConstraints.SoldierData data = formation.initializeSoldierData(i);
            soldiers.Add(data);
            GameObject g = Instantiate(marker);
            soldierInstances.Add(g);
        }
        for(int i = 0; i < soldierCount; i++)
        {
            if (i > 17)
            {
                Debug.Log(soldierInstances[i].transform.position);
                Debug.Log(soldiers[i].getID());
            }
            death.Add(0);
        }
    }

    //is called when a soldier has reached a new position
    public void notifyNewPosition(long id)
    {
        // id indexes the death list directly, so it must lie between 0 and soldierCount-1.
        death[(int)id] -= 1;
    }

    //kill the soldier at the given rank and file
    void Update()
    {
        if (trigger)
        {
            trigger = false;
            for(int i = 0; i < soldiers.Count; i++)
            {
                // Each entry is cast to the rectangle formation's data type, and the cast throws
                // for any other type.
                if(((RectangleFormation.RectangleFormationSoldierData)soldiers[i]).getRank() == rankkill 
                    && ((RectangleFormation.RectangleFormationSoldierData)soldiers[i]).getFile() == filekill)
                {
                    // Only a soldier whose counter is 0 or below is killed, and the return means
                    // one trigger kills at most one soldier.
                    if (death[i] <= 0)
                    {
                        formation.notifyDeath(soldiers[i]);
                        soldierInstances[i].transform.localScale = new Vector3(0.1f, 2f, 0.1f);
                        death[i] = 1;
                        return;
                    }
                }
            }
        }
    }
    private IEnumerator moveTowards(GameObject soldier, Vector3 target, int proof)
    {
        while (Vector3.Distance(soldier.transform.position,target)>0.01f && proof == death[soldierInstances.IndexOf(soldier)])
        {
            soldier.transform.position = Vector3.Lerp(soldier.transform.position, target, 0.1f);
            yield return new WaitForFixedUpdate();
        }
        if (proof == death[soldierInstances.IndexOf(soldier)])
            soldier.transform.position = target;
    }
    
}
