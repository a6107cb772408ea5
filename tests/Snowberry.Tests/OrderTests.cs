/*
 * Gives orders through key commands and GeneralInput calls, then checks the UI, each soldier's
 * StateGraph state, loaded muskets and the sounds heard. Game.Heard matches clip names by prefix,
 * so each check passes on any clip that starts with the given name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// jobs 2 to 7 and 18, played as the example plays them
public class OrderTests
{
    // job 2
    [Fact]
    public void AddressingShowsTheCompanyAndAMissingOneIsWarnedAbout()
    {
        Game.Start();
        Game.Do("press 2");
        // Addressing Company 2 shows its 24 soldiers with the morale and energy sliders full.
        Assert.Equal("24", Game.Find<Text>("SoldierCount").text);
        Assert.Equal(100f, Game.Find<Slider>("Morale").value);
        Assert.Equal(100f, Game.Find<Slider>("Energy").value);
        var input = Game.Find<GeneralInput>("GeneralInput");
        Assert.Same(Game.Company("Company 2"), Host.Get(input, "addressedCompany"));
        // Param 4 names no company, so a warning is logged and Company 2 stays addressed.
        input.setParam(4);
        input.addressCompany();
        Assert.Contains(Host.log, l => l.StartsWith("Warning: Cannot address 4th company"));
        Assert.Same(Game.Company("Company 2"), Host.Get(input, "addressedCompany"));
    }

    // jobs 3 and 18: the front ranks make ready, present and fire; the enemy is hit, dies, closes ranks and loses morale
    [Fact]
    public void MakeReadyPresentFireHitsTheEnemy()
    {
        Game.Start();
        var enemy = Game.Company("Enemy 1");
        Game.Do("press 1", "press P", "wait 4");
        var soldiers = Game.Alive(Game.Company("Company 1"));
        // Company 1 stands three ranks deep: ranks 0 and 1 aim while rank 2 stays idle.
        Assert.All(soldiers.Where(s => Game.Rank(s) < 2), s => Assert.Equal("Aiming", Game.State(s)));
        Assert.All(soldiers.Where(s => Game.Rank(s) == 2), s => Assert.Equal("Idle", Game.State(s)));
        Assert.True(Game.Heard("make_ready") && Game.Heard("present"));
        Game.Do("press F", "wait 4");
        Assert.True(Game.Heard("fire") && Game.Heard("shot") && Game.Heard("impact"));
        // After the volley 8 guns stay loaded, those of the third rank that did not fire.
        Assert.Equal(8, Game.Company("Company 1").getNumberOfSoldiersWithLoadedGuns());
        Assert.True(enemy.soldierCount < 34, "no enemy soldier was hit");
        Assert.True(Game.Heard("hit"));
        Assert.True(enemy.morale < 100);
        // Living enemies are grouped by rank, and the first two ranks still hold 12 each because
        // the dead were replaced from behind.
        var ranks = Game.Alive(enemy).GroupBy(Game.Rank).OrderBy(g => g.Key).Select(g => g.Count()).ToArray();
        Assert.Equal(new[] { 12, 12 }, ranks.Take(2));
    }

    // job 4
    [Fact]
    public void ReloadLoadsTheMusketsAgain()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        // After Company 3 fires, 6 guns stay loaded, the short third rank's; reloading loads every
        // gun and returns each man to Idle.
        Game.Do("press 3", "press P", "wait 4", "press F", "wait 3");
        Assert.Equal(6, company.getNumberOfSoldiersWithLoadedGuns());
        Game.Do("press R", "wait 10");
        Assert.True(Game.Heard("reload"));
        Assert.Equal(company.soldierCount, company.getNumberOfSoldiersWithLoadedGuns());
        Assert.All(Game.Alive(company), s => Assert.Equal("Idle", Game.State(s)));
    }

    // job 5
    [Fact]
    public void StopCutsEveryOrderBackToIdle()
    {
        Game.Start();
        // A halt 1.2 s into make ready returns everyone to Idle.
        Game.Do("press 3", "press P", "wait 1.2", "press H", "wait 3");
        Assert.True(Game.Heard("halt") && Game.Heard("shoulder_arms"));
        Assert.All(Game.Alive(Game.Company("Company 3")), s => Assert.Equal("Idle", Game.State(s)));
        var soldiers = Game.Alive(Game.Company("Company 3"));
        // Clearing each soldier's log first lets the hold order be counted exactly once.
        soldiers.ForEach(s => s.log.Clear());
        Game.Do("say hold", "wait 1");
        Assert.All(soldiers, s => Assert.Single(s.log, l => l.EndsWith(": halt")));   // one order, done once
    }

    // job 6
    [Fact]
    public void BayonetsAreFixedAndUnfixed()
    {
        Game.Start();
        var soldiers = Game.Alive(Game.Company("Company 3"));
        Game.Do("press 3", "press B", "wait 6");
        Assert.True(Game.Heard("fix") && Game.Heard("bayonets"));
        Assert.All(soldiers, s => Assert.True((bool)Host.Get(s, "bayonetFixed")));
        Assert.All(soldiers, s => Assert.True(s.animator.GetBool("bayonetFixed")));
        Game.Find<GeneralInput>("GeneralInput").unfix_bayonets();
        Game.Do("wait 4");
        Assert.True(Game.Heard("unfix_bayonets"));
        Assert.All(soldiers, s => Assert.False((bool)Host.Get(s, "bayonetFixed")));
    }

    // job 7: only the front rank charges bayonets
    [Fact]
    public void TheFrontRankChargesBayonets()
    {
        Game.Start();
        // The equality fails both when a front-rank man lacks charge_bayonet in his log and when a
        // man behind has it.
        Game.Do("press 3", "press V", "wait 1.2");
        Assert.True(Game.Heard("charge_bayonet"));
        foreach (var s in Game.Alive(Game.Company("Company 3")))
            Assert.Equal(Game.Rank(s) == 0, s.log.Contains("charge_bayonet"));
    }
}
