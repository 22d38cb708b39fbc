/*
 * Walks the player into the maze's traps and checks their effects. Arrows kill at once until all
 * masks are gathered, falling bricks hurt or kill and can reset, a hazard hits on a cooldown and
 * is off under the Ghost mask, and the spikes and trap door cycle on a timer. Checks read the log
 * text gathered while walking, along with health, positions and animator trigger counts.
 */
using UnityEngine;
using Xunit;

public class TrapTests
{
    static bool Active(string name) => Game.Obj(name).activeSelf;

    /// <summary>Walks along x, then along z, and returns what was logged.</summary>
    static string WalkTo(float x, float z)
    {
        // The direction for each axis is chosen once. Each loop stops within 0.3 units or after
        // 600 steps, so an overshoot ends at the cap instead of turning back.
        string log = "", keys = x < Game.Pos("Player").x ? "A" : "D";
        for (int i = 0; i < 600 && Mathf.Abs(Game.Pos("Player").x - x) > 0.3f; i++) log += Game.Log(keys);
        keys = z < Game.Pos("Player").z ? "S" : "W";
        for (int i = 0; i < 600 && Mathf.Abs(Game.Pos("Player").z - z) > 0.3f; i++) log += Game.Log(keys);
        return log;
    }

    [Fact]
    public void ArrowTrapsAreDeadlyUntilAllMasksThenHidden()
    {
        Game.Maze();
        Game.Run("40");
        Assert.Equal(Color.red, Game.Get<Renderer>("TrapArrow1").material.color);
        Assert.True(Game.Get<BoxCollider>("TrapArrow1").isTrigger);
        // Game.Log("") runs first and then the walk, and the string joins both logs.
        Assert.Contains("INSTANT DEATH", Game.Log("") + WalkToArrowLog());
        Assert.Equal(0, Game.Health.GetCurrentHealth());
    }

    static string WalkToArrowLog()
    {
        string log = "";
        // Walks east until x reaches 6, then south until health is 0, each leg capped at 300
        // steps.
        for (int i = 0; i < 300 && Game.Pos("Player").x < 6f; i++) log += Game.Log("D");
        for (int i = 0; i < 300 && Game.Health.GetCurrentHealth() > 0; i++) log += Game.Log("S");
        return log;
    }

    [Fact]
    public void TheControllersArrowKillsToo()
    {
        Game.Maze();
        Game.Run("40");
        WalkTo(10f, 0f);
        // From (10, 0), 60 steps south walk into the controller's arrow.
        Assert.Contains("Arrow hit player - INSTANT DEATH", Game.Log("60 S"));
        Assert.Equal(0, Game.Health.GetCurrentHealth());
    }

    [Fact]
    public void AfterAllMasksTheArrowsAreHiddenAndSafe()
    {
        Game.Maze();
        Game.Run("40");
        Game.Run("T");
        // One more step lets the all-masks change reach the traps.
        Game.Run("");
        Assert.False(Active("TrapArrow1"));
        Assert.False(Active("ControllerArrow1"));
        Assert.Equal(Color.green, Game.Get<Renderer>("TrapArrow1").material.color);

        // After all masks, touching either kind of arrow directly leaves health at 80, so neither
        // call kills.
        Game.Get<ArrowTrap>("ArrowTrap").OnPlayerTouchArrow(Game.Health);
        Assert.Equal(80, Game.Health.GetCurrentHealth());
        Game.Get<ArrowTrapController>("ArrowTrapController").OnPlayerTouchArrow(Game.Obj("Player"));
        Assert.Equal(80, Game.Health.GetCurrentHealth());
    }

    [Fact]
    public void FallingBricksShakeDropAndHurtThePlayer()
    {
        Game.Maze();
        var effects = Game.Get<AudioSource>("Effects");
        Vector3 start = Game.Pos("Brick2");
        // Ending at (-8, -6) puts the player under the bricks, and 60 more steps let them land.
        string log = WalkTo(-8f, -6f) + Game.Log("60");
        Assert.Contains("Trap triggered", log);
        Assert.Contains("Brick hit player", log);
        // Here the bricks hurt without killing, so health ends between 60 and 90.
        Assert.InRange(Game.Health.GetCurrentHealth(), 60, 90);
        Assert.True(Game.Get<Rigidbody>("Brick2").angularVelocity.magnitude > 0f);
        Assert.DoesNotContain("FallingBricks", effects.PlayedOneShots);

        // The bricks come to rest on the floor or the player; the sound follows 2 s after the drop.
        Game.Run("180");
        // After 180 more steps the bricks lie low and the brick sound has played.
        Assert.True(Game.Pos("Brick3").y < 0.5f);
        Assert.True(Game.Pos("Brick2").y < start.y - 1f);
        Assert.Contains("FallingBricks", effects.PlayedOneShots);

        // Bricks that fell beside the player lie harmless on the floor.
        Game.Maze();
        Assert.Contains("Trap triggered", WalkTo(-8f, -3.5f));
        Game.Run("180");
        Assert.True(Game.Pos("Brick2").y < 0.5f);
        // 60 steps south cross the fallen bricks' row and carry the player below z -5 unhurt.
        Assert.DoesNotContain("Brick hit player", Game.Log("60 S"));
        Assert.True(Game.Pos("Player").z < -5f);
        Assert.Equal(100, Game.Health.GetCurrentHealth());
    }

    [Fact]
    public void BricksCanKillAtOnceOrResetToTheirPlaces()
    {
        // Starts play and loads scene 1 by hand so the trap's fields are set before the first
        // step, and Set returns the component so calls can be chained.
        Play.Start();
        Host.LoadScene(1);
        Game.Get<FallingBrickTrap>("FallingBrickTrap").Set("instantKill", true).Set("canReset", true);
        Vector3 start = Game.Pos("Brick1");
        Game.Run("40");
        WalkTo(-8f, -6f);
        Game.Run("60");
        Assert.Equal(0, Game.Health.GetCurrentHealth());
        Assert.NotEqual(start, Game.Pos("Brick1"));
        // Time stops at the restart screen; Resume lets the reset come.
        Game.Run("90");
        Game.Run("click Resume");
        bool reset = false;
        for (int i = 0; i < 400 && !reset; i++) reset = Game.Log("").Contains("Resetting trap");
        Assert.True(reset);
        // The reset puts Brick1 back exactly where it started and makes it kinematic again.
        Assert.Equal(start, Game.Pos("Brick1"));
        Assert.True(Game.Get<Rigidbody>("Brick1").isKinematic);
    }

    [Fact]
    public void HazardDamagesOncePerCooldownAndNotUnderTheGhostMask()
    {
        Game.Maze();
        Game.Run("40");
        WalkTo(-4f, -2.5f);
        // The first hit takes 10 (100 to 90), 30 steps later health is still 90, and 35 steps
        // after that it is 80, so the cooldown ends between those counts.
        Assert.Equal(90, Game.Health.GetCurrentHealth());
        Game.Run("30");
        Assert.Equal(90, Game.Health.GetCurrentHealth());
        Game.Run("35");
        Assert.Equal(80, Game.Health.GetCurrentHealth());
        // 80 / 100 = 0.8, compared to three decimal places.
        Assert.Equal(0.8f, Game.Get<UnityEngine.UI.Slider>("HealthBar").value, 3);
    }

    [Fact]
    public void TheGhostMaskTurnsTheHazardOff()
    {
        Game.Maze();
        Game.Run("40");
        // The walk to (-10, 3) comes before the mask switch, and the switch there yields the Ghost
        // mask.
        WalkTo(-10f, 3f);
        Game.Run("click NextMask");
        Assert.Equal(MaskType.Ghost, MaskManager.Instance.CurrentMask);
        WalkTo(-4f, -2.5f);
        // 120 steps on the hazard under the Ghost mask leave health at 100.
        Game.Run("120");
        Assert.Equal(100, Game.Health.GetCurrentHealth());
    }

    [Fact]
    public void SpikeTrapAndTrapDoorOpenAndCloseEveryTwoSeconds()
    {
        Game.Maze();
        var spikes = Game.Get<Animator>("SpikeTrap");
        var door = Game.Get<Animator>("TrapDoor");
        // Right after loading, the spikes have opened once and not yet closed.
        Assert.Equal(1, spikes.Triggers("open"));
        Assert.Equal(0, spikes.Triggers("close"));
        // Taking two seconds as 120 steps, opens fall at 0, 240, 480 and 720 and closes at 120,
        // 360 and 600. By step 245 the spikes have opened twice, and by step 745 the door shows 4
        // opens and 3 closes.
        Game.Run("125");
        Assert.Equal(1, door.Triggers("close"));
        Game.Run("120");
        Assert.Equal(2, spikes.Triggers("open"));
        Game.Run("500");
        Assert.Equal(4, door.Triggers("open"));
        Assert.Equal(3, door.Triggers("close"));
    }
}
