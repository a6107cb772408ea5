/*
 * Shared helpers for every test class. Start seeds Unity's random numbers, resets the host's
 * clock, log handler and quit flag, deletes all troops, registers the scenes and loads "Battle",
 * runs one frame, and forgets sounds heard while loading. The accessors find objects by name and
 * read private fields through Host.Get, so they depend on those field names.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// the engine is one per process: the tests run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the scenes as the example builds them and plays them as the example does.
public static class Game
{
    public static void Start(bool vr = false, int seed = 1)
    {
        UnityEngine.Random.InitState(seed);
        Host.ResetClock();
        Host.onLog = line => { };
        Host.quitRequested = false;
        BattleControl.deleteAllTroops();
        Scenes.vr = vr;
        Scenes.Register();
        Host.LoadScene("Battle");
        Host.Frame();
        Host.heard.Clear();
    }

    public static void Do(params string[] commands)
    {
        foreach (var c in commands) Program.Command(c);
    }

    public static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    public static Company Company(string name) => Find<Company>(name);

    public static List<RedCoat> Soldiers(Company company) =>
        ((Dictionary<long, RedCoat>)Host.Get(company, "soldiers")).Values.ToList();

    /// <summary>
    /// Filtering on died() leaves out dead soldiers still held in the company's "soldiers"
    /// dictionary.
    /// </summary>
    public static List<RedCoat> Alive(Company company) => Soldiers(company).Where(s => !s.died()).ToList();

    public static RectangleFormation Formation(Company company) => (RectangleFormation)Host.Get(company, "formation");

    public static int Rank(RedCoat s) => ((RectangleFormation.RectangleFormationSoldierData)s.getSoldierData()).getRank();

    public static string State(RedCoat s) => ((RedCoat.StateGraph)Host.Get(s, "stateGraph")).currentAction.name;

    public static bool Heard(string clipPrefix) => Host.heard.Any(h => h.clip.StartsWith(clipPrefix));
}
