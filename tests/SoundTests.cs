/*
 * Plays through the start of the maze with held keys and checks the audio. The running loop
 * follows the Shift key, one-shot effects are recorded in order, the enemy walking loop starts
 * under the Nightmare mask, and death silences each source checked.
 */
using UnityEngine;
using Xunit;

public class SoundTests
{
    [Fact]
    public void SoundPlaysForTheGameAndStopsOnDeath()
    {
        Game.Maze();
        var effects = Game.Get<AudioSource>("Effects");
        var running = Game.Get<AudioSource>("RunningLoop");
        var walking = Game.Get<AudioSource>("EnemyWalkingLoop");

        // WalkUntil holds the keys until the condition is met, and Mask1 turning inactive marks it
        // as collected.
        Game.WalkUntil("W LeftShift", () => !Game.Obj("Mask1").activeSelf);
        Assert.True(running.isPlaying);
        Game.WalkUntil("A", () => Game.Pos("Player").x < -9.5f);
        // A destroyed Unity object compares equal to null, so this walks until GhostFragment1 is
        // gone, and with Shift no longer held the running loop stops.
        Game.WalkUntil("S", () => Game.Obj("GhostFragment1") == null);
        Assert.False(running.isPlaying);
        Game.Run("130");
        // Comparing the arrays checks both which sounds played and their order.
        Assert.Equal(new[] { "MaskCollect", "CageOpen", "MonsterRoar" }, effects.PlayedOneShots);

        // Enemies are heard walking under the Nightmare mask.
        Game.Run("click NextMask");
        Game.Run("click NextMask");
        Assert.Equal(DifficultyMask.Nightmare, MaskManager.Instance.CurrentMask);
        Game.Run("T");
        // Waits up to 1200 steps for an enemy to start walking.
        Assert.True(Game.Until(() => walking.isPlaying, 1200));

        Game.Health.InstantDeath();
        Assert.False(walking.isPlaying);
        Assert.False(effects.isPlaying);
    }
}
