/*
 * Starts the battle and checks every company: its soldier count, each soldier on his world spot at
 * terrain height, no shared spots, and the enemy lists held by BattleControl and CompanyAI. With
 * no company addressed, the soldier count text shows "-".
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    // job 1: every company spawns its soldiers in formation on the terrain and registers with BattleControl
    [Fact]
    public void BattleStartsWithEveryCompanyInFormation()
    {
        Game.Start();
        foreach (var name in new[] { "Company 1", "Company 2", "Company 3", "Enemy 1", "Enemy 2" })
        {
            var company = Game.Company(name);
            var soldiers = Game.Soldiers(company);
            // 22 soldiers for Company 3, 34 for Enemy 1 and 24 for each other company.
            Assert.Equal(name == "Company 3" ? 22 : name == "Enemy 1" ? 34 : 24, soldiers.Count);
            var formation = Game.Formation(company);
            foreach (var s in soldiers)
            {
                Vector3 spot = company.extractPosition(formation.getAssignedSpot(s.getSoldierData()));
                Assert.True(Vector3.Distance(spot, s.transform.position) < 0.01f, name + " soldier off his spot");
                Assert.Equal(Scenes.TerrainHeight(spot.x, spot.z), s.transform.position.y, 3);
            }
            Assert.Equal(soldiers.Count, soldiers.Select(s => company.extractPosition(formation.getAssignedSpot(s.getSoldierData()))).Distinct().Count());
        }
        // The counts 3 and 2 match the three "Company" and two "Enemy" companies started above.
        Assert.Equal(3, BattleControl.getAllEnemySquads(1).Count);
        Assert.Equal(2, BattleControl.getAllEnemySquads(0).Count);
        Assert.Equal(3, ((System.Collections.Generic.List<Squad>)Host.Get(Game.Find<CompanyAI>("Enemy 1"), "enemies")).Count);
        Assert.Equal("-", Game.Find<Text>("SoldierCount").text);
    }
}
