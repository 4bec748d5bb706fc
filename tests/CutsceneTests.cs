/*
 * Plays the lobby's cutscenes through Host: the Dream Journal menu and its memo page, the credits
 * roll in the lobby and in the separate credits area, and the Deltarune ending. Each test enters a
 * level built from entity data, then advances frames and key presses. At fixed frame counts it
 * checks positions, flags, audio and which entities are in the scene, so changing a cutscene's
 * timing shifts these numbers. Entities not referenced by type are found by type name, and private
 * fields are read through Host.Field.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.CrossoverCollab.Lobby;
using Celeste.Mod.CrossoverCollab.Lobby.DreamJournal;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace CrossoverCollab.Tests;

public class CutsceneTests
{
    /// <summary>
    /// Returns null when no entity has that type name; the tests use this to check that an entity
    /// has left the level.
    /// </summary>
    private static Entity Find(Level level, string typeName) => level.Entities.FirstOrDefault(e => e.GetType().Name == typeName);

    /// <summary>
    /// The Dadish area is registered only when absent, so repeated tests reuse one ID. The heart
    /// flags are set after entering, then X opens the journal and ten frames let it come up.
    /// </summary>
    private static Level EnterJournal(params string[] hearts)
    {
        if (AreaData.Get("CrossoverCollab/1-Submissions/Dadish") == null)
            AreaData.Register("CrossoverCollab/1-Submissions/Dadish", new MapData(default));
        Level level = Host.Enter("CrossoverCollab/0-Lobbies/0-Lobby",
            Host.Data("CrossoverCollab/DreamJournalEntity", 160, 160, ("columns", 6), ("rows", 5)));
        foreach (string heart in hearts) level.Session.SetFlag(heart + "_heart");
        Host.Press(Keys.X);
        Host.Step(10);
        return level;
    }

    /// <summary>
    /// Presses each key in turn, then steps once more with true.
    /// </summary>
    private static void Go(params Keys[] keys)
    {
        foreach (Keys key in keys) Host.Press(key);
        Host.Step(1, true);
    }

    [Fact]
    public void DreamJournalOpensUnlockedPagesShowsTheMemoAndClosesWithMemoRead() => Host.Run(() =>
    {
        Level level = EnterJournal("Dadish");
        // While the journal is open, the player is held in the dummy state.
        Assert.Equal(Player.StDummy, Host.Player.StateMachine.State);
        Assert.NotNull(level.Tracker.GetEntity<DreamJournalMenu>());

        int played = Audio.Played.Count;
        // The cell to the right is refused: Enter plays the invalid sound and the menu stays open.
        Go(Keys.Right, Keys.Enter);
        Assert.Contains(Audio.Played.Skip(played), e => e.Path == "event:/ui/main/button_invalid");
        Assert.NotNull(level.Tracker.GetEntity<DreamJournalMenu>());

        // Down, Right and Enter open an unlocked page, so the menu goes and a MemoPage takes its
        // place.
        Go(Keys.Down, Keys.Right, Keys.Enter);
        Assert.Null(level.Tracker.GetEntity<DreamJournalMenu>());
        Entity memo = Find(level, "MemoPage");
        Assert.NotNull(memo);
        // After 70 frames the memo has settled at Y 120, within 1. Down scrolls it to -280 within
        // 60 frames, and Up brings it back.
        Host.Step(69);
        Host.Step(1, true);
        Assert.Equal(120f, memo.Y, 1f);
        Go(Keys.Down);
        Host.Step(60);
        Assert.Equal(-280f, memo.Y, 5f);
        Go(Keys.Up);
        Host.Step(60);
        // The render target is taken before closing so that its disposal can be checked after the
        // memo is gone.
        RenderTarget2D target = Host.Field<VirtualRenderTarget>(memo, "target");

        // Enter slides the memo off the top within 20 frames. After 30 more it has left the scene
        // and freed its target, and 12 frames later the menu is back.
        Go(Keys.Enter);
        Host.Step(20);
        Assert.True(memo.Y < 0f);
        Host.Step(30);
        Assert.Null(memo.Scene);
        Assert.True(target.IsDisposed);
        Host.Step(12);
        Assert.NotNull(level.Tracker.GetEntity<DreamJournalMenu>());
        // X closes the menu, frees the player, sets memo_read and removes the journal entity.
        Go(Keys.X);
        Host.Step(5);
        Assert.Null(level.Tracker.GetEntity<DreamJournalMenu>());
        Assert.Equal(Player.StNormal, Host.Player.StateMachine.State);
        Assert.False(Host.Player.StateMachine.Locked);
        Assert.True(level.Session.GetFlag("memo_read"));
        Assert.Null(Find(level, "DreamJournal"));
    });

    [Fact]
    public void TheSecretPageOpensOnlyOnceEveryOtherPageIsUnlocked() => Host.Run(() =>
    {
        Level level = EnterJournal();
        string[] pages = Host.Field<string[]>(Find(level, "DreamJournal"), "levelNames");
        // Sets a heart flag for every name except the first two and the last.
        foreach (string page in pages[2..^1]) level.Session.SetFlag(page + "_heart");
        // The flags were set while the journal was open, so it is closed and reopened before
        // navigating.
        Go(Keys.X);
        Host.Step(5);
        Host.Press(Keys.X);
        Host.Step(10);
        int played = Audio.Played.Count;
        // Five Rights and four Downs walk to the last cell of the 6-by-5 grid; while pages[1] is
        // still locked, Enter is refused there.
        Go(Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
        Assert.Contains(Audio.Played.Skip(played), e => e.Path == "event:/ui/main/button_invalid");
        Assert.Null(Find(level, "MemoPage"));

        Go(Keys.X);
        Host.Step(5);
        // Only after pages[1] gets its heart and the journal is reopened does the same walk open a
        // MemoPage.
        level.Session.SetFlag(pages[1] + "_heart");
        Host.Press(Keys.X);
        Host.Step(10);
        Go(Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
        Assert.NotNull(Find(level, "MemoPage"));
    });

    [Fact]
    public void CreditsRollAsThePlayerFallsAndFreeHerInTheLobby() => Host.Run(() =>
    {
        // A room 9000 pixels tall leaves room for the fall. Entering the trigger sets both credits
        // flags, and a frame later the player is locked.
        Level level = Host.Enter("CrossoverCollab/0-Lobbies/0-Lobby", "a", new Rectangle(0, 0, 320, 9000), null, Host.Sized(Host.Data("CrossoverCollab/CreditsTrigger", 140, 140), 40, 30));
        Player player = Host.Player;
        Assert.True(level.Session.GetFlag("credits_block") && level.Session.GetFlag("creditsStyle"));
        Host.Step();
        Assert.True(player.StateMachine.Locked);
        CreditsItem admins = level.Entities.OfType<CreditsItem>().Single();
        Assert.Empty(level.Entities.OfType<CreditsPfp>());

        // Falling at 240 drives the roll. After 10 frames two profile pictures and the Quillmark
        // item are present, and Quillmark is drawn in a colour other than white. The admins
        // heading shows its text by frame 32 and is gone by frame 42.
        player.Speed.Y = 240f;
        Host.Step(10, true);
        CreditsItem rainbow = level.Entities.OfType<CreditsItem>().First(i => Host.Field<string>(i, "name") == "Quillmark");
        Assert.Equal(2, level.Entities.OfType<CreditsPfp>().Count());
        Assert.NotEqual(Color.White, Host.Field<Color>(rainbow, "color"));
        Host.Step(22, true);
        Assert.Equal("ADMINS", Host.Field<string>(admins, "showText"));
        Host.Step(10, true);
        Assert.Null(admins.Scene);
        player.Speed.Y = 480f;

        // Both waits are capped at 1000 frames, so a stalled roll fails the asserts instead of
        // hanging. The fall is sped up until the last item appears, then stopped while the
        // cutscene ends.
        for (int i = 0; i < 1000 && !level.Entities.OfType<CreditsItem>().Any(e => Host.Field<string>(e, "name") == "THANKS FOR PLAYING"); i++) Host.Step();
        player.Speed.Y = 0f;
        for (int i = 0; i < 1000 && level.Entities.OfType<CreditsCutscene>().Any(); i++) Host.Step(1, i % 20 == 0);
        Assert.Empty(level.Entities.OfType<CreditsCutscene>());
        Assert.Empty(level.Entities.OfType<CreditsItem>());
        Assert.Equal(1f, level.FormationBackdrop.Alpha);
        Assert.False(level.FormationBackdrop.Display);
        // Afterwards the player stands at (118, 160) with normal control, and the formation
        // backdrop is hidden.
        Assert.Equal(new Vector2(118, 160), player.Position);
        Assert.Equal(Player.StNormal, player.StateMachine.State);
        Assert.False(player.StateMachine.Locked);

        // Removing the trigger clears both credits flags on the next frame.
        level.Remove(level.Entities.OfType<CreditsTrigger>().Single());
        Host.Step();
        Assert.False(level.Session.GetFlag("credits_block") || level.Session.GetFlag("creditsStyle"));
    });

    [Fact]
    public void DeltaruneEndFadesToTheFountainWalksMadelineInAndTalks() => Host.Run(() =>
    {
        // An event trigger starts the cutscene, and a node named "fountain" at x 800 is placed in
        // the room beside it.
        Level level = Host.Enter("CrossoverCollab/1-Submissions/Inferno_", "a", new Rectangle(0, 0, 960, 184), null,
            Host.Sized(Host.Data("eventTrigger", 150, 140, ("event", "CrossoverCollab/DeltaruneEndCutscene")), 20, 30),
            Host.Data("cutsceneNode", 800, 120, ("nodeName", "fountain")));
        Player player = Host.Player;
        Assert.True(player.StateMachine.Locked);
        // Within 30 frames the player has run past x 180 and a FadeWipe is under way.
        Host.Step(29);
        Host.Step(1, true);
        Assert.True(player.X > 180f, $"ran to {player.X}");
        Assert.Single(level.Renderers.OfType<FadeWipe>());

        // Once the camera moves it sits at (640, 4), with the player placed at x 624. The capped
        // loop then waits for the textbox while the player walks on to between 650 and 670.
        for (int i = 0; i < 120 && level.Camera.X == 0f; i++) Host.Step();
        Assert.Equal(new Vector2(640, 4), level.Camera.Position);
        Assert.Equal(624f, player.X);
        for (int i = 0; i < 600 && !level.Entities.OfType<Textbox>().Any(); i++) Host.Step();
        Textbox textbox = level.Entities.OfType<Textbox>().Single();
        Assert.InRange(player.X, 650f, 670f);

        // 120 frames later the first line has printed in full, the player has reached 670 to 690
        // and the camera has not followed.
        Host.Step(119);
        Host.Step(1, true);
        Assert.EndsWith("has gone quiet.", textbox.Text);
        Assert.InRange(player.X, 670f, 690f);
        Assert.Equal(640f, level.Camera.X);
        // Enter moves to the second line. Another Enter closes the textbox, and 125 frames later
        // control returns.
        Go(Keys.Enter);
        Host.Step(120);
        Assert.EndsWith("comes to an end.", textbox.Text);
        Go(Keys.Enter);
        Assert.Null(textbox.Scene);
        Host.Step(125);
        Assert.Equal(Player.StNormal, player.StateMachine.State);
        Assert.False(player.StateMachine.Locked);
    });

    [Fact]
    public void CreditsOutsideTheLobbyGiveTheHeartAndCompleteTheArea() => Host.Run(() =>
    {
        Level level = Host.Enter("CrossoverCollab/0-Lobbies/Credits", "a", new Rectangle(0, 0, 320, 9000), null, Host.Sized(Host.Data("CrossoverCollab/CreditsTrigger", 140, 140), 40, 30));
        // In the separate credits area, Escape pauses and Down then Enter pick the menu's second
        // entry. That leaves the level, awards the heart and completion, and clears both credits
        // flags.
        Host.Step();
        Go(Keys.Escape);
        Go(Keys.Down, Keys.Enter);
        Host.Step();
        Assert.IsType<LevelExit>(Engine.Scene);
        AreaModeStats stats = SaveData.Instance.GetAreaStatsFor(level.Session.Area).Modes[0];
        Assert.True(stats.HeartGem && stats.Completed);
        Assert.False(level.Session.GetFlag("credits_block") || level.Session.GetFlag("creditsStyle"));
    });
}
