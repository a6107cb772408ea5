using System.Collections.Generic;
using UnityEngine;

//data stuct with all relevant data and info on which troop entities are present in the battle
public static class BattleControl
{

    private static List<Squad> troop_entities = new List<Squad>();

    /// <summary>
    /// Maps a faction to its allies. Only the first faction's list is consulted, so an alliance
    /// works one way unless both entries exist.
    /// </summary>
    private static Dictionary<int, List<int>> alliances = new Dictionary<int, List<int>>();

    //returns all soldiers of enemy factions
    public static List<Soldier> getAllEnemySoldiers(int faction)
    {
        List<Soldier> enemies = new List<Soldier>();
        foreach (Squad i in troop_entities)
        {
            // The own faction is never included, and squads of factions listed as its allies are
            // skipped.
            if (i.getFaction() != faction)
            {
                if (alliances.ContainsKey(faction) && alliances[faction].Contains(i.getFaction()))
                {
                    continue;
                }
                if (i.getChildren(out List<Soldier> t))
                {
                    Debug.LogError("Squad cannot extract its children!");
                }
                enemies.AddRange(t);
            }
        }
        return enemies;
    }

    private static Terrain terrain;

    private static System.Object terrainLock = new System.Object();

    //return the battle terrain. locked for the extremely unlikley case of multithreaded stuff later on
    public static Terrain getTerrain()
    {
        if (terrain == null)
        {
            lock (terrainLock)
            {
                // Needs a GameObject named Terrain with a Terrain component; the result is cached
                // after the first call.
                terrain = GameObject.Find("Terrain").GetComponent<Terrain>();
            }
        }
        return terrain;
    }

    public static Camera renderingCamera;

    //add a new troop entity to the list
    public static void addUnit(Squad u)
    {
        troop_entities.Add(u);
    }

    //get all enemy squads
    public static List<Squad> getAllEnemySquads(int faction)
    {
        List<Squad> enemies = new List<Squad>();
        foreach (Squad i in troop_entities)
        {
            // Looks up the other squad's alliance list, while getAllEnemySoldiers looks up the
            // caller's.
            if (BattleControl.enemies(i.getFaction(), faction))
            {
                enemies.Add(i);
            }
        }
        return enemies;
    }

    public static List<Squad> getAllNonEnemySquads(int faction)
    {
        List<Squad> enemies = new List<Squad>();
        foreach (Squad i in troop_entities)
        {
            if (!BattleControl.enemies(i.getFaction(), faction))
            {
                enemies.Add(i);
            }
        }
        return enemies;
    }

    public static bool enemies(int factionA, int factionB)
    {
        // Example: with alliances[1] = {2}, enemies(1,2) is false, but enemies(2,1) is true unless
        // alliances[2] contains 1.
        return factionA != factionB && (!alliances.ContainsKey(factionA) || !alliances[factionA].Contains(factionB));
    }

    public static void deleteAllTroops()
    {
        // Only the squad list is cleared; alliances and the cached terrain are kept.
        troop_entities = new List<Squad>();
    }
}
