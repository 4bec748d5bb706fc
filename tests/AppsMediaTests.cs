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
using Lobby = Celeste.Mod.CrossoverCollab.Lobby.Lobby;

namespace CrossoverCollab.Tests;

// Music, map launcher and Settings apps, opened by double-clicking their desktop icons and clicked with the mouse.
public class AppsMediaTests
{
    private const string Dadish = "CrossoverCollab/1-Submissions/Dadish";

    // What the apps drew: every text of the BerryOS fonts and every texture looked up, recorded by two Harmony prefixes.
    private static readonly List<string> texts = new(), textures = new();
    private static void DrawnText(string text) => texts.Add(text);
    private static void LookedUp(string path) => textures.Add(path);

    static AppsMediaTests()
    {
        Harmony harmony = new("tests.AppsMedia");
        harmony.Patch(typeof(Framework.PixelFont).GetMethod("Draw"), new HarmonyMethod(typeof(AppsMediaTests).GetMethod(nameof(DrawnText), BindingFlags.NonPublic | BindingFlags.Static)));
        harmony.Patch(typeof(Atlas).GetMethod("get_Item"), new HarmonyMethod(typeof(AppsMediaTests).GetMethod(nameof(LookedUp), BindingFlags.NonPublic | BindingFlags.Static)));
    }

    // The window point under a point of the 540x405 BerryOS screen: the lobby puts the screen at ScreenGuiTransform
    // (room pixels) times lobbyScale and halves the mouse's offset from there.
    private static Vector2 At(int x, int y) =>
        Lobby.ScreenGuiTransform.Location.ToVector2() * PointsModule.Instance.lobbyScale + new Vector2(x * 2 + 1, y * 2 + 1);

    private static void Click(int x, int y) => Host.Click(At(x, y));

    // Sits at the lobby computer (Quick Start on), runs `seated`, double-clicks the desktop icon in grid cell (col, row)
    // and returns the app it opened after one frame drawn.
    private static T Open<T>(int col, int row, System.Action seated = null) where T : LobbyApp
    {
        PointsModule.SaveData.Settings_SkipIntro = true;
        Level level = Host.Enter("CrossoverCollab/0-Lobbies/0-Lobby", Host.Data("CrossoverCollab/LobbyEntity", 160, 160));
        Host.Press(Keys.X);
        Host.Step(3);
        Lobby lobby = level.Tracker.GetEntity<Lobby>();
        Assert.True(lobby.RenderMainDesktop);
        seated?.Invoke();
        Click(col * 60 + 34, row * 60 + 20);
        Click(col * 60 + 34, row * 60 + 20);
        texts.Clear();
        textures.Clear();
        Host.Step();
        return Assert.IsType<T>(lobby.Apps.Last());
    }

    private static Level Level => Assert.IsType<Level>(Engine.Scene);

    // The Dadish map as the collab registers it: room "start" with a strawberry (5) and a golden berry (6). Registered
    // once: removing an area would shift the IDs the lobby's session holds.
    private static AreaModeStats RegisterDadish()
    {
        if (AreaData.Get(Dadish) is AreaData known) return SaveData.Instance.GetAreaStatsFor(new AreaKey(known.ID)).Modes[0];
        LevelData room = new("start", new Rectangle(0, 0, 320, 184));
        room.Spawns.Add(new Vector2(40, 160));
        room.Add(new EntityData { Name = "strawberry", ID = 5 });
        room.Add(new EntityData { Name = "goldenBerry", ID = 6 });
        MapData map = new(default);
        map.Levels.Add(room);
        AreaData area = AreaData.Register(Dadish, map);
        return SaveData.Instance.GetAreaStatsFor(new AreaKey(area.ID)).Modes[0];
    }

    // Runs frames until the Dadish level is loaded (its screen wipe, then its loader).
    private static Level EnterDadish()
    {
        for (int i = 0; i < 120 && !(Engine.Scene is Level level && level.Session.Area.SID == Dadish); i++) Host.Step();
        Assert.Equal(Dadish, Level.Session.Area.SID);
        return Level;
    }

    [Fact]
    public void MusicListsTheHeldAlbumsAndDrivesTheSessionMusic() => Host.Run(() =>
    {
        PointsModule.SaveData.AddFlag("Knight_heart");
        MusicApp music = Open<MusicApp>(1, 3);
        Assert.Contains("~Crossover Collab ~", texts);
        Assert.Contains("~Hollow Knight: Ruins of Hallownest ~", texts);
        Assert.DoesNotContain("~Dadish: The Treasure Hunt ~", texts);
        AudioTrackState track = Level.Session.Audio.Music;

        Click(60, 74); // the first song, under the album's title
        Assert.Equal("event:/CC/CC_Lobby/CC_Lobby3", track.Event);
        Assert.Equal("event:/CC/CC_Lobby/CC_Lobby3", Audio.CurrentMusic);
        Assert.Equal("Music - Salted Salmon - Lobby Theme", music.WindowTitle);

        Click(36, 34); // layer 2
        Assert.Equal(1f, track.GetParam("layer2"));
        Audio.CurrentMusicEventInstance.getParameterValue("layer2", out float layer, out _);
        Assert.Equal(1f, layer);

        Click(316, 34); // Progression+
        Click(316, 34);
        Assert.Equal(2, track.Progress);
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
        Assert.Equal(["17", "4", "1/1", "2:03", "1:38.76", "3"], texts.SkipWhile(t => t != "17").Take(6));
        Assert.Contains("objects/CC/Lobby/mapStats/heart", textures);
        Assert.DoesNotContain("objects/CC/Lobby/mapStats/silver", textures);

        stats.Strawberries.Add(new EntityID("start", 6)); // the golden berry takes the best deaths' place
        textures.Clear();
        Host.Step();
        Assert.Contains("objects/CC/Lobby/mapStats/silver", textures);

        Point continueButton = map.InnerDimensions.Location + new Point(20, 10);
        Click(continueButton.X, continueButton.Y); // no saved run: Continue is disabled
        Assert.True(CrossoverCollabModule.Session.IsUsingComputer);

        Click(continueButton.X, continueButton.Y + 18); // New Game
        Assert.False(CrossoverCollabModule.Session.IsUsingComputer);
        Assert.Equal("event:/none", Audio.CurrentMusic);
        Level level = EnterDadish();
        Assert.Equal("start", level.Session.Level);
        Assert.NotNull(level.Tracker.GetEntity<Player>());
    });

    [Fact]
    public void MapLauncherAsksBeforeRestartingASavedRunAndContinuesIt() => Host.Run(() =>
    {
        Map map = Open<Map>(2, 3, () =>
        {
            RegisterDadish();
            Session saved = new(new AreaKey(AreaData.Get(Dadish).ID), "start");
            saved.SetFlag("halfway");
            ReturnToLobbyHelper.SavedStates[Dadish] = saved;
        });
        Assert.Equal(["0", "_", "0/?", "0:00", "_"], texts.SkipWhile(t => t != "0").Take(5));

        Point newGame = map.InnerDimensions.Location + new Point(20, 28);
        Click(newGame.X, newGame.Y);
        Assert.Equal("Restart Map - Click again to confirm", map.WindowTitle);
        Assert.True(CrossoverCollabModule.Session.IsUsingComputer);

        Click(newGame.X, newGame.Y - 18); // Continue
        Assert.True(EnterDadish().Session.GetFlag("halfway"));
        Assert.False(ReturnToLobbyHelper.HasSavedState(Dadish));
    });

    [Fact]
    public void MapLauncherRestartsASavedRunFromTheKeyboardOnTheSecondConfirm() => Host.Run(() =>
    {
        Map map = Open<Map>(2, 3, () =>
        {
            RegisterDadish();
            Session saved = new(new AreaKey(AreaData.Get(Dadish).ID), "start");
            saved.SetFlag("halfway");
            ReturnToLobbyHelper.SavedStates[Dadish] = saved;
        });
        Host.Press(Keys.Down); // from Continue to New Game
        Host.Press(Keys.Enter);
        Assert.Equal("Restart Map - Click again to confirm", map.WindowTitle);
        Assert.Equal(Celeste.Mod.CrossoverCollab.Lobby.Lobby.ScreenWidth, 540);
        Host.Press(Keys.Enter);
        Assert.False(EnterDadish().Session.GetFlag("halfway"));
        Assert.False(ReturnToLobbyHelper.HasSavedState(Dadish));
    });

    [Fact]
    public void SettingsUnlockByPointsAndToggleTheSaveData() => Host.Run(() =>
    {
        PointsModule.SaveData.AddPoints(250);
        DesktopSettings settings = Open<DesktopSettings>(0, 5);
        Lobby lobby = Level.Tracker.GetEntity<Lobby>();
        // buttons 26 high from y 28: Background, Font type, Cursor type, Quick Start, Sounds, Show Score, MinDash
        Click(40, 30);
        Assert.Equal(["Basic Teal", "Basic Black", " Locked (400)", " Locked (600)", " Locked (800)"], texts.SkipWhile(t => t != "Basic Teal").Take(5));
        Click(40, 110); // BerryOS, locked
        Assert.Equal("event:/CC/CC_Lobby/CC_error", Audio.Played.Last().Path);
        Assert.Empty(PointsModule.SaveData.Settings_Background);
        Click(40, 84); // Basic Black
        Assert.Equal(["BackgroundBlack"], PointsModule.SaveData.Settings_Background);

        Click(40, 58); // Font type, then Font3
        Click(40, 110);
        Assert.Equal(["Font3"], PointsModule.SaveData.Settings_Font);

        Click(40, 84); // Cursor type: Berry (300) is locked, Interact (200) is not
        Click(40, 190);
        Assert.Empty(PointsModule.SaveData.Settings_Cursor);
        Click(40, 164);
        Assert.Equal(["CursorInteract"], PointsModule.SaveData.Settings_Cursor);
        Assert.Same(Framework.GetTexture("Cursors/CursorInteract"), lobby.Mouse.Texture);

        Assert.Contains(lobby.Apps, app => app is PointDisplay);
        Click(40, 160); // Show Score off, then on
        Host.Step();
        Assert.False(PointsModule.SaveData.Settings_Score);
        Assert.DoesNotContain(lobby.Apps, app => app is PointDisplay);
        Click(40, 160);
        Assert.True(PointsModule.SaveData.Settings_Score);
        Assert.Contains(lobby.Apps, app => app is PointDisplay);

        Click(40, 110);
        Click(40, 136);
        Click(40, 186);
        Assert.False(PointsModule.SaveData.Settings_SkipIntro);
        Assert.False(PointsModule.SaveData.Settings_Sounds);
        Assert.True(PointsModule.SaveData.Settings_MinDash);
    });
}
