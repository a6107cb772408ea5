using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// RectangleFormation's rules: ranks and files from the company's width/depth setting, the last rank centred
public class FormationRuleTests
{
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
        foreach (var (name, ranks) in expected)
        {
            var company = Game.Company(name);
            var formation = Game.Formation(company);
            Assert.Equal(ranks, Ranks(company).Select(r => r.Count).ToArray());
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
        var front = ranks[0].Select(s => formation.getAssignedSpot(s)).ToList();
        var last = ranks[2].Select(s => formation.getAssignedSpot(s)).ToList();
        Assert.Equal(front.Average(p => p.x), last.Average(p => p.x), 3);
        Assert.Equal(0.8f, last[1].x - last[0].x, 3);
        Assert.True(last.All(p => p.y < front[0].y), "the last rank stands behind the first");
    }
}
