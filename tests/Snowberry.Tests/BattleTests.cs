/*
 * Plays the battle scene through the Game helpers and checks the outcome. Each scenario test calls
 * Game.Start, drives input and time with Game.Do steps (key presses, waits, mouse moves, GUI
 * clicks) and then asserts on companies, soldiers, sounds and Host.currentScene. Host.Get and
 * Host.Set reach private fields and auto-property backing fields by reflection, so tests can read
 * audio sources or force morale, and Host.Set throws ArgumentException when no such field exists.
 * The last three tests check the rules underneath: modifier arithmetic, a company's summed morale,
 * and the AI's decision made on demand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// jobs 13 to 17 and 20, played as the example plays them, and the rules beneath: morale, the AI's choice, the end
public class BattleTests
{
    /// <summary>
    /// Writes the "morale" field found on the squad's type or a base type; the tests treat a morale
    /// of 0 as a broken squad.
    /// </summary>
    static void Break(Squad squad) => Host.Set(squad, "morale", 0f);

    // job 13
    [Fact]
    public void AChargeFightsKillsAndEndsOnHalt()
    {
        Game.Start();
        var company = Game.Company("Company 1");
        var enemy = Game.Company("Enemy 1");
        // The charge sound is a private AudioSource on the company's commandsPlayer, read by
        // reflection.
        var ambience = (AudioSource)Host.Get(company.commandsPlayer, "chargeSound");
        Game.Do("press 1", "press C", "wait 5");
        Assert.True(Game.Heard("charge") && company.isCharging);
        Assert.True(ambience.volume > 0.9f);
        Assert.All(Game.Alive(company), s => Assert.True(s.isCharging()));
        // Taken after the first 5 seconds, so the next check asks that 18 more seconds of charging
        // close the gap by over 40 units.
        float distance = Vector3.Distance(company.transform.position, enemy.transform.position);
        Game.Do("wait 18");
        Assert.True(Vector3.Distance(company.transform.position, enemy.transform.position) < distance - 40);
        // 34 and 24 are the starting strengths assumed for Enemy 1 and Company 1, so both sides
        // must have lost someone.
        Assert.True(enemy.soldierCount < 34 && company.soldierCount < 24, "nobody fell in the melee");
        Game.Do("press H", "wait 2");
        Assert.False(company.isCharging);
        Assert.All(Game.Alive(company), s => Assert.False(s.isCharging()));
        // After the halt the charge sound must have faded below 0.1, unless more than a third of
        // the company is still engaged in melee.
        Assert.True(ambience.volume < 0.1f || company.numberOfSoldiersEngagedInMelee > company.soldierCount * 0.333f);
    }

    // job 14: a broken company retreats by itself, halting its march, and does not regroup
    [Fact]
    public void ABrokenCompanyRetreatsForGood()
    {
        Game.Start();
        var company = Game.Company("Company 2");
        var retreat = (AudioSource)Host.Get(company.commandsPlayer, "retreatSound");
        Vector3 at = company.transform.position;
        Game.Do("press 2", "press W", "wait 2");
        // Broken after 2 seconds of marching, so the checks below see the retreat stop a march
        // that is already running.
        Break(company);
        Game.Do("wait 15");
        Assert.True(company.isFallingBack);
        Assert.False(company.isMoving || company.isStepping || ((AudioSource)Host.Get(company, "marchingSongAudio")).isPlaying);
        // The retreat runs toward negative z: the company must end over 60 units behind its start,
        // and each living soldier over 20.
        Assert.True(company.transform.position.z < at.z - 60);
        Assert.True(retreat.volume > 0.5f);
        Assert.All(Game.Alive(company), s => Assert.True(s.transform.position.z < at.z - 20));
    }

    // job 14: fall back, then regroup in formation
    [Fact]
    public void FallBackRegroupsInFormation()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        // GeneralInput is called directly instead of through keys: parameter 3 is set, then
        // addressCompany and fallback, and the checks below expect Company 3 to respond.
        Game.Find<GeneralInput>("GeneralInput").setParam(3);
        Game.Find<GeneralInput>("GeneralInput").addressCompany();
        Game.Find<GeneralInput>("GeneralInput").fallback();
        Game.Do("wait 8");
        Assert.True(company.isFallingBack);
        // 20 seconds after the order the fall back has ended.
        Game.Do("wait 12");
        Assert.False(company.isFallingBack);
        // Each living soldier must stand within 0.1 of the world position that extractPosition
        // gives for its assigned formation spot.
        Assert.All(Game.Alive(company), s => Assert.True(Vector3.Distance(s.transform.position,
            company.extractPosition(Game.Formation(company).getAssignedSpot(s.getSoldierData()))) < 0.1f));
    }

    // job 16: the enemy advances in column, fires volleys, fixes bayonets and charges
    [Fact]
    public void TheEnemyAdvancesFiresAndCharges()
    {
        Game.Start(seed: 6);   // after its volley the AI reloads or, by chance, charges: a battle where it reloads
        var far = Game.Company("Enemy 2");
        var near = Game.Company("Enemy 1");
        var farAI = far.GetComponent<CompanyAI>();
        var nearAI = near.GetComponent<CompanyAI>();
        Game.Do("wait 10");
        Assert.Equal(CompanyAI.CompanyAction.advance, farAI.currentAction);
        // The formation's private width and depth; 5 by 5 is the column the enemy advances in.
        Assert.Equal((5, 5), ((int)Host.Get(Game.Formation(far), "width"), (int)Host.Get(Game.Formation(far), "depth")));
        Assert.True(far.isMoving);
        var seen = new HashSet<CompanyAI.CompanyAction>();
        // Up to 100 one-second waits, ending once Enemy 1 charges; seen only holds the actions
        // current at each sample.
        for (int i = 0; i < 100 && !near.isCharging; i++)
        {
            Game.Do("wait 1");
            seen.Add(nearAI.currentAction);
        }
        // Assert.Superset(expected, actual): fire, reload and fix must all have been seen, and
        // other actions may be too.
        Assert.Superset(new HashSet<CompanyAI.CompanyAction> { CompanyAI.CompanyAction.fire, CompanyAI.CompanyAction.reload, CompanyAI.CompanyAction.fix }, seen);
        Assert.True(near.isCharging);
        // Company 1 is under the 24 it starts with, so the enemy's fire or charge did harm.
        Assert.True(Game.Company("Company 1").soldierCount < 24);
    }

    // job 17: defeat, Replay starts the battle anew, Exit quits
    [Fact]
    public void DefeatThenReplayThenExit()
    {
        Game.Start();
        Break(Game.Company("Company 1"));
        // After 4 seconds the battle scene is still loaded; the defeat scene appears by 6.
        Game.Do("wait 4");
        Assert.Equal("Battle", Host.currentScene);
        Game.Do("wait 2");
        Assert.Equal("BattleResultDefeat", Host.currentScene);
        Game.Do("click Replay");
        Assert.Equal("Battle", Host.currentScene);
        // All 5 enemy squads are back with positive morale, so nothing of the broken battle
        // carries over.
        Assert.Equal(5, BattleControl.getAllEnemySquads(2).Count);
        Assert.All(BattleControl.getAllEnemySquads(2), s => Assert.True(s != null && s.morale > 0));
        Game.Do("press 1");
        // The soldier count reads 24 again: Company 1 is at full strength.
        Assert.Equal("24", Game.Find<UnityEngine.UI.Text>("SoldierCount").text);
        Break(Game.Company("Enemy 1"));
        Break(Game.Company("Enemy 2"));
        Game.Do("wait 6");
        Assert.Equal("BattleResultVictory", Host.currentScene);
        Game.Do("click Exit");
        // quitRequested also ends any Host.Run loop.
        Assert.True(Host.quitRequested);
    }

    // BattleEnder: lost takes the lead; won only when every enemy company has broken
    [Fact]
    public void TheBattleIsWonOnlyWhenEveryEnemyBreaks()
    {
        Game.Start();
        var ender = Game.Find<BattleEnder>("BattleEnder");
        Break(Game.Company("Enemy 1"));
        // Enemy 2 still holds, so the battle stays undecided.
        Game.Do("wait 0.1");
        Assert.Equal("undecided", Host.Get(ender, "status").ToString());
        Break(Game.Company("Enemy 2"));
        // Both enemies and Company 1 break together; the loss takes precedence over the win.
        Break(Game.Company("Company 1"));
        Game.Do("wait 0.1");
        Assert.Equal("lost", Host.Get(ender, "status").ToString());
    }

    // job 20
    [Fact]
    public void VRModeUsesTheVRCameraAndQuitsAtTheEnd()
    {
        Game.Start(vr: true);
        Assert.True(GameObject.Find("VR Camera") != null && GameObject.Find("VR Hands") != null);
        Assert.Null(GameObject.Find("Crosshair"));
        // The main camera is the rig's first child; in VR its Camera is disabled.
        var mainCamera = Game.Find<CameraFollow>("CameraRig").transform.GetChild(0);
        Assert.False(mainCamera.GetComponent<Camera>().enabled);
        Assert.Equal("VR Camera", BattleControl.renderingCamera.name);
        var canvas = GameObject.Find("Canvas");
        Assert.Equal(RenderMode.WorldSpace, canvas.GetComponent<Canvas>().renderMode);
        Assert.Equal("VR Camera", canvas.transform.parent.name);
        Quaternion look = mainCamera.rotation;
        // Moving the mouse leaves the main camera's rotation unchanged, so mouse look is off in
        // VR.
        Game.Do("mouse 500 500");
        Assert.Equal(look, mainCamera.rotation);
        Break(Game.Company("Company 1"));
        Game.Do("wait 6");
        // In VR, defeat quits after 6 seconds instead of staying on a result scene.
        Assert.True(Host.quitRequested);
    }

    [Fact]
    public void MoraleModifiersCombineFadeAndGo()
    {
        var added = new MoraleSystem.AddedMoraleModifier(-2f, "recent");
        // Combining adds values: -2 + -1 = -3.
        added.combine(new MoraleSystem.AddedMoraleModifier(-1f, "recent"));
        Assert.Equal(-3f, added.value);
        // Fading by 1 takes -3 to -2.25 (to 3 decimals); fading by 20 more stops at exactly 0,
        // which makes it removable.
        added.fadeModifier(1f);
        Assert.Equal(-2.25f, added.value, 3);
        added.fadeModifier(20f);
        Assert.Equal(0f, added.value);
        Assert.True(MoraleSystem.canBeRemoved(added));

        var capped = new MoraleSystem.CappedAddedMoraleModifier(5f, "cheer", 8f);
        // 5 + 6 = 11 is held at the cap of 8.
        capped.combine(new MoraleSystem.AddedMoraleModifier(6f, "cheer"));
        Assert.Equal(8f, capped.value);

        var over = new MoraleSystem.OverrideMoraleModifier(-20f, "casualties");
        // Combining -20 with -30 gives -30, and fading leaves an override untouched.
        over.combine(new MoraleSystem.OverrideMoraleModifier(-30f, "casualties"));
        over.fadeModifier(100f);
        Assert.Equal(-30f, over.value);

        var timed = new MoraleSystem.TimedMoraleModifier(-5f, "shock", 2f);
        // Durations 2 and 1 combine to one that outlasts 2.5 seconds but not 3.5, so the value
        // holds at -5 and then drops to 0.
        timed.combine(new MoraleSystem.TimedMoraleModifier(-5f, "shock", 1f));
        timed.fadeModifier(2.5f);
        Assert.Equal(-5f, timed.value);
        timed.fadeModifier(1f);
        Assert.Equal(0f, timed.value);
        // A negative duration makes the value 0 from the start.
        Assert.Equal(0f, new MoraleSystem.TimedMoraleModifier(-5f, "spent", -1f).value);
    }

    [Fact]
    public void SquadMoraleSumsItsModifiersAndDropsSpentOnes()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        Game.Alive(company)[0].die();
        // Adds the ranged-fire modifier on top of the casualty ones.
        company.notifyAboutRangedFire();
        Game.Do("wait 0.05");
        // 21 of 22: casualties -5 (whole numbers), one recent casualty and fire, fading
        Assert.InRange(company.morale, 100 - 5 - 0.6f, 100 - 5 - 0.4f);
        Assert.Contains("recentCasualities", company.names);
        // After 12 seconds the fading modifiers are gone, leaving only the whole-number casualty
        // penalty of 5.
        Game.Do("wait 12");
        Assert.Equal(95f, company.morale, 2);
        Assert.DoesNotContain("recentCasualities", company.names);
        Assert.DoesNotContain("rangedFire", company.names);
    }

    static CompanyAI.CompanyAction Decide(CompanyAI ai)
    {
        // Calls the private decideNextAction with no arguments; if the method is renamed,
        // GetMethod returns null and Invoke throws NullReferenceException.
        typeof(CompanyAI).GetMethod("decideNextAction", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ai, null);
        return ai.currentAction;
    }

    [Fact]
    public void TheAIChoosesByDistanceFacingStrengthAndMuskets()
    {
        Game.Start();
        var enemy = Game.Company("Enemy 1");
        var ai = enemy.GetComponent<CompanyAI>();
        var target = Game.Company("Company 1");
        Assert.Equal(CompanyAI.CompanyAction.fire, Decide(ai));                  // loaded, facing, 80 m

        // A reloadingState of 0 on every soldier is what makes the AI choose to reload.
        foreach (var s in Game.Soldiers(enemy)) Host.Set(s, "reloadingState", 0);
        Assert.Equal(CompanyAI.CompanyAction.reload, Decide(ai));

        // Each step keeps the settings of the steps before it: the muskets stay unloaded from here
        // on.
        enemy.transform.rotation = Quaternion.Euler(0, 90, 0);
        Assert.Equal(CompanyAI.CompanyAction.rotate, Decide(ai));

        enemy.transform.rotation = Quaternion.Euler(0, 180, 0);
        // Facing again but 200 units off, the AI advances rather than firing.
        enemy.transform.position = new Vector3(0, 0, 200);
        Assert.Equal(CompanyAI.CompanyAction.advance, Decide(ai));

        enemy.transform.position = new Vector3(0, 0, 40);
        Host.Set(target, "morale", 50f);
        // At 40 units with the target's morale at 50, the AI fixes bayonets first and charges once
        // bayonetsFixed is set.
        Assert.Equal(CompanyAI.CompanyAction.fix, Decide(ai));
        Host.Set(ai, "bayonetsFixed", true);
        Assert.Equal(CompanyAI.CompanyAction.charge, Decide(ai));

        Host.Set(target, "morale", 100f);
        Host.Set(enemy, "morale", 50f);
        // With its own morale at 50 against a target at 100, the AI falls back.
        Assert.Equal(CompanyAI.CompanyAction.fallback, Decide(ai));

        foreach (var c in new[] { "Company 1", "Company 2", "Company 3" }) Host.Set(Game.Company(c), "morale", 0f);
        // With every player company at morale 0, the AI has nothing to act on and stays idle.
        Assert.Equal(CompanyAI.CompanyAction.idle, Decide(ai));
    }
}
