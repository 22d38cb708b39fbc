/*
 * Drives the enemy and boss AI through a fresh maze, reading each one's currentState to follow its
 * state machine. T collects every mask, which wakes the enemies, B turns the player invisible, and
 * direct TakeDamage calls wound or kill them. Waits bounded by frame counts let patrols, chases,
 * attacks, searches and retreats play out.
 */
using UnityEngine;
using Xunit;

public class EnemyTests
{
    static EnemyState State(string enemy) => Game.Get<EnemyAI>(enemy).Get<EnemyState>("currentState");
    /// <summary>
    /// Only Chase, Flank and Attack count as pursuing the player; every other state reads as not
    /// hunting.
    /// </summary>
    static bool Hunting(string enemy) => State(enemy) == EnemyState.Chase || State(enemy) == EnemyState.Flank || State(enemy) == EnemyState.Attack;

    [Fact]
    public void EnemyAiWakesAtTheThirdMaskThenChasesAndAttacks()
    {
        Game.Maze();
        Vector3 start = Game.Pos("Enemy");
        // 300 frames with the masks uncollected leave the enemy idle and in place.
        Game.Run("300");
        Assert.Equal(start, Game.Pos("Enemy"));
        Assert.Equal(EnemyState.Idle, State("Enemy"));

        // Facing the start 9.5 m away, it spots the player as soon as it wakes.
        Game.Run("T");
        Game.Run("");
        Assert.True(Hunting("Enemy"));
        var animator = Game.Get<Animator>("Enemy");
        // Allows up to 600 frames for the first swing, which must come within 2 m of the player
        // and before any damage.
        Assert.True(Game.Until(() => animator.Triggers("Attack") > 0, 600));
        Assert.Equal(EnemyState.Attack, State("Enemy"));
        Assert.True(Vector3.Distance(Game.Pos("Enemy"), Game.Pos("Player")) <= 2f);
        Assert.Equal(100, Game.Health.GetCurrentHealth());
        // The blow lands at mid-swing.
        Game.Run("31");
        // One blow costs the player 10 of 100 health.
        Assert.Equal(90, Game.Health.GetCurrentHealth());

        // Killed while winding up the next blow, it lands no more.
        Assert.True(Game.Until(() => animator.Triggers("Attack") > 1, 600));
        // 5 damage empties all 5 hit points during the wind-up, and the swing then deals nothing.
        Game.Get<EnemyHealth>("Enemy").TakeDamage(5);
        Game.Run("31");
        Assert.Equal(90, Game.Health.GetCurrentHealth());
    }

    [Fact]
    public void AFlankingEnemyRunsThenClosesInAndAttacks()
    {
        Game.Maze();
        Game.Run("T");
        Game.Run("");
        // Forcing Flank after the enemy wakes checks that the state holds while the enemy runs
        // (Speed above 0.5) and later turns into Attack.
        Game.Get<EnemyAI>("Enemy").Set("currentState", EnemyState.Flank);
        Game.Run("30");
        Assert.Equal(EnemyState.Flank, State("Enemy"));
        Assert.True((float)Game.Get<Animator>("Enemy").Parameter("Speed") > 0.5f);
        Assert.True(Game.Until(() => State("Enemy") == EnemyState.Attack, 600));
    }

    [Fact]
    public void SightNeedsRangeFieldOfViewAndAVisiblePlayer()
    {
        // Out of range: 11 m away.
        Game.Maze();
        Game.WalkUntil("S", () => Game.Pos("Player").z < -1.5f);
        Game.Run("T");
        Game.Run("10");
        Assert.Equal(EnemyState.Patrol, State("Enemy"));

        // In range, but behind the enemy.
        Play.Start();
        // The scene is loaded without running a frame, so the enemy's turn to face +z is in place
        // from its first frame.
        Host.LoadScene(1);
        Game.Obj("Enemy").transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        Game.Run("40");
        Game.Run("T");
        Game.Run("10");
        Assert.Equal(EnemyState.Patrol, State("Enemy"));

        // In range and in view, but invisible.
        Game.Maze();
        Game.WalkUntil("S", () => Game.Pos("Player").z < -1.5f);
        Game.Run("T");
        Game.Run("B");
        Assert.True(Game.Get<InvisibleMaskAbility>("Player").IsInvisible());
        // Walking north toward the enemy while invisible, then standing still, never sets off a
        // hunt.
        Game.Run("30 W");
        Game.Run("30");
        Assert.False(Hunting("Enemy"));
    }

    [Fact]
    public void ALostPlayerIsSearchedForThenForgotten()
    {
        Game.Maze();
        Game.Run("T");
        Game.Run("");
        Assert.True(Hunting("Enemy"));
        Game.Run("B");
        // Turning invisible mid-chase drops the enemy to Alert at once, then to Investigate within
        // 600 frames and to Patrol within 200 more.
        Assert.Equal(EnemyState.Alert, State("Enemy"));
        Assert.True(Game.Until(() => State("Enemy") == EnemyState.Investigate, 600));
        Assert.True(Game.Until(() => State("Enemy") == EnemyState.Patrol, 200));

        // Lost in the middle of an attack, the player is still searched for.
        Game.Maze();
        Game.Run("T");
        Game.Run("");
        Assert.True(Game.Until(() => State("Enemy") == EnemyState.Attack, 600));
        Game.Run("B");
        Assert.True(Game.Until(() => State("Enemy") == EnemyState.Investigate, 600));
    }

    [Fact]
    public void AWoundedEnemyRetreatsAndCallsForHelp()
    {
        Game.Maze();
        Game.Run("T");
        Game.Run("");
        // 4 damage leaves 1 of 5 hit points, and within two frames the enemy retreats and calls
        // the boss.
        Game.Get<EnemyHealth>("Enemy").TakeDamage(4);
        string log = Game.Log("2");
        Assert.Equal(EnemyState.Retreat, State("Enemy"));
        Assert.Contains("Boss: Heard ally's call for help!", log);
        Assert.Equal(EnemyState.Investigate, State("Boss"));
        float before = Vector3.Distance(Game.Pos("Enemy"), Game.Pos("Player"));
        float bossBefore = Vector3.Distance(Game.Pos("Boss"), Game.Pos("Player"));
        // After 30 frames the enemy should be farther from the player and running.
        Game.Run("30");
        Assert.True(Vector3.Distance(Game.Pos("Enemy"), Game.Pos("Player")) > before);
        Assert.True((float)Game.Get<Animator>("Enemy").Parameter("Speed") > 0.5f);
        // The called ally heads for the threat.
        Assert.True(Vector3.Distance(Game.Pos("Boss"), Game.Pos("Player")) < bossBefore - 0.5f);

        // Wounded in the middle of an attack, it flees too.
        Game.Maze();
        Game.Run("T");
        Game.Run("");
        Assert.True(Game.Until(() => State("Enemy") == EnemyState.Attack, 600));
        Game.Get<EnemyHealth>("Enemy").TakeDamage(4);
        before = Vector3.Distance(Game.Pos("Enemy"), Game.Pos("Player"));
        Game.Run("30");
        Assert.Equal(EnemyState.Retreat, State("Enemy"));
        // Hit mid-attack, the enemy still retreats, gaining over 1 m in 30 frames.
        Assert.True(Vector3.Distance(Game.Pos("Enemy"), Game.Pos("Player")) > before + 1f);
    }

    [Fact]
    public void AnIdleEnemyWandersAndYawns()
    {
        Game.Maze();
        // With the enemy disabled only the boss moves, and 600 frames after waking it has left its
        // start.
        Game.Obj("Enemy").SetActive(false);
        Vector3 start = Game.Pos("Boss");
        Game.Run("T");
        Game.Run("600");
        Assert.NotEqual(start, Game.Pos("Boss"));
        // Standing still between wander points, it yawns at a random moment.
        Assert.True(Game.Until(() => Game.Get<Animator>("Boss").Triggers("Yawn") > 0, 3600));
        Assert.True(Game.Get<UnityEngine.AI.NavMeshAgent>("Boss").isStopped);
    }
}
