/*
 * Checks how a company's RectangleFormation lays out its soldiers: rank and file counts, spot
 * positions, re-ranking after a turn, changing width or depth, and losing soldiers. Each test
 * restarts the battle with Game.Start. It then reads the formation's private "soldiers" field, a
 * list of ranks that each hold soldier data, and its "width" and "depth" fields through Host.Get.
 * Spots are compared in formation space from getAssignedSpot, or as world positions after
 * company.extractPosition, so a distinct-count check catches two soldiers sent to one place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// RectangleFormation's rules: ranks and files from the company's width/depth setting, the last rank centred
public class FormationRuleTests
{
    /// <summary>
    /// Index 0 of the returned list is the front rank, as the tests below use it, and each inner
    /// list's Count is that rank's number of soldiers.
    /// </summary>
    static List<List<RectangleFormation.RectangleFormationSoldierData>> Ranks(Company company) =>
        (List<List<RectangleFormation.RectangleFormationSoldierData>>)Host.Get(Game.Formation(company), "soldiers");

    [Fact]
    public void WidthAndDepthFollowTheSetting()
    {
        Game.Start();
        // widthOnly 8, depthOnly 4, widthOnly 8 with 22 soldiers (a short last rank), ratio 2
        var expected = new Dictionary<string, int[]> {
            ["Company 1"] = new[] { 8, 8, 8 }, ["Company 2"] = new[] { 6, 6, 6, 6 },
            ["Company 3"] = new[] { 8, 8, 6 }, ["Enemy 2"] = new[] { 6, 6, 6, 6 } };
        // Rank sizes must match exactly, width must equal the first rank's length and depth the
        // number of ranks; for Company 3, 22 soldiers 8 wide give 8, 8, 6, so width 8 and depth 3.
        foreach (var (name, ranks) in expected)
        {
            var company = Game.Company(name);
            var formation = Game.Formation(company);
            Assert.Equal(ranks, Ranks(company).Select(r => r.Count).ToArray());
            // The tuple compares both fields in one assertion and reports both on failure.
            Assert.Equal((ranks[0], ranks.Length), ((int)Host.Get(formation, "width"), (int)Host.Get(formation, "depth")));
        }
    }

    [Fact]
    public void TheLastRankIsCentredBehindTheFirst()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        var formation = Game.Formation(company);
        var ranks = Ranks(company);
        // In formation space x runs along a rank and y runs from front to back, and the y check
        // below relies on this.
        var front = ranks[0].Select(s => formation.getAssignedSpot(s)).ToList();
        var last = ranks[2].Select(s => formation.getAssignedSpot(s)).ToList();
        // Centring means the mean x of the six men in the short third rank equals the mean x of
        // the front rank's eight, to three decimals.
        Assert.Equal(front.Average(p => p.x), last.Average(p => p.x), 3);
        // Neighbours in the short rank stay 0.8 apart in x, so centring shifts the rank rather
        // than spreading it out.
        Assert.Equal(0.8f, last[1].x - last[0].x, 3);
        Assert.True(last.All(p => p.y < front[0].y), "the last rank stands behind the first");
    }

    static List<Vector3> Spots(Company c) =>
        Game.Alive(c).Select(s => c.extractPosition(Game.Formation(c).getAssignedSpot(s.getSoldierData()))).ToList();

    // both commander positions, both directions, each with a short last rank (22 soldiers 8 wide, 34 soldiers 12 wide)
    [Theory]
    [InlineData("Company 3", true)]
    [InlineData("Company 3", false)]
    [InlineData("Enemy 1", true)]
    [InlineData("Enemy 1", false)]
    public void TurningReranksForTheNewFront(string name, bool left)
    {
        Game.Start();
        var company = Game.Company(name);
        // Positions are recorded before the turn so each soldier's new spot can be checked against
        // where he stood.
        var before = Game.Alive(company).ToDictionary(s => s, s => s.transform.position);
        float heading = company.transform.rotation.eulerAngles.y;
        // turnFormation is a coroutine and only advances as frames run, so the wait lets it
        // finish.
        company.StartCoroutine(company.turnFormation(left ? FormationConstraints.Eyes.left : FormationConstraints.Eyes.right));
        Game.Do("wait 1");
        var formation = Game.Formation(company);
        // After a quarter turn the formation is three wide and its depth is the old width: 8 for
        // Company 3, 12 for Enemy 1.
        int depth = name == "Enemy 1" ? 12 : 8;
        Assert.Equal((3, depth), ((int)Host.Get(formation, "width"), (int)Host.Get(formation, "depth")));
        // Eyes left adds 270 degrees and eyes right adds 90, modulo 360, so a left turn from
        // heading 0 ends at 270.
        Assert.Equal((heading + (left ? 270 : 90)) % 360, company.transform.rotation.eulerAngles.y, 1);
        var spots = Spots(company);
        Assert.Equal(spots.Count, spots.Distinct().Count());
        // Every new spot must lie within 2 units of the soldier's old position, so the turn
        // reorders the ranks rather than marching men across the formation.
        Assert.All(Game.Alive(company), s => Assert.True(Vector3.Distance(before[s],
            company.extractPosition(formation.getAssignedSpot(s.getSoldierData()))) < 2f, "a soldier's new spot is far from where he stood"));
        // Every rank but the last must hold three; only the last may be short, e.g. 22 men make
        // seven ranks of 3 and one of 1.
        Assert.All(Ranks(company).Take(depth - 1), r => Assert.Equal(3, r.Count));
    }

    [Fact]
    public void LineToColumnAndBackKeepsEverySoldierAtADistinctSpot()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        var formation = Game.Formation(company);
        // widthOnly 5 re-ranks the 22 soldiers into four ranks of 5 and one of 2; the Count filter
        // skips any empty rank lists left in the list.
        formation.changeFormation(new RectangleFormation.RectangleFormationChangeData(RectangleFormation.WidthDepthRatioType.widthOnly, 5f));
        Assert.Equal(new[] { 5, 5, 5, 5, 2 }, Ranks(company).Where(r => r.Count > 0).Select(r => r.Count));
        Assert.Equal(22, Spots(company).Distinct().Count());
        // Takes the x of each man in the first four ranks, so every compared rank must stand in
        // exactly the front rank's files.
        var files = Ranks(company).Take(4).Select(r => r.Select(s => formation.getAssignedSpot(s).x).ToArray()).ToList();
        Assert.All(files.Where((r, i) => i != 1), r => Assert.Equal(files[0], r));   // the old short rank no longer stands centred
        // depthOnly 2 turns the same 22 soldiers into two ranks of 11.
        formation.changeFormation(new RectangleFormation.RectangleFormationChangeData(RectangleFormation.WidthDepthRatioType.depthOnly, 2f));
        Assert.Equal(new[] { 11, 11 }, Ranks(company).Where(r => r.Count > 0).Select(r => r.Count));
        Assert.Equal(22, Spots(company).Distinct().Count());
    }

    // 24 soldiers 4 deep: at 8 soldiers the files fall to 2 and a fourth rank is formed anew
    [Fact]
    public void ADepthSetFormationNarrowsAsItLosesSoldiers()
    {
        Game.Start();
        var company = Game.Company("Company 2");
        // Killing 16 of Company 2's 24 leaves 8, and with depth held at 4 the width falls to 8 / 4
        // = 2.
        foreach (var s in Game.Alive(company).Take(16)) s.die();
        var formation = Game.Formation(company);
        Assert.Equal((2, 4), ((int)Host.Get(formation, "width"), (int)Host.Get(formation, "depth")));
        Assert.Equal(new[] { 2, 2, 2, 2 }, Ranks(company).Select(r => r.Count));
        Assert.Equal(8, Spots(company).Distinct().Count());
    }

    // 21 soldiers 8 wide turned make 7 ranks of 3: a death in the last rank closes it up
    [Fact]
    public void AfterCasualtiesATurnedFormationKeepsWholeRanks()
    {
        Game.Start();
        var company = Game.Company("Company 1");
        // Three men of rank 2, the third rank, die, leaving 21, which the turn makes into 7 ranks
        // of 3.
        foreach (var s in Game.Alive(company).Where(s => Game.Rank(s) == 2).Take(3)) s.die();
        company.StartCoroutine(company.turnFormation(FormationConstraints.Eyes.left));
        Game.Do("wait 1");
        var formation = Game.Formation(company);
        Assert.Equal((3, 7), ((int)Host.Get(formation, "width"), (int)Host.Get(formation, "depth")));
        // A man in rank 6, the last rank after the turn, dies; no exception or error may be
        // logged, and the 20 left must all hold distinct spots.
        var last = Game.Alive(company).First(s => Game.Rank(s) == 6);
        last.die();
        Assert.DoesNotContain(Host.log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        Assert.Equal(20, Ranks(company).Sum(r => r.Count));
        Assert.Equal(20, Spots(company).Distinct().Count());
    }
}
