using UnityEngine;
using Xunit;

public class CameraTests
{
    static Transform Cam => Game.Obj("Main Camera").transform;
    static float Distance => Vector3.Distance(Cam.position, Game.Pos("Player") + new Vector3(0f, 1.6f, 0f));

    [Fact]
    public void ThirdPersonCameraOrbitsAndZooms()
    {
        Game.Maze();
        Game.Run("30");
        Assert.Equal(5f, Distance, 1);

        // The mouse orbits the camera around the player's head, facing it.
        Game.Run("18 look:6,0");
        Game.Run("60");
        Assert.Equal(-5f, Cam.position.x, 1);
        Assert.Equal(90f, Cam.eulerAngles.y, 0);

        // The wheel zooms, clamped to 2..8.
        Game.Run("wheel:-10");
        Game.Run("120");
        Assert.Equal(8f, Distance, 1);
        Game.Run("wheel:10");
        Game.Run("120");
        Assert.Equal(2f, Distance, 1);
    }

    [Fact]
    public void PitchIsClampedTo65Degrees()
    {
        Game.Maze();
        Game.Run("60 look:0,-20");
        Game.Run("30");
        Assert.Equal(65f, Cam.eulerAngles.x, 0);
        Game.Run("60 look:0,20");
        Game.Run("30");
        Assert.Equal(330f, Cam.eulerAngles.x, 0);
    }

    [Fact]
    public void CameraPullsInWhenAWallIsBehindThePlayer()
    {
        Game.Maze();
        // Walk south toward the wall at z = -7; the camera stays north of it.
        Game.Run("70 S");
        Game.Run("30");
        Assert.True(Game.Pos("Player").z < -3f);
        Assert.True(Cam.position.z > -7f);
        Assert.True(Distance < 4f);
    }
}
