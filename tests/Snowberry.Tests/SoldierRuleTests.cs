/*
 * Works on single soldiers directly: doAction against the StateGraph, die() to watch ranks close,
 * and aimVal with the private findBestTarget for targeting. FrontSoldier picks the living soldier
 * of a company in rank 0 and the given file, so a test can name a place in the line.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// the rules beneath the orders: a soldier's StateGraph, closing ranks on a death, the choice of target
public class SoldierRuleTests
{
    static RedCoat FrontSoldier(string company, int file = 0) =>
        Game.Alive(Game.Company(company)).First(s => Game.Rank(s) == 0 &&
            ((RectangleFormation.RectangleFormationSoldierData)s.getSoldierData()).getFile() == file);

    [Fact]
    public void StateGraphRefusesHoldsAndClearsOrders()
    {
        Game.Start();
        var s = FrontSoldier("Company 3");
        s.doAction(RedCoat.Soldier_Action.present);          // no such transition from Idle
        Assert.Equal("Idle", Game.State(s));
        Assert.Contains("Warning: Tried to start a transition with an invalid name!", Host.log);

        // make_ready starts at once from Idle, unlike present.
        s.doAction(RedCoat.Soldier_Action.make_ready);
        Assert.Equal("make_ready", Game.State(s));
        s.doAction(RedCoat.Soldier_Action.present);          // held while make_ready runs
        Assert.Equal("make_ready", Game.State(s));
        Game.Do("wait 3");
        Assert.Equal("Aiming", Game.State(s));

        // shoulder_arms runs and make_ready waits behind it, so after the halt and 3 s the soldier
        // must be Idle rather than aiming.
        s.doAction(RedCoat.Soldier_Action.shoulder_arms);
        s.doAction(RedCoat.Soldier_Action.make_ready);        // held behind the halt
        s.doAction(RedCoat.Soldier_Action.halt);             // clears what is held
        Game.Do("wait 3");
        Assert.Equal("Idle", Game.State(s));
    }

    [Fact]
    public void TheSoldierBehindTakesTheFreeSpot()
    {
        Game.Start();
        var company = Game.Company("Company 1");
        // The front man of Company 1's file 3 dies, and the man behind him in rank 1 must take
        // rank 0 and exactly the dead man's spot.
        var dead = FrontSoldier("Company 1", 3);
        var behind = Game.Alive(company).First(s => Game.Rank(s) == 1 &&
            ((RectangleFormation.RectangleFormationSoldierData)s.getSoldierData()).getFile() == 3);
        var spot = Game.Formation(company).getAssignedSpot(dead.getSoldierData());
        dead.die();
        Assert.Equal(23, company.soldierCount);
        Assert.Equal(0, Game.Rank(behind));
        Assert.Equal(spot, Game.Formation(company).getAssignedSpot(behind.getSoldierData()));
        var ranks = (List<List<RectangleFormation.RectangleFormationSoldierData>>)Host.Get(Game.Formation(company), "soldiers");
        // The gap moves back, so the third rank is the short one with 7.
        Assert.Equal(new[] { 8, 8, 7 }, ranks.Select(r => r.Count));
        Game.Do("wait 3");
        // The rank data changes at once, and the soldier walks to the spot within 3 s.
        Assert.True(Vector3.Distance(company.extractPosition(spot), behind.transform.position) < 0.1f, "he did not step forward");
    }

    [Fact]
    public void TargetsAheadNearerAndStraighterComeFirst()
    {
        Game.Start();
        var s = FrontSoldier("Company 1", 3);
        var targets = Game.Alive(Game.Company("Enemy 1")).Take(4).ToList();
        Vector3 at = s.transform.position;
        Vector3 Place(int i, float x, float z) => targets[i].transform.position = at + new Vector3(x, 0, z);
        Place(0, 0, 40);     // straight ahead
        Place(1, 0, 80);     // straight ahead, farther
        Place(2, 15, 40);    // ahead, off the line
        Place(3, 0, -20);    // behind
        // aimVal scores each target: straight ahead and nearer scores highest, farther or off the
        // line scores lower but above zero, and a target behind scores zero.
        float[] v = targets.Select(t => s.aimVal(t, true)).ToArray();
        Assert.True(v[0] > v[1] && v[0] > v[2] && v[1] > 0 && v[2] > 0);
        Assert.Equal(0f, v[3]);

        // with every enemy behind him he takes his dummy target
        s.transform.rotation = Quaternion.Euler(0, 180, 0);
        // Once he faces the other way, all four targets are behind him; findBestTarget is a
        // private Rifleman method, called by reflection, and must return a DummyTarget.
        targets[3].transform.position = at + new Vector3(0, 0, 20);
        var best = typeof(Rifleman).GetMethod("findBestTarget", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Assert.IsType<DummyTarget>(best.Invoke(s, new object[] { true }));
    }
}
