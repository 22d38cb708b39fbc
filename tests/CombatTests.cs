/*
 * Checks melee and War mask combat against the 5-hit-point enemy near the first mask, reading
 * animator triggers and parameters, a private damage field and the enemy's health fraction. Mouse0
 * throws a punch (AttackIndex 0) and Mouse1 a kick (AttackIndex 1), while named clicks press UI
 * buttons such as Punch and NextMask. Frame counts reach the damage timing, the combo window and
 * the punch cooldown.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
    static EnemyHealth Enemy => Game.Get<EnemyHealth>("Enemy");
    static Animator Anim => Game.Get<Animator>("Player");

    /// <summary>Walks north past the first mask to 2 m before the enemy, and stands still.</summary>
    static void WalkToTheEnemy()
    {
        Game.Maze();
        // Fails the test if 600 frames of walking never pass z = 7.3.
        Assert.True(Game.WalkUntil("W", () => Game.Pos("Player").z > 7.3f));
        Game.Run("30");
    }

    [Fact]
    public void MeleeCombatPunchesAndKicksTheNearestEnemy()
    {
        WalkToTheEnemy();
        float z = Game.Pos("Player").z;
        Game.Run("Mouse0");
        Assert.Equal(1, Anim.Triggers("Attack"));
        Assert.Equal(0, (int)Anim.Parameter("AttackIndex"));
        // Ten frames in, the blow has not landed, and five more pass the 0.2 s mark.
        Game.Run("10");
        Assert.Equal(1f, Enemy.GetHealthPercentage());
        // The punch lunges forward 70 % of attackLungeDistance, 1.2 m.
        Assert.InRange(Game.Pos("Player").z - z, 0.8f, 1f);
        Game.Run("5");
        // A punch deals 2 of the enemy's 5 hit points, 0.2 s after the click.
        Assert.Equal(0.6f, Enemy.GetHealthPercentage(), 3);

        // After the 1.5 s combo window a kick deals its plain 3.
        Game.Run("100");
        // The 100 frames let the combo window lapse, so the kick's 3 points are not multiplied and
        // take the remaining 3 to zero.
        Game.Run("Mouse1");
        Game.Run("15");
        Assert.Equal(1, (int)Anim.Parameter("AttackIndex"));
        Assert.Equal(0f, Enemy.GetHealthPercentage());
    }

    [Fact]
    public void NoFreshAttackWhileMovingOrInTheAir()
    {
        Game.Maze();
        Game.Run("30 W");
        // A click while W is held is refused, as is the later click in the air just after Space.
        Game.Run("W Mouse0");
        Game.Run("5");
        Game.Run("Space");
        Game.Run("5");
        Game.Run("Mouse0");
        Assert.Equal(0, Anim.Triggers("Attack"));
    }

    [Fact]
    public void ChainedAttacksRaiseTheDamageUpToMaxComboCount()
    {
        WalkToTheEnemy();
        var controller = Game.Get<ThirdPersonController>("Player");
        int[] damage = new int[6];
        for (int i = 0; i < 6; i++)
        {
            // The next click lands in the second half of the attack, which chains it.
            Game.Run(i == 0 ? "Mouse0" : "Mouse1");
            // Read right after each click, the field holds the damage chosen for that attack.
            damage[i] = controller.Get<int>("currentAttackDamage");
            Game.Run("10");
        }
        // Punch 2, then kicks of 3 x 1.2, 3 x 1.4, 3 x 1.6, 3 x 1.8; the sixth is refused.
        Assert.Equal(new[] { 2, 4, 4, 5, 5, 5 }, damage);
        // The expected values round to nearest: 3.6 and 4.2 give 4, 4.8 and 5.4 give 5. Only five
        // triggers fired, so the sixth click started nothing.
        Assert.Equal(5, Anim.Triggers("Attack"));
    }

    [Fact]
    public void WarMaskPunchNeedsTheWarMaskAndHasACooldown()
    {
        WalkToTheEnemy();
        string log = Game.Log("click Punch");
        Assert.Contains("Punch blocked", log);
        Assert.Equal(1f, Enemy.GetHealthPercentage());

        // The first mask, collected on the way, unlocked the War mask.
        Game.Run("click NextMask");
        Assert.Equal(MaskType.War, MaskManager.Instance.CurrentMask);
        // The War punch deals 1 point, taking the enemy from 5 to 4 (0.8). The immediate second
        // press is refused by the cooldown, and a press 42 frames later lands.
        Game.Run("click Punch");
        Assert.Equal(0.8f, Enemy.GetHealthPercentage(), 3);
        Game.Run("click Punch");
        Assert.Equal(0.8f, Enemy.GetHealthPercentage(), 3);
        Game.Run("42");
        Game.Run("click Punch");
        Assert.Equal(0.6f, Enemy.GetHealthPercentage(), 3);
    }

    [Fact]
    public void EnemyHealthBarFollowsAndDeathRemovesTheEnemy()
    {
        WalkToTheEnemy();
        var bar = Game.Get<Slider>("EnemyHealthBar");
        var fill = Game.Get<Image>("EnemyHealthBarFill");
        Game.Run("click NextMask");
        Game.Run("click Punch");
        // The bar value is the enemy's hit points: 4 after a War punch shows green, 2 after a
        // 2-point punch shows yellow, and 1 shows red.
        Assert.Equal(4f, bar.value);
        Assert.Equal(Color.green, fill.color);
        Game.Run("Mouse0");
        Game.Run("45");
        Assert.Equal(2f, bar.value);
        Assert.Equal(Color.yellow, fill.color);
        Game.Run("click Punch");
        Assert.Equal(Color.red, fill.color);
        Game.Run("45");
        Game.Run("click Punch");
        Assert.False(Game.Obj("EnemyHealthCanvas").activeSelf);
        Assert.True(Game.Get<EnemyAI>("Enemy").Get<bool>("isDead"));

        // The dead enemy stays for 170 frames and is gone after 15 more.
        Game.Run("170");
        Assert.NotNull(Game.Obj("Enemy"));
        Game.Run("15");
        Assert.Null(Game.Obj("Enemy"));
    }

    [Fact]
    public void TheBossIsImmuneWithoutTheWarMask()
    {
        Game.Maze();
        var boss = Game.Get<EnemyHealth>("Boss");
        // The boss has 3 hit points. Without the War mask the point is ignored, and once T and
        // NextMask select War, a point takes a third off.
        boss.TakeDamage(1);
        Assert.Equal(1f, boss.GetHealthPercentage());
        Game.Run("T");
        Game.Run("click NextMask");
        boss.TakeDamage(1);
        Assert.Equal(2f / 3f, boss.GetHealthPercentage(), 3);
    }
}
