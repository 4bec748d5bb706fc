using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Lobby;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;
using HarmonyLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace CrossoverCollab.Tests;

// Music, map launcher and Settings apps, opened by double-clicking their desktop icons and clicked with the mouse.
public class AppsMediaTests : System.IDisposable
{
    private const string Dadish = "CrossoverCollab/1-Submissions/Dadish";

    // What the apps drew: every text of the BerryOS fonts and every texture looked up, recorded by two Harmony prefixes
    // while one of these tests runs.
    private static readonly List<string> texts = new(), textures = new();
    /// <summary>
    /// Patches are installed once per process and stay, so this flag keeps other tests' drawing out
    /// of the lists. Dispose turns it off after each test.
    /// </summary>
    private static bool recording;
    private static void DrawnText(string text) { if (recording) texts.Add(text); }
    private static void LookedUp(string path) { if (recording) textures.Add(path); }
    public void Dispose() => recording = false;

    static AppsMediaTests()
    {
        // Harmony fills prefix arguments by parameter name, so text and path must keep their
        // names. The prefixes return void, so the original methods still run.
        Harmony harmony = new("tests.AppsMedia");
        harmony.Patch(typeof(Framework.PixelFont).GetMethod("Draw"), new HarmonyMethod(typeof(AppsMediaTests).GetMethod(nameof(DrawnText), BindingFlags.NonPublic | BindingFlags.Static)));
        harmony.Patch(typeof(Atlas).GetMethod("get_Item", [typeof(string)]), new HarmonyMethod(typeof(AppsMediaTests).GetMethod(nameof(LookedUp), BindingFlags.NonPublic | BindingFlags.Static)));
    }

    // Sits at the lobby computer (Quick Start on), runs `seated`, double-clicks the desktop icon in grid cell (col, row)
    // and returns the app it opened after one frame drawn.
    private static T Open<T>(int col, int row, System.Action seated = null) where T : LobbyApp
    {
        Lobby lobby = Host.StartBerryOS();
        seated?.Invoke();
        Host.DoubleClickIcon(col, row);
        // Cleared after the double-click, so only the frame drawn by the opened app is recorded.
        texts.Clear();
        textures.Clear();
        recording = true;
        Host.Step();
        return Assert.IsType<T>(lobby.Apps.Last());
    }

    private static Level Level => Assert.IsType<Level>(Engine.Scene);

    // The Dadish map as the collab registers it: room "start" with a strawberry (5) and a golden berry (6). Put in place
    // of any earlier one: removing an area would shift the IDs the lobby's session holds.
    private static AreaModeStats RegisterDadish()
    {
        LevelData room = new("start", new Rectangle(0, 0, 320, 184));
        room.Spawns.Add(new Vector2(40, 160));
        room.Add(new EntityData { Name = "strawberry", ID = 5 });
        room.Add(new EntityData { Name = "goldenBerry", ID = 6 });
        // The existing area is reused if there is one, and its modes are replaced below.
        AreaData area = AreaData.Get(Dadish) ?? AreaData.Register(Dadish);
        MapData map = new(new AreaKey(area.ID));
        map.Levels.Add(room);
        area.Mode = [new ModeProperties { MapData = map }];
        return SaveData.Instance.GetAreaStatsFor(map.Area).Modes[0];
    }

    // A run of Dadish left with "Save and Return to Lobby" halfway through, kept by CollabUtils2.
    private static void SaveARun()
    {
        RegisterDadish();
        Session saved = new(new AreaKey(AreaData.Get(Dadish).ID), "start");
        saved.SetFlag("halfway");
        ReturnToLobbyHelper.SavedStates[Dadish] = saved;
    }

    // Runs frames until the Dadish level is loaded (its screen wipe, then its loader).
    private static Level EnterDadish()
    {
        // The loop is capped at 120 frames so that a map that never loads fails the assert below
        // instead of hanging.
        for (int i = 0; i < 120 && !(Engine.Scene is Level level && level.Session.Area.SID == Dadish); i++) Host.Step();
        Assert.Equal(Dadish, Level.Session.Area.SID);
        return Level;
    }

    [Fact]
    public void MusicListsTheHeldAlbumsAndDrivesTheSessionMusic() => Host.Run(() =>
    {
        // This flag makes the Hollow Knight album show. Dadish has no flag and stays hidden.
        PointsModule.SaveData.AddFlag("Knight_heart");
        MusicApp music = Open<MusicApp>(1, 3);
        Assert.Contains("~Crossover Collab ~", texts);
        Assert.Contains("~Hollow Knight: Ruins of Hallownest ~", texts);
        Assert.DoesNotContain("~Dadish: The Treasure Hunt ~", texts);
        AudioTrackState track = Level.Session.Audio.Music;

        Host.ClickOnBerryOS(60, 74); // the first song, under the album's title
        Assert.Equal("event:/CC/CC_Lobby/CC_Lobby3", track.Event);
        Assert.Equal("event:/CC/CC_Lobby/CC_Lobby3", Audio.CurrentMusic);
        Assert.Equal("Music - Salted Salmon - Lobby Theme", music.WindowTitle);

        Host.ClickOnBerryOS(36, 34); // layer 2
        Assert.Equal(1f, track.GetParam("layer2"));
        Audio.CurrentMusicEventInstance.getParameterValue("layer2", out float layer, out _);
        Assert.Equal(1f, layer);

        // Each click raises progress by one: two clicks give 2.
        Host.ClickOnBerryOS(316, 34); // Progression+
        Host.ClickOnBerryOS(316, 34);
        Assert.Equal(2, track.Progress);
        Audio.CurrentMusicEventInstance.getParameterValue("progress", out float progress, out _);
        Assert.Equal(2f, progress);
    });

    [Fact]
    public void MapLauncherShowsTheSavedStatsAndNewGameEntersTheMap() => Host.Run(() =>
    {
        AreaModeStats stats = null;
        PointsModule.SaveData.Settings_MinDash = true;
        Map map = Open<Map>(2, 3, () =>
        {
            stats = RegisterDadish();
            stats.Deaths = 17;
            stats.BestDeaths = 4;
            stats.Completed = true;
            stats.HeartGem = true;
            stats.TimePlayed = 1234567890;
            stats.BestTime = 987654321;
            stats.BestDashes = 3;
            SaveData.Instance.AddStrawberry(new AreaKey(AreaData.Get(Dadish).ID), new EntityID("start", 5), false);
        });
        Assert.Equal("Dadish - Launcher", map.WindowTitle);
        // Times are in 100 ns ticks: 1234567890 is 123.46 s, shown as "2:03", and 987654321 is
        // 98.77 s, shown as "1:38.76". "1/1" counts strawberry 5 out of the one plain berry in the
        // room.
        Assert.Equal(["17", "4", "1/1", "2:03", "1:38.76", "3"], texts.SkipWhile(t => t != "17").Take(6));
        Assert.Contains("objects/CC/Lobby/mapStats/heart", textures);
        Assert.DoesNotContain("objects/CC/Lobby/mapStats/silver", textures);

        stats.Strawberries.Add(new EntityID("start", 6)); // the golden berry takes the best deaths' place
        textures.Clear();
        Host.Step();
        Assert.Contains("objects/CC/Lobby/mapStats/silver", textures);

        Point continueButton = map.InnerDimensions.Location + new Point(20, 10);
        Host.ClickOnBerryOS(continueButton); // no saved run: Continue is disabled
        Assert.True(CrossoverCollabModule.Session.IsUsingComputer);

        Host.ClickOnBerryOS(continueButton.X, continueButton.Y + 18); // New Game
        Assert.False(CrossoverCollabModule.Session.IsUsingComputer);
        // Launching a map sets the music to "event:/none".
        Assert.Equal("event:/none", Audio.CurrentMusic);
        Level level = EnterDadish();
        Assert.Equal("start", level.Session.Level);
        Assert.NotNull(level.Tracker.GetEntity<Player>());
    });

    [Fact]
    public void MapLauncherAsksBeforeRestartingASavedRunAndContinuesIt() => Host.Run(() =>
    {
        Map map = Open<Map>(2, 3, SaveARun);
        // A fresh Dadish save shows no deaths, no best, an unknown berry total and no time.
        Assert.Equal(["0", "_", "0/?", "0:00", "_"], texts.SkipWhile(t => t != "0").Take(5));

        Point newGame = map.InnerDimensions.Location + new Point(20, 28);
        Host.ClickOnBerryOS(newGame);
        Assert.Equal("Restart Map - Click again to confirm", map.WindowTitle);
        // The first click on New Game with a saved run only asks, and the player stays at the
        // computer.
        Assert.True(CrossoverCollabModule.Session.IsUsingComputer);

        Host.ClickOnBerryOS(newGame.X, newGame.Y - 18); // Continue
        Assert.True(EnterDadish().Session.GetFlag("halfway"));
        // Continuing uses up the run that CollabUtils2 kept.
        Assert.False(ReturnToLobbyHelper.HasSavedState(Dadish));
    });

    [Fact]
    public void MapLauncherRestartsASavedRunFromTheKeyboardOnTheSecondConfirm() => Host.Run(() =>
    {
        Map map = Open<Map>(2, 3, SaveARun);
        Host.Press(Keys.Down); // from Continue to New Game
        Host.Press(Keys.Enter);
        Assert.Equal("Restart Map - Click again to confirm", map.WindowTitle);
        Host.Press(Keys.Enter);
        Assert.False(EnterDadish().Session.GetFlag("halfway"));
        Assert.False(ReturnToLobbyHelper.HasSavedState(Dadish));
    });

    [Fact]
    public void SettingsUnlockByPointsAndToggleTheSaveData() => Host.Run(() =>
    {
        // 250 points unlock the 200 item but not the 300, 400, 600 or 800 ones.
        PointsModule.SaveData.AddPoints(250);
        Open<DesktopSettings>(0, 5);
        Lobby lobby = Level.Tracker.GetEntity<Lobby>();
        // buttons 26 high from y 28: Background, Font type, Cursor type, Quick Start, Sounds, Show Score, MinDash
        Host.ClickOnBerryOS(40, 30);
        Assert.Equal(["Basic Teal", "Basic Black", " Locked (400)", " Locked (600)", " Locked (800)"], texts.SkipWhile(t => t != "Basic Teal").Take(5));
        Host.ClickOnBerryOS(40, 110); // BerryOS, locked
        Assert.Equal("event:/CC/CC_Lobby/CC_error", Audio.Played.Last().Path);
        // A locked choice plays the error sound and leaves the setting unchanged.
        Assert.Empty(PointsModule.SaveData.Settings_Background);
        Host.ClickOnBerryOS(40, 84); // Basic Black
        Assert.Equal(["BackgroundBlack"], PointsModule.SaveData.Settings_Background);

        Host.ClickOnBerryOS(40, 58); // Font type, then Font3
        Host.ClickOnBerryOS(40, 110);
        Assert.Equal(["Font3"], PointsModule.SaveData.Settings_Font);

        Host.ClickOnBerryOS(40, 84); // Cursor type: Berry (300) is locked, Interact (200) is not
        Host.ClickOnBerryOS(40, 190);
        Assert.Empty(PointsModule.SaveData.Settings_Cursor);
        Host.ClickOnBerryOS(40, 164);
        Assert.Equal(["CursorInteract"], PointsModule.SaveData.Settings_Cursor);
        Assert.Same(Framework.GetTexture("Cursors/CursorInteract"), lobby.Mouse.Texture);

        Assert.Contains(lobby.Apps, app => app is PointDisplay);
        // Show Score is the sixth row: rows are 26 high from y 28, so y 160 falls in 158 to 184.
        Host.ClickOnBerryOS(40, 160); // Show Score off, then on
        Host.Step();
        Assert.False(PointsModule.SaveData.Settings_Score);
        Assert.DoesNotContain(lobby.Apps, app => app is PointDisplay);
        Host.ClickOnBerryOS(40, 160);
        Assert.True(PointsModule.SaveData.Settings_Score);
        Assert.Contains(lobby.Apps, app => app is PointDisplay);

        // Quick Start at y 110, Sounds at y 136 and MinDash at y 186, each toggled once from its
        // starting value.
        Host.ClickOnBerryOS(40, 110);
        Host.ClickOnBerryOS(40, 136);
        Host.ClickOnBerryOS(40, 186);
        Assert.False(PointsModule.SaveData.Settings_SkipIntro);
        Assert.False(PointsModule.SaveData.Settings_Sounds);
        Assert.True(PointsModule.SaveData.Settings_MinDash);
    });
}
