/*
 * Walks the player through the maze's mask pickups and checks what they change. It covers
 * switching with the NextMask and PreviousMask buttons, fragments that unlock the Ghost mask, the
 * ordered three-mask sequence, and the face masks worn by the player. It also covers the rewards
 * that unlock War, the torches, the cage and invisibility. Results are read from reactive objects,
 * the Effects source's played one-shots, the log text and the UI labels.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MaskTests
{
    static MaskCollectionManager Collection => Game.Get<MaskCollectionManager>("MaskCollectionManager");
    static bool Active(string name) => Game.Obj(name).activeSelf;
    static string Text(string name) => Game.Get<TextMeshProUGUI>(name).text;

    /// <summary>Walks west through both Ghost fragments.</summary>
    static string CollectTheGhostFragments()
    {
        // Starts with one logged empty frame, then walks west to x = -9.5 and north to z = 3, each
        // leg capped at 300 frames, appending every frame's log so collection messages are kept.
        string log = Game.Log("");
        for (int i = 0; i < 300 && Game.Pos("Player").x > -9.5f; i++) log += Game.Log("A");
        for (int i = 0; i < 300 && Game.Pos("Player").z < 3f; i++) log += Game.Log("W");
        return log;
    }

    [Fact]
    public void MaskSwitchingCyclesUnlockedMasksAndUpdatesReactiveObjects()
    {
        Game.Maze();
        var hazard = Game.Get<BoxCollider>("Hazard");
        Assert.True(Active("Visual"));
        // At the start Truth is the only unlocked mask, so NextMask stays on Truth and
        // PreviousMask leaves Visual shown.
        Game.Run("click NextMask");
        Assert.Equal(MaskType.Truth, MaskManager.Instance.CurrentMask);
        Assert.False(Active("GhostBridgeVisual"));
        Game.Run("click PreviousMask");
        Assert.True(Active("Visual"));

        CollectTheGhostFragments();
        // War is still locked, so Next goes straight to Ghost.
        Game.Run("click NextMask");
        Assert.Equal(MaskType.Ghost, MaskManager.Instance.CurrentMask);
        Assert.True(Active("GhostBridgeVisual"));
        // Under Ghost the bridge shows and the hazard's collider turns off, and back on Truth both
        // revert.
        Assert.False(hazard.enabled);

        Game.Run("click NextMask");
        Assert.Equal(MaskType.Truth, MaskManager.Instance.CurrentMask);
        Assert.False(Active("GhostBridgeVisual"));
        Assert.True(hazard.enabled);

        // Previous wraps from Truth to the last unlocked mask, skipping locked War the other way.
        Game.Run("T");
        Game.Run("click PreviousMask");
        Assert.Equal(MaskType.Ghost, MaskManager.Instance.CurrentMask);
        Game.Run("click PreviousMask");
        // Previous goes Truth, Ghost, War, so the cycle order is Truth, War, Ghost.
        Assert.Equal(MaskType.War, MaskManager.Instance.CurrentMask);
    }

    [Fact]
    public void MaskFragmentsUnlockTheGhostMaskWithCageSoundAndRoar()
    {
        Game.Maze();
        var effects = Game.Get<AudioSource>("Effects");
        string log = CollectTheGhostFragments();
        Assert.Contains("Collected 1 / 2 fragments for Ghost", log);
        Assert.Contains("UNLOCKED MASK → Ghost", log);
        Assert.Null(Game.Obj("GhostFragment1"));
        Assert.Contains("CageOpen", effects.PlayedOneShots);
        Assert.DoesNotContain("MonsterRoar", effects.PlayedOneShots);
        // The roar follows the cage sound after a delay; 120 frames cover it, and the one-shot
        // list keeps them in order.
        Game.Run("120");
        Assert.Equal(new[] { "CageOpen", "MonsterRoar" }, effects.PlayedOneShots);

        // The War mask from the first collected mask makes all three.
        Assert.Contains("ALL MASKS UNLOCKED — YOU WIN", Game.Log("T"));

        // A fragment with no child hides itself under the War mask, and is back under Truth.
        Game.Maze();
        Game.Run("T");
        Game.Run("click NextMask");
        var lone = new GameObject("LoneFragment");
        lone.AddComponent<SphereCollider>().isTrigger = true;
        lone.AddComponent<MaskFragment>().Set("belongsToMask", MaskType.Ghost);
        // One frame under War hides it, and the switch away logs a Ghost total of 3, one more than
        // the scene's two fragments.
        Game.Run("");
        Assert.False(lone.activeSelf);
        Assert.Contains("Collected 1 / 3 fragments for Ghost", Game.Log("click NextMask"));
    }

    [Fact]
    public void SequentialMaskCollectionRevealsTheNextMask()
    {
        Game.Maze();
        // Six frames let the sequence show only the first mask.
        Game.Run("6");
        Assert.True(Active("Mask1"));
        Assert.False(Active("Mask2"));
        Assert.False(Active("Mask3"));

        var effects = Game.Get<AudioSource>("Effects");
        Assert.True(Game.WalkUntil("W", () => !Active("Mask1")));
        Assert.Equal("Masks: 1/3", Text("MaskText"));
        Assert.Equal("Masks: 1/3", Text("CollectionText"));
        Assert.True(Active("Mask2"));
        Assert.True(Active("FaceMask1"));
        Assert.Equal(new[] { "MaskCollect" }, effects.PlayedOneShots);

        // Mask 2 drifts toward the player once within 3 m, and is collected on touch.
        Game.WalkUntil("D", () => Vector3.Distance(Game.Pos("Player"), Game.Pos("Mask2")) < 2.9f);
        Vector3 before = Game.Pos("Mask2");
        Game.Run("");
        Assert.True(Vector3.Distance(Game.Pos("Mask2"), before) > 0.05f);
        Assert.True(Game.WalkUntil("D", () => !Active("Mask2")));
        Assert.Equal("Masks: 2/3", Text("MaskText"));
        // By default only the latest face mask shows, so FaceMask1 hides when FaceMask2 appears.
        Assert.False(Active("FaceMask1"));
        Assert.True(Active("FaceMask2"));

        // T collects the rest in test mode.
        Game.Run("T");
        Assert.Equal("Masks: 3/3", Text("CollectionText"));
        Assert.True(Collection.AreAllMasksCollected());
        Assert.True(Active("FaceMask3"));
        Assert.False(Active("FaceMask2"));
    }

    [Fact]
    public void AccumulateModeKeepsEveryCollectedFaceMask()
    {
        Play.Start();
        Host.LoadScene(1);
        // The flag is set before any frame runs, unlike in Game.Maze, so the display keeps all
        // three face masks after T.
        Game.Get<CharacterMaskDisplay>("Player").Set("showAllCollected", true);
        Game.Run("T");
        Assert.True(Active("FaceMask1") && Active("FaceMask2") && Active("FaceMask3"));
    }

    [Fact]
    public void ARepeatedMaskOrderIsRejected()
    {
        Game.Maze();
        Game.Run("10");
        Game.Run("T");
        Game.Run("");
        // A second T after every mask is collected logs no new collection, and CollectMask(2)
        // leaves the count at 3.
        string log = Game.Log("T");
        Assert.DoesNotContain("COLLECTED", log);
        Collection.CollectMask(2);
        Assert.Equal(3, Collection.GetCollectedCount());

        // A second mask registering the same order is refused.
        var copy = new GameObject("MaskCopy");
        // On the next frame the copy clashes with an existing mask's order 1.
        copy.AddComponent<MaskCollectable>().Set("maskOrder", 1);
        log = Game.Log("");
        Assert.Contains("DUPLICATE MASK ORDER", log);
    }

    [Fact]
    public void MaskRewardsUnlockWarLightsCageAndInvisibility()
    {
        Game.Maze();
        var dare = Game.Get<DareMaskAbility>("DareMaskAbility");
        var torch = Game.Get<Light>("Torch1");
        Assert.False(torch.enabled);

        // Collecting Mask1 unlocks the War mask, which NextMask then selects.
        Assert.True(Game.WalkUntil("W", () => !Active("Mask1")));
        Assert.True(Game.Get<WarMaskAbility>("Player").IsUnlocked());
        Game.Run("click NextMask");
        Assert.Equal(MaskType.War, MaskManager.Instance.CurrentMask);

        Game.Run("T");
        Assert.True(dare.IsUnlocked());
        Assert.True(torch.enabled);
        // T starts the Dare lighting transition. After 125 frames it has ended, the cage is hidden
        // and invisibility is unlocked.
        Assert.True(dare.Get<bool>("isTransitioning"));
        Game.Run("125");
        Assert.False(dare.Get<bool>("isTransitioning"));
        Assert.False(Active("Cage"));
        Assert.True(Game.Get<InvisibleMaskAbility>("Player").IsUnlocked());
    }

    [Fact]
    public void DareMaskMenuItemsAndInstantUnlock()
    {
        Game.Maze();
        var dare = Game.Get<DareMaskAbility>("DareMaskAbility");
        // Every Light in the scene is gathered once, so the same components are checked after each
        // call.
        var torches = Object.FindObjectsOfType<Light>();
        dare.UnlockFullLightingInstant();
        Assert.True(torches.All(l => l.enabled));

        dare.ResetToDim();
        Assert.False(dare.IsUnlocked());
        Assert.True(torches.All(l => !l.enabled));

        // After the list is emptied, AutoFindLights finds the three torches again, in name order.
        dare.areaLightObjects = new GameObject[0];
        dare.AutoFindLights();
        Assert.Equal(new[] { "Torch1", "Torch2", "Torch3" }, dare.areaLightObjects.Select(o => o.name));
        dare.UnlockFullLightingInstant();
        Assert.True(torches.All(l => l.enabled));
    }
}
