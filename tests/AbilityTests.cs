/*
 * Exercises the invisibility ability through scripted input lines, in a fresh maze each time. B
 * toggles invisibility, T first collects every mask so the ability is unlocked, and bare frame
 * counts let its timers run. The tests check the hidden player body, the three-use label and its
 * colour, the cooldown panel, and healing while invisible.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class AbilityTests
{
    static InvisibleMaskAbility Invisible => Game.Get<InvisibleMaskAbility>("Player");
    static bool Active(string name) => Game.Obj(name).activeSelf;
    static TextMeshProUGUI Uses => Game.Get<TextMeshProUGUI>("UsesText");

    [Fact]
    public void InvisibilityTogglesWithBThenCoolsDown()
    {
        Game.Maze();
        Assert.Contains("Invisible Mask LOCKED", Game.Log("B"));
        Assert.False(Invisible.IsInvisible());

        Game.Run("T");
        Game.Run("B");
        Assert.True(InvisibleMaskAbility.IsPlayerInvisible());
        Assert.False(Active("PlayerBody"));
        Assert.Equal("2", Uses.text);

        // The empty frame releases B, so the next B is a fresh press that ends invisibility and
        // starts the cooldown.
        Game.Run("");
        Game.Run("B");
        Assert.False(Invisible.IsInvisible());
        Assert.True(Active("PlayerBody"));
        Assert.True(Invisible.IsOnCooldown());
        Assert.True(Active("CooldownPanel") && Active("CooldownSlider"));

        Game.Run("");
        Assert.Contains("Cooldown", Game.Log("B"));
        Assert.False(Invisible.IsInvisible());
        // The cooldown spans about 900 frames, 15 s at 60 frames a second, so roughly 450 frames
        // in its progress reads about one half.
        Game.Run("450");
        Assert.Equal(0.5f, Invisible.GetCooldownProgress(), 1);
        Game.Run("450");
        Assert.False(Invisible.IsOnCooldown());
        Assert.False(Active("CooldownPanel"));
    }

    [Fact]
    public void InvisibilityEndsAfterItsDurationAndHealsUpToItsCap()
    {
        Game.Maze();
        Game.Run("30");
        // From full health of 100, 80 damage leaves 20, and the capped 50 of healing raises that
        // to 70.
        Game.Health.TakeDamage(80);
        Game.Run("T");
        Game.Run("B");
        // 590 frames is just under the 10 s duration, and 15 more carry it just past.
        Game.Run("590");
        Assert.True(Invisible.IsInvisible());
        Game.Run("15");
        Assert.False(Invisible.IsInvisible());
        Assert.True(Invisible.IsOnCooldown());
        // 5 a second for 10 s, capped at 50, applied in whole points.
        Assert.InRange(Game.Health.GetCurrentHealth(), 69, 70);
    }

    [Fact]
    public void UsesRunOutColourTheTextAndReset()
    {
        Game.Maze();
        // No enemy about to end the game during the long cooldowns.
        Game.Obj("Enemy").SetActive(false);
        Game.Obj("Boss").SetActive(false);
        Game.Run("T");
        Assert.Equal(Color.white, Uses.color);
        for (int use = 0; use < 3; use++)
        {
            Game.Run("B");
            Game.Run("");
            Game.Run("B");
            if (use == 1) Assert.Equal(Color.yellow, Uses.color);
            // 905 frames outlasts the 900-frame cooldown, so the next B in the loop is accepted.
            Game.Run("905");
        }
        Assert.Equal("0", Uses.text);
        Assert.Equal(Color.red, Uses.color);
        Assert.Contains("No uses remaining", Game.Log("B"));
        Assert.False(Invisible.IsInvisible());

        // The cooldown from the third use has already run out, so after the reset a fresh B turns
        // invisibility on again.
        Invisible.ResetUses();
        Assert.Equal("3", Uses.text);
        Assert.Equal(Color.white, Uses.color);
        Game.Run("");
        Game.Run("B");
        Assert.True(Invisible.IsInvisible());
    }
}
