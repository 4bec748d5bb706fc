/*
 * Enters throwaway areas by SID, each holding entities described as the map editor would place
 * them. It checks the bordered DecalAlt and its reload handling, Paper Mario doors (locked,
 * flipped and side entry), TAS-mode bike swimming and the Hollow Knight nail. Extra rooms are
 * added with Host.AddRoom so that doors and room changes have a target, and flags and assist
 * settings are read afterwards to see what each mechanic leaves set.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.DecalAlt;
using Celeste.Mod.CrossoverCollab.Code.mario;
using Celeste.Mod.GravityHelper;
using Celeste.Mod.Kelper.Components;
using Celeste.Mod.Kelper.Mechanics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace CrossoverCollab.Tests;

public class MapMechanicsMoreTests
{
    [Fact]
    public void DecalAltIsBorderedAndKeptOutOfReloadingUntilItsRoomIsLeft() => Host.Run(() =>
    {
        // A 32x24 DecalAlt with an outer texture and outerTop builds 12 sprite cells. The first
        // shows the outer corner, the second the top edge, and index 3 is mirrored.
        EntityData data = Host.Sized(Host.Data("CrossoverCollab/DecalAlt", 40, 40, ("outerTexture", "CC/test/"), ("outerTop", true)), 32, 24);
        Level level = Host.Enter("CrossoverCollab/1-Submissions/DecalTest", data);
        DecalAlt decal = level.Tracker.GetEntity<DecalAlt>();
        Sprite[] cells = decal.OfType<Sprite>().ToArray();
        Assert.Equal(12, cells.Length);
        Assert.Equal("outercorner", cells[0].CurrentAnimationID);
        Assert.Equal("top", cells[1].CurrentAnimationID);
        Assert.True(cells[3].FlipX);
        // The decal adds its own ID (room a, ID 1 from Room's numbering) to DoNotLoad. That is why
        // Reload keeps the same instance instead of adding a second one.
        Assert.Contains(new EntityID("a", 1), level.Session.DoNotLoad);

        level.Reload();
        Host.Step();
        Assert.Same(decal, Assert.Single(level.Tracker.GetEntities<DecalAlt>()));

        // Moving into room b removes the decal and clears DoNotLoad. Returning to room a rebuilds
        // it and adds the ID back.
        Host.AddRoom(level, "b", new Rectangle(320, 0, 320, 184));
        Host.Player.Position = new Vector2(330, 160);
        Host.Step(2);
        Assert.Empty(level.Tracker.GetEntities<DecalAlt>());
        Assert.Empty(level.Session.DoNotLoad);

        Host.Player.Position = new Vector2(300, 160);
        Host.Step(2);
        Assert.Single(level.Tracker.GetEntities<DecalAlt>());
        Assert.Contains(new EntityID("a", 1), level.Session.DoNotLoad);
        // Replacing the scene with a plain Scene also clears DoNotLoad, so the ID does not stay in
        // the session.
        Engine.Scene = new Scene();
        Host.Step();
        Assert.Empty(level.Session.DoNotLoad);
    });

    [Fact]
    public void LockedPaperMarioDoorOpensWithItsKeyAndTeleports() => Host.Run(() =>
    {
        // Target (100, 170) is relative to room b, which starts at x 320, so the player arrives at
        // (420, 170).
        Level level = Host.Enter("CrossoverCollab/1-Submissions/PaperMario",
            Host.Data("CrossoverCollab/PMDoor", 120, 170, ("Lock_Enabled", true), ("Dialog_ID", "CrossoverCollab_ExitBerryOS"),
                ("Target_Room", "b"), ("Target_X", 100), ("Target_Y", 170)));
        EntityData inner = Host.Data("CrossoverCollab/PMDoor", 100, 170, ("Lock_Enabled", true));
        // The inner door gets ID 2 explicitly so its arrival flag reads PMDoor_b:2.
        inner.ID = 2;
        Host.AddRoom(level, "b", new Rectangle(320, 0, 320, 184), inner);
        Player player = Host.Player;
        player.Position = new Vector2(110, 170);
        // Without the PMKey flag, talking only shows the dialog in a MiniTextbox and the player
        // stays free.
        Host.Press(Keys.X);
        Assert.Single(level.Entities.OfType<MiniTextbox>());
        Assert.Equal(Player.StNormal, player.StateMachine.State);

        // With the key, talking locks the player in dummy state under PauseLock. It plays the lock
        // sound and the Unlock animation, opens after about 120 frames and transfers by 240.
        level.Session.SetFlag("PMKey");
        Audio.Played.Clear();
        Host.Press(Keys.X);
        Assert.Equal(Player.StDummy, player.StateMachine.State);
        Assert.True(level.PauseLock);
        Assert.Contains(Audio.Played, e => e.Path == "event:/lannemex/DoorLock");
        Assert.Contains(level.Tracker.GetEntity<MarioDoor.PMDoor>().OfType<Sprite>(), s => s.CurrentAnimationID == "Unlock");
        Host.Step(120);
        Assert.Contains(Audio.Played, e => e.Path == "event:/lannemex/DoorOpen");
        Host.Step(120);
        Assert.True(level.Session.GetFlag("PMDoor_a:1"));
        Assert.Equal("b", level.Session.Level);
        Assert.Equal(new Vector2(420, 170), player.Position);
        Assert.True(level.Session.GetFlag("PMDoor_b:2"));
        // An unflipped door leaves gravity normal, and it ends with PauseLock and invincibility
        // off. Control returns within 60 more frames.
        Assert.False(level.Session.GetFlag("GravityHelper_PlayerInverted"));
        Assert.False(level.PauseLock || SaveData.Instance.Assists.Invincible);
        Host.Step(60);
        Assert.Equal(Player.StNormal, player.StateMachine.State);
    });

    [Fact]
    public void FlippedPaperMarioDoorHangsItsTalkIconAndInvertsGravity() => Host.Run(() =>
    {
        Level level = Host.Enter("CrossoverCollab/1-Submissions/PaperMario",
            Host.Data("CrossoverCollab/PMDoor", 120, 170, ("Flipped", true), ("Target_Room", "b"), ("Target_X", 60), ("Target_Y", 170)));
        Host.AddRoom(level, "b", new Rectangle(320, 0, 320, 184));
        Host.Step();
        Assert.IsType<UpsideDownTalkComponentUI>(level.Tracker.GetEntity<MarioDoor.PMDoor>().Get<TalkComponent>().UI);
        // Invincibility is set by the player beforehand. The flipped door leaves it on and sets
        // the inverted-gravity flag.
        Host.Player.Position = new Vector2(110, 165);
        SaveData.Instance.Assists.Invincible = true;
        Host.Press(Keys.X);
        Host.Step(120);
        Assert.Equal("b", level.Session.Level);
        Assert.True(level.Session.GetFlag("GravityHelper_PlayerInverted"));
        Assert.True(SaveData.Instance.Assists.Invincible);
        Assert.Equal(Player.StNormal, Host.Player.StateMachine.State);
    });

    [Fact]
    public void DoorEnteredFromTheSideWalksThePlayerInFreeToMove() => Host.Run(() =>
    {
        Level level = Host.Enter("CrossoverCollab/1-Submissions/PaperMario",
            Host.Data("CrossoverCollab/PMDoor", 120, 170, ("Transition_From_Right_Side", true), ("Target_Room", "b"), ("Target_X", 160), ("Target_Y", 160)));
        Host.AddRoom(level, "b", new Rectangle(320, 0, 320, 184));
        Host.Player.Position = new Vector2(110, 165);
        Host.Press(Keys.X);
        Host.Step(120);
        Assert.Equal("b", level.Session.Level);
        Assert.True(level.Session.GetFlag("PMDoor_a:1"));
        Assert.Equal(new Vector2(480, 160), Host.Player.Position);
        Assert.Equal(Facings.Left, Host.Player.Facing);
        Assert.Equal(Player.StNormal, Host.Player.StateMachine.State);
        Assert.False(level.PauseLock || SaveData.Instance.Assists.Invincible);
    });

    private static float SwimSpeedAfterTwoFrames(string sid, bool bike = false)
    {
        // The scene is cleared first so that Enter loads the area anew, with its own hasBike flag.
        // The water spans y 100..184 and so covers the spawn at (160, 160).
        Engine.Scene = null;
        Host.Step();
        Level level = Host.Enter(sid);
        level.Session.SetFlag("hasBike", bike);
        level.Add(new Water(new Vector2(0, 100), 320, 84));
        Host.Keys(Keys.Right);
        Host.Step(2);
        Host.Keys();
        Assert.Equal(Player.StSwim, Host.Player.StateMachine.State);
        // Right is held for two frames, and the returned X speed is rounded to 3 decimals for
        // exact comparison.
        return (float)System.Math.Round(Host.Player.Speed.X, 3);
    }

    [Fact]
    public void TasModeRidesTheBikeThroughWaterOnlyInJustADream() => Host.Run(() =>
    {
        CrossoverCollabModule.Settings.TASMode = true;
        // The bike speed of 100 appears only with TAS mode on in JustADream. Another area, or TAS
        // mode off, gives 10 with the bike, and JustADream without the bike gives 60.
        Assert.Equal(60f, SwimSpeedAfterTwoFrames("CrossoverCollab/2-Extras/JustADream"));
        Assert.Equal(100f, SwimSpeedAfterTwoFrames("CrossoverCollab/2-Extras/JustADream", bike: true));
        Assert.Equal(10f, SwimSpeedAfterTwoFrames("CrossoverCollab/2-Extras/Other", bike: true));
        CrossoverCollabModule.Settings.TASMode = false;
        Assert.Equal(10f, SwimSpeedAfterTwoFrames("CrossoverCollab/2-Extras/JustADream", bike: true));
    });

    [Fact]
    public void KnightMapLengthensTheNailSwingAndItsFlagMakesTheNailGiant() => Host.Run(() =>
    {
        try
        {
            Level level = Host.Enter("CrossoverCollab/1-Submissions/HollowKnight");
            Player player = Host.Player;
            int hits = 0;
            // The target is 300 px to the player's right. Across the three swings, hits reaches 1,
            // with only the middle swing made under the giant flag.
            Entity target = new(player.Position + new Vector2(300, 0)) { Collider = new Hitbox(8, 8, 0, -8) };
            target.Add(KelperNailCollider.CreateCollider((_, _) => ++hits > 0));
            level.Add(target);
            foreach (bool giant in new[] { false, true, false })
            {
                level.Session.SetFlag("MakePlayerNailGiantWowSoSuchSize500pix", giant);
                Nail.SwingBegin(player, Vector2.UnitX);
                Host.Step();
                // Each swing in this map lasts 0.3, and the player's width never becomes 500.
                Assert.Equal(0.3f, player.Get<Nail>().SwingDuration);
                Assert.NotEqual(500f, player.Width);
            }
            Assert.Equal(1, hits);
        }
        finally
        {
            // Unload and Load run even on failure. Afterwards a swing in the same level lasts 0.1,
            // so the longer swing depends on state that the reload resets.
            CrossoverCollabModule.Instance.Unload();
            CrossoverCollabModule.Instance.Load();
        }
        Nail.SwingBegin(Host.Player, Vector2.UnitX);
        Assert.Equal(0.1f, Host.Player.Get<Nail>().SwingDuration);
    });
}
