/*
 * Plays the movement orders through Game.Do commands and input calls, then checks marching in
 * step, wheeling, falling back with fatigue, turning, column and line, and the camera rig. Heading
 * reads the company's yaw. OffSpot gives the largest distance of any living soldier from his
 * assigned world spot, so a small value means the whole company is in formation. Tests wait in
 * simulated seconds and compare positions, headings, sounds heard and private fields read through
 * Host.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// jobs 8 to 12, 15 (fatigue) and 19, played as the example plays them
public class MovementTests
{
    static float Heading(Company c) => c.transform.rotation.eulerAngles.y;

    /// <summary>
    /// Max over the living soldiers means one straggler is enough to fail a check.
    /// </summary>
    static float OffSpot(Company c) => Game.Alive(c).Max(s =>
        Vector3.Distance(s.transform.position, c.extractPosition(Game.Formation(c).getAssignedSpot(s.getSoldierData()))));

    // job 8
    [Fact]
    public void ForwardMarchesInStepWithTheSongAndHaltStops()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        var soldier = Game.Alive(company)[0];
        // Game.Do runs "press 3" first, addressing Company 3, then throws FormatException on the
        // malformed "press W x".
        Assert.Throws<System.FormatException>(() => Game.Do("press 3", "press W x"));
        Game.Do("wait 1");
        // The failed command leaves the company standing.
        Assert.False(company.isMoving);
        Game.Do("press W", "wait 2");
        Assert.True(Game.Heard("forward") && Game.Heard("march") && Game.Heard("marching_song"));
        Assert.True(company.isMoving && company.isStepping);
        float z = company.transform.position.z;
        var steps = new List<string>();
        // Over 150 frames each change of the animator's layer 1 state, other than "Stand", is
        // recorded, so the list holds successive steps.
        for (int i = 0; i < 150; i++)
        {
            Host.Frame();
            string state = Host.AnimatorState(soldier.animator, 1);
            if (state != "Stand" && (steps.Count == 0 || steps[^1] != state)) steps.Add(state);
        }
        // Over those frames the company advances 1.44 × 5 = 7.2 units in z, to one decimal.
        Assert.Equal(1.44f * 5, company.transform.position.z - z, 1);
        Assert.True(steps.Count >= 8);
        // No state follows itself, so the steps alternate.
        for (int i = 1; i < steps.Count; i++) Assert.NotEqual(steps[i - 1], steps[i]);
        Assert.True(Game.Heard("drum"));
        // While marching, more than 18 living soldiers are parented to the company; after halt
        // every parent must be null.
        Assert.True(Game.Alive(company).Count(s => s.transform.parent == company.transform) > 18);

        // Clearing the heard list 0.8 s after halt means only later sounds count toward the drum
        // beats checked at the end.
        Game.Do("press H", "wait 0.8");
        Host.heard.Clear();
        Game.Do("wait 1.2");
        var song = (AudioSource)Host.Get(company, "marchingSongAudio");
        Assert.False(song.isPlaying || company.isMoving);
        Assert.All(Game.Alive(company), s => Assert.Null(s.transform.parent));
        Vector3 at = company.transform.position;
        Game.Do("wait 3");
        // After three more seconds the position must be exactly unchanged.
        Assert.Equal(at, company.transform.position);
        Assert.Equal(4, Host.heard.Count(h => h.source.transform.parent == company.transform && h.clip.StartsWith("drum")));   // stepsAfterEnd
    }

    // job 9
    [Fact]
    public void WheelTurnsAboutTheFlankAndForwardGoesStraightOn()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        // A left wheel from heading 0 must end between 270 and 355 degrees with everyone within 1
        // unit of his spot.
        Game.Do("press 3", "press A", "wait 5");
        Assert.True(Game.Heard("left_wheel"));
        float heading = Heading(company);
        Assert.InRange(heading, 270f, 355f);
        Assert.True(OffSpot(company) < 1f, "the soldiers left the formation");
        Game.Do("press W", "wait 2");
        heading = Heading(company);
        Game.Do("wait 3");
        // Marching forward must hold the heading to one decimal over three seconds.
        Assert.Equal(heading, Heading(company), 1);
        Game.Do("press D", "wait 5");
        Assert.True(Game.Heard("right_wheel"));
        // The right wheel afterwards turns more than 20 degrees past that heading.
        Assert.True(Heading(company) > heading + 20);
    }

    // job 9: a column of four, one short rank five wide, wheels about its last soldier
    [Fact]
    public void AShortSingleRankWheels()
    {
        Game.Start();
        var company = Game.Company("Company 2");
        // Keeping only four of Company 2's soldiers and forming column with K leaves a single
        // short rank, which must wheel without a logged exception to a heading between 5 and 180.
        foreach (var s in Game.Alive(company).Skip(4)) s.die();
        Game.Do("press 2", "press K", "wait 8", "press D", "wait 5");
        Assert.DoesNotContain(Host.log, l => l.StartsWith("Exception"));
        Assert.InRange(Heading(company), 5f, 180f);
    }

    // jobs 10 and 15: backward falls back, tiring the company; rest restores it; exhaustion costs morale
    [Fact]
    public void BackwardFallsBackAndTiresTheCompany()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        Vector3 at = company.transform.position;
        // Five seconds of falling back move the company more than 20 units back in z and bring its
        // energy down to between 92 and 95.
        Game.Do("press 3", "press S", "wait 5");
        Assert.True(company.isFallingBack);
        Assert.True(company.transform.position.z < at.z - 20);
        Assert.InRange(company.energy, 92f, 95f);
        Game.Do("wait 8");
        // After 13 s the fall back has ended, and three seconds of rest add about 3 energy,
        // compared with no decimals.
        Assert.False(company.isFallingBack);
        float energy = company.energy;
        Game.Do("wait 3");
        Assert.Equal(energy + 3, company.energy, 0);

        // With energy set to 0.5, falling back again empties it to 0 and morale drops to 90.
        Host.Set(company, "energy", 0.5f);
        Game.Do("press S", "wait 3");
        Assert.Equal(0f, company.energy);
        Assert.Equal(90f, company.morale, 0);
    }

    // job 11
    [Fact]
    public void EyesLeftAndRightTurnTheFormation()
    {
        Game.Start();
        var company = Game.Company("Company 3");
        var input = Game.Find<GeneralInput>("GeneralInput");
        Game.Do("press 3");
        // turnLeft from heading 0 ends at 270 with width 3 and depth 8 for Company 3's 22
        // soldiers; turnRight brings the heading back to 0 modulo 360.
        input.turnLeft();
        Game.Do("wait 6");
        Assert.Equal(270f, Heading(company), 1);
        Assert.Equal((3, 8), ((int)Host.Get(Game.Formation(company), "width"), (int)Host.Get(Game.Formation(company), "depth")));
        Assert.True(OffSpot(company) < 0.1f);
        input.turnRight();
        Game.Do("wait 6");
        Assert.Equal(0f, Heading(company) % 360, 1);
        Assert.True(OffSpot(company) < 0.1f);
    }

    // job 12
    [Fact]
    public void FormColumnLineAndUp()
    {
        Game.Start();
        var company = Game.Company("Company 2");
        var formation = Game.Formation(company);
        // K forms Company 2's 24 soldiers into a 5 by 5 column and formLine into 12 by 2, each
        // time with every soldier within 0.1 of his spot.
        Game.Do("press 2", "press K", "wait 8");
        Assert.Equal((5, 5), ((int)Host.Get(formation, "width"), (int)Host.Get(formation, "depth")));
        Assert.True(OffSpot(company) < 0.1f);
        Game.Find<GeneralInput>("GeneralInput").formLine();
        Game.Do("wait 10");
        Assert.Equal((12, 2), ((int)Host.Get(formation, "width"), (int)Host.Get(formation, "depth")));
        Assert.True(OffSpot(company) < 0.1f);
        var soldier = Game.Alive(company)[0];
        // A soldier pushed 3 units aside returns within 0.1 of his spot after U.
        soldier.transform.position += new Vector3(3, 0, 0);
        Game.Do("press U", "wait 4");
        Assert.True(OffSpot(company) < 0.1f);
    }

    // job 19
    [Fact]
    public void TheCameraFollowsOnTheGroundAndLooksWithinLimits()
    {
        Game.Start();
        var rig = Game.Find<CameraFollow>("CameraRig");
        var camera = rig.transform.GetChild(0);
        // The rig's first child holds the camera BattleControl renders with.
        Assert.Same(camera.GetComponent<Camera>(), BattleControl.renderingCamera);
        Game.Do("press 1", "press W", "wait 12");
        var company = Game.Company("Company 1");
        Vector3 at = rig.transform.position;
        // After 12 s of Company 1 marching, the rig must be within 6 units of the company and at
        // terrain height.
        Assert.True(Vector3.Distance(at, company.transform.position) < 6f);
        Assert.Equal(Scenes.TerrainHeight(at.x, at.z), at.y, 3);
        Game.Do("mouse 100 0");
        // A horizontal mouse move of 100 ends at 182 degrees yaw, and a huge vertical move is held
        // at 80 degrees pitch.
        Assert.Equal(182f, camera.rotation.eulerAngles.y, 1);
        Game.Do("mouse 0 -100000");
        Assert.Equal(80f, camera.rotation.eulerAngles.x, 1);
        // soldiers far away or behind the camera switch their constraints off, near ones keep them on
        var near = Game.Alive(company).OrderBy(s => Vector3.Distance(s.transform.position, camera.position)).First();
        var far = Game.Alive(Game.Company("Enemy 2"))[0];
        // After a tenth of a second the nearest living man of Company 1 has every behaviour in his
        // private "constraints" array enabled, and the first Enemy 2 soldier has all of them
        // disabled.
        Game.Do("wait 0.1");
        Assert.All((Behaviour[])Host.Get(near.GetComponent<redcoat_constraints>(), "constraints"), b => Assert.True(b.enabled));
        Assert.All((Behaviour[])Host.Get(far.GetComponent<redcoat_constraints>(), "constraints"), b => Assert.False(b.enabled));
    }
}
