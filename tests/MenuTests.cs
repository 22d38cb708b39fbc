using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

public class MenuTests
{
    static float CameraZ => Game.Pos("Main Camera").z;

    [Fact]
    public void IntroVideoThenCinematicZoom()
    {
        Game.Menu();
        Game.Run("60");
        Assert.True(Game.Get<VideoPlayer>("IntroVideo").isPlaying);
        Assert.Equal(-10f, CameraZ, 3);
        Assert.False(Game.Obj("Menu").activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // The 3 s clip ends, the video is hidden and the camera moves in.
        Game.Run("180");
        Assert.False(Game.Obj("IntroVideo").activeSelf);
        Assert.False(Game.Obj("VideoDisplay").activeSelf);
        Assert.True(CameraZ > -10f);

        // The menu pops up at half the zoom, grows to full size, and then frees the cursor.
        Assert.True(Game.Until(() => Game.Obj("Menu").activeSelf));
        Assert.True(CameraZ >= -10f + 0.5f * 6.72f - 0.01f);
        Assert.True(Game.Obj("Menu").transform.localScale.x < 1f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Game.Run("40");
        Assert.Equal(1f, Game.Obj("Menu").transform.localScale.x);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Game.Run("900");
        Assert.Equal(-3.28f, CameraZ, 3);
    }

    [Fact]
    public void ABrokenVideoStartsTheZoomAtOnce()
    {
        Game.Menu();
        Game.Get<VideoPlayer>("IntroVideo").clip = null;
        Game.Run("10");
        Assert.True(CameraZ > -10f);
        Assert.False(Game.Obj("VideoDisplay").activeSelf);
    }

    [Fact]
    public void WithoutARawImageTheVideoPlaysOnTheCamera()
    {
        Game.Menu();
        Game.Get<AutoCameraZoom>("Main Camera").videoDisplay = null;
        Game.Run("");
        var video = Game.Get<VideoPlayer>("IntroVideo");
        Assert.Equal(VideoRenderMode.CameraBackPlane, video.renderMode);
        Assert.Same(Game.Get<Camera>("Main Camera"), video.targetCamera);
        Game.Run("5");
        Assert.True(video.isPlaying);
    }

    [Fact]
    public void MenuMusicStartsWhenTheIntroEnds()
    {
        Game.Menu();
        var music = Game.Get<AudioSource>("Music");
        Game.Run("170");
        Assert.False(music.isPlaying);
        Game.Run("20");
        Assert.True(music.isPlaying);
    }

    /// <summary>Until the menu's buttons are on screen, while the intro zoom still moves the camera.</summary>
    static void WaitForMenu()
    {
        Game.Menu();
        Game.Run(""); // Start hides the menu
        Assert.True(Game.Until(() => Game.Obj("Menu").activeSelf));
    }

    [Fact]
    public void PlayLoadsTheMazeAndExitQuits()
    {
        WaitForMenu();
        Game.Run("click Play");
        Assert.Equal("Maze", SceneManager.GetActiveScene().name);
        Assert.NotNull(Game.Obj("Player"));

        WaitForMenu();
        Game.Run("click Exit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void ZoomAndLoadLerpsTheCameraThenLoadsTheMaze()
    {
        WaitForMenu();
        float start = CameraZ;
        Game.Run("click Zoom");
        Game.Run("30");
        float once = CameraZ;

        // A second click while the zoom runs starts no second transition.
        WaitForMenu();
        Game.Run("click Zoom");
        Game.Run("click Zoom");
        Game.Run("29");
        Assert.Equal(once, CameraZ, 4);
        // The Lerp alone moves the camera: 31 steps of moveSpeed 2 at 60 frames a second toward -5.
        Assert.Equal(-5f + (start + 5f) * System.MathF.Pow(1f - 2f / 60f, 31), once, 3);

        Assert.True(Game.Until(() => SceneManager.GetActiveScene().name == "Maze"));
    }

    [Fact]
    public void FramePacingTurnsVSyncOffAndCapsAt60()
    {
        Game.Menu();
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(60, Application.targetFrameRate);
    }
}
