/*
 * Drives a freshly loaded Maze scene through Game step by step and checks player health, death,
 * the restart, game-over and victory screens, and the billboard health bars. Each test feeds keys,
 * clicks or step counts to Game.Run, then reads component state, time scale, cursor, audio and
 * animator trigger counts. Delays are pinned with pairs of step counts: after the first count the
 * screen is still hidden, and after the second it shows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// Reads activeSelf, so a screen counts as shown when its own object is on, whatever its
    /// parents are.
    /// </summary>
    static bool Active(string name) => Game.Obj(name).activeSelf;

    /// <summary>The maze, past the first half second in which no damage lands.</summary>
    static void Maze()
    {
        Game.Maze();
        Game.Run("40");
    }

    [Fact]
    public void PlayerHealthDeathRunsTheWholeSequence()
    {
        Maze();
        bool died = false;
        // Subscribed before the kill, so the assertion below shows OnDeath firing inside the
        // InstantDeath call itself.
        Game.Health.OnDeath += () => died = true;
        // Shift plus W for 30 steps starts the running loop, so the test can then see death stop
        // it.
        Game.Run("30 LeftShift W");
        Assert.True(Game.Get<AudioSource>("RunningLoop").isPlaying);

        Game.Health.InstantDeath();
        Assert.True(died);
        Assert.Equal(0f, Game.Get<Slider>("HealthBar").value);
        var animator = Game.Get<Animator>("Player");
        Assert.True((bool)animator.Parameter("IsDead"));
        // Triggers counts how often Death was set, and exactly one means the death sequence ran
        // once.
        Assert.Equal(1, animator.Triggers("Death"));
        Assert.False(Game.Get<ThirdPersonController>("Player").enabled);
        Assert.False(Game.Get<AudioSource>("RunningLoop").isPlaying);
        Assert.True(Game.Get<ThirdPersonCamera>("Main Camera").Get<bool>("isDeathCameraActive"));

        // The restart screen waits 2 s of real time for the death animation.
        Game.Run("110");
        // 110 steps fall short of the 2 s wait and 125 pass it, so the delay lies between those
        // counts.
        Assert.False(Active("RestartScreen"));
        Game.Run("15");
        Assert.True(Active("RestartScreen"));
        Assert.False(Active("GameplayUI"));
    }

    [Fact]
    public void DamageHasACooldownAndHealthStaysWithinItsRange()
    {
        Maze();
        var health = Game.Health;
        health.TakeDamage(10);
        // The second hit falls inside the cooldown, so health drops only once, from 100 to 90.
        health.TakeDamage(10);
        Assert.Equal(90, health.GetCurrentHealth());
        // Health is still 90 after 29 more steps, and two more (31 in all) let the next hit land
        // at 80, so the cooldown ends between those counts.
        Game.Run("29");
        health.TakeDamage(10);
        Assert.Equal(90, health.GetCurrentHealth());
        Game.Run("2");
        health.TakeDamage(10);
        Assert.Equal(80, health.GetCurrentHealth());

        // Healing clamps at the 100 maximum, and the lethal hit below clamps at 0.
        health.Heal(500);
        Assert.Equal(100, health.GetCurrentHealth());
        // 31 steps clear the cooldown first, so the 500 damage really lands.
        Game.Run("31");
        health.TakeDamage(500);
        Assert.Equal(0, health.GetCurrentHealth());
        Assert.Equal(1, Game.Get<Animator>("Player").Triggers("Death"));
        // A hit after death, with the cooldown past, must not fire Death again, so the count stays
        // at 1.
        Game.Run("31");
        health.TakeDamage(10);
        Assert.Equal(1, Game.Get<Animator>("Player").Triggers("Death"));
    }

    [Fact]
    public void HudRestartScreenButtonsWork()
    {
        Maze();
        Game.Health.TakeDamage(25);
        // The bar shows health as a fraction of 100: 75 / 100 = 0.75.
        Assert.Equal(0.75f, Game.Get<Slider>("HealthBar").value);
        // The T key fills the mask count to 3/3 here, and after the restart it reads 0/3 again.
        Game.Run("T");
        Assert.Equal("Masks: 3/3", Game.Get<TextMeshProUGUI>("MaskText").text);

        Game.Health.InstantDeath();
        Game.Run("130");
        Assert.True(Active("RestartScreen"));
        // While the restart screen is up, time is frozen and the cursor is unlocked, and Resume
        // sets timeScale back to 1.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Game.Run("click Resume");
        Assert.False(Active("RestartScreen"));
        Assert.True(Active("GameplayUI"));
        Assert.Equal(1f, Time.timeScale);

        // Shown directly, without a death, so the Restart button is tested on its own.
        CanvasManager.Instance.ShowRestartScreen();
        Game.Run("click Restart");
        // One extra empty step lets the reloaded scene come up before it is inspected.
        Game.Run("");
        Assert.Equal("Maze", SceneManager.GetActiveScene().name);
        Assert.Equal(100, Game.Health.GetCurrentHealth());
        Assert.Equal("Masks: 0/3", Game.Get<TextMeshProUGUI>("MaskText").text);
        Assert.False(Active("RestartScreen"));

        Game.Health.InstantDeath();
        Game.Run("130");
        Game.Run("click Quit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void TheRestartScreenIsSkippedAfterVictory()
    {
        Maze();
        // With victory already triggered, the death only logs that the restart screen is skipped,
        // and the screen stays hidden through 130 steps.
        VictoryScreen.TriggerVictory();
        Game.Health.InstantDeath();
        Assert.Contains("skipping restart screen", Game.Log("130"));
        Assert.False(Active("RestartScreen"));
    }

    [Fact]
    public void GameOverScreenShowsAfterDeathAndItsButtonsWork()
    {
        Maze();
        Game.Health.InstantDeath();
        // The panel appears between 55 and 65 steps after death.
        Game.Run("55");
        Assert.False(Active("GameOverPanel"));
        Game.Run("10");
        Assert.True(Active("GameOverPanel"));
        Assert.Equal("GAME OVER", Game.Get<TextMeshProUGUI>("GameOverText").text);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Cursor.visible);

        Game.Run("click GameOverRestart");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(100, Game.Health.GetCurrentHealth());
        Assert.False(Active("GameOverPanel"));

        // TriggerGameOver shows it too; Quit quits.
        GameOverScreen.TriggerGameOver();
        // The panel shows within 65 steps of TriggerGameOver, the same as after a death.
        Game.Run("65");
        Assert.True(Active("GameOverPanel"));
        Game.Run("click GameOverQuit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void VictoryAfterTheBossFallsStopsTheGame()
    {
        Maze();
        Game.Run("T");
        Game.Run("click NextMask");
        // The running loop is playing before victory, so the checks below can see victory stop it.
        Game.Run("30 LeftShift S");
        Assert.True(Game.Get<AudioSource>("RunningLoop").isPlaying);

        // The plain enemy alone is not every enemy; the boss is victory at once.
        Game.Get<EnemyAI>("Enemy").Die();
        Assert.False(VictoryScreen.IsVictoryTriggered());
        // Three points of damage bring the boss down, and victory is set within this same call.
        Game.Get<EnemyHealth>("Boss").TakeDamage(3);
        Assert.True(VictoryScreen.IsVictoryTriggered());
        Assert.False(Game.Get<AudioSource>("RunningLoop").isPlaying);
        Assert.False(Game.Get<ThirdPersonController>("Player").enabled);
        // Victory turns off movement and the mask ability and switches the camera to its death
        // view, the same as death does.
        Assert.False(Game.Get<InvisibleMaskAbility>("Player").enabled);
        Assert.True(Game.Get<ThirdPersonCamera>("Main Camera").Get<bool>("isDeathCameraActive"));

        // The victory panel waits between 290 and 305 steps.
        Game.Run("290");
        Assert.False(Active("VictoryPanel"));
        Game.Run("15");
        Assert.True(Active("VictoryPanel"));
        Assert.Equal("VICTORY!", Game.Get<TextMeshProUGUI>("VictoryText").text);
        Assert.Equal(0f, Time.timeScale);

        Game.Run("click VictoryRestart");
        // Restart clears the static victory flag and reloads the scene, which brings the Boss
        // back.
        Assert.False(VictoryScreen.IsVictoryTriggered());
        Assert.Equal(1f, Time.timeScale);
        Assert.NotNull(Game.Obj("Boss"));

        VictoryScreen.TriggerVictory();
        Game.Run("305");
        Assert.True(Active("VictoryPanel"));
        Game.Run("click VictoryQuit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void KillingEveryEnemyIsVictoryToo()
    {
        Maze();
        // Clearing isBoss makes the boss an ordinary enemy, so victory here can come only from
        // every enemy being dead.
        Game.Get<EnemyAI>("Boss").Set("isBoss", false);
        Game.Get<EnemyAI>("Enemy").Die();
        Game.Get<EnemyAI>("Boss").Die();
        Assert.True(VictoryScreen.IsVictoryTriggered());
    }

    [Fact]
    public void BillboardHealthBarsFaceTheMainCamera()
    {
        Maze();
        foreach (string name in new[] { "EnemyHealthCanvas", "BossHealthCanvas" })
        {
            Transform canvas = Game.Obj(name).transform;
            // This is the direction from the camera to the canvas, and a forward within 1° of it
            // means the canvas faces along the camera's line of sight.
            Vector3 away = canvas.position - Game.Pos("Main Camera");
            Assert.True(Vector3.Angle(canvas.forward, away) < 1f);
        }
    }
}
