/*
 * Checks the player controller in a fresh maze: walking and sprinting speed through the animator's
 * Speed parameter, the running sound, jumping and landing through IsGrounded and the Jump trigger,
 * and movement turned by the camera's yaw.
 */
using UnityEngine;
using Xunit;

public class PlayerTests
{
    static Vector3 Player => Game.Pos("Player");
    static Animator Anim => Game.Get<Animator>("Player");

    [Fact]
    public void PlayerMovementWalksAndJumps()
    {
        Game.Maze();
        Game.Run("60 W");
        Assert.True(Player.z > 2f && Mathf.Abs(Player.x) < 0.01f);
        // Walking sets Speed to 0.5; sprinting with LeftShift sets it to 1 and plays the running
        // loop.
        Assert.Equal(0.5f, (float)Anim.Parameter("Speed"));
        Assert.True((bool)Anim.Parameter("IsGrounded"));

        Game.Run("30");
        Game.Run("Space");
        // 15 frames after Space the player is over 1 m up, and 60 frames later it is back near y =
        // 0 and grounded.
        Game.Run("15");
        Assert.True(Player.y > 1f);
        Assert.False((bool)Anim.Parameter("IsGrounded"));
        Assert.Equal(1, Anim.Triggers("Jump"));
        Game.Run("60");
        Assert.True(Mathf.Abs(Player.y) < 0.05f);
        Assert.True((bool)Anim.Parameter("IsGrounded"));
    }

    [Fact]
    public void SprintIsFasterAndRunsTheRunningSound()
    {
        Game.Maze();
        var running = Game.Get<AudioSource>("RunningLoop");
        Game.Run("60 W LeftShift");
        Assert.True(Player.z > 4f);
        Assert.Equal(1f, (float)Anim.Parameter("Speed"));
        Assert.True(running.isPlaying);
        Game.Run("30 W");
        Assert.False(running.isPlaying);
    }

    [Fact]
    public void JumpOnlyWhenGrounded()
    {
        Game.Maze();
        Game.Run("Space");
        float top = 0f;
        for (int i = 0; i < 40; i++)
        {
            // Space again in the air, pressed anew each time.
            Game.Run(i % 2 == 0 ? "Space" : "");
            // The highest point over the 40 frames would catch any extra lift from a second jump.
            top = Mathf.Max(top, Player.y);
        }
        // One jump of height 1.5, not a second one from the air.
        Assert.True(top > 1.3f && top < 1.6f);
    }

    [Fact]
    public void MovementIsRelativeToTheCamera()
    {
        Game.Maze();
        // Orbit the camera a quarter turn to the right, then walk forward.
        Game.Run("18 look:6,0");
        Game.Run("30");
        Assert.Equal(90f, Game.Obj("Main Camera").transform.eulerAngles.y, 0);
        Game.Run("60 W");
        // After the 90-degree turn, W moves the player along +x with little drift in z.
        Assert.True(Player.x > 1.5f && Mathf.Abs(Player.z) < 0.5f);
    }
}
