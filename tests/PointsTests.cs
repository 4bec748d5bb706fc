/*
 * Drives the points save data through levels and console commands. Hearts award points once, and
 * only for the collab's maps; the total sets a flag at each fifty; fish are priced and sold; money
 * is spent. Lobby tests check that the current room's saved furniture follows the save data and
 * that the lobby scale follows the window. Pet tests place a floor and step frames to watch its
 * animations, and the last tests cover the lobby flag controller and the return-to-room pause
 * button.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.Pets;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace CrossoverCollab.Tests;

public class PointsTests
{
    private const string Lobby = "CrossoverCollab/0-Lobbies/0-Lobby", Other = "CrossoverCollab/0-Lobbies/1-Other";

    private static PointSaveData Save => PointsModule.SaveData;

    /// <summary>
    /// Registers an empty map under the SID when it is unknown, so RegisterHeartGem can run for
    /// maps with no level files.
    /// </summary>
    private static AreaKey Area(string sid) => new((AreaData.Get(sid) ?? AreaData.Register(sid, new MapData(default))).ID);

    /// <summary>
    /// Null when no furniture of that name is in the level; throws if two pieces share the name.
    /// </summary>
    private static Furniture Piece(Level level, string name) => level.Entities.FindAll<Furniture>().SingleOrDefault(f => f.Name == name);

    /// <summary>The player resizes the game's window.</summary>
    private static void Resize(int width, int height)
    {
        Engine.Graphics.PreferredBackBufferWidth = width;
        Engine.Graphics.PreferredBackBufferHeight = height;
        Engine.Graphics.ApplyChanges();
    }

    [Fact]
    public void HeartOfASubmissionGivesItsPointsOnceAndTheConsoleChangesTheTotals() => Host.Run(() =>
    {
        // After two steps the black gem at 160,152 is expected to be collected, giving 20 points
        // and the Dadish_heart flag.
        Level level = Host.Enter("CrossoverCollab/1-Submissions/Dadish", Host.Data("blackGem", 160, 152));
        Host.Step(2);
        Assert.True(level.Session.HeartGem);
        Assert.Contains("Dadish_heart", Save.Flags);
        Assert.Equal(20, Save.pointsTotal);
        // Registering the same heart again must leave the total at 20.
        SaveData.Instance.RegisterHeartGem(level.Session.Area);
        Assert.Equal(20, Save.pointsTotal);
        GameHost.SaveAndUnload();
        SaveData.Instance = null; // as a new run: only the files remain
        GameHost.LoadSaveAndMod(Host.ModRoot, typeof(CrossoverCollabModule).Assembly);
        Host.Enter("CrossoverCollab/1-Submissions/Dadish", Host.Data("blackGem", 160, 152));
        Host.Step(2);
        Assert.Equal(20, Save.pointsTotal);
        // 20 from the heart plus 30 gives 50, which sets points50; the 25 given as money does not
        // add to the points.
        Engine.Commands.ExecuteCommand("crossover_give_points", ["30"]);
        Engine.Commands.ExecuteCommand("crossover_give_money", ["25"]);
        Assert.Equal(50, Save.pointsTotal);
        Assert.Contains("points50", Save.Flags);
        // Against a total of 50, CheckPoints(20) passes and 51 fails; after 10 of the 25 money is
        // spent, 15 is left, so CheckMoney accepts an amount equal to the balance and rejects one
        // above it.
        Assert.Equal((true, false), (Save.CheckPoints(20), Save.CheckPoints(51)));
        Assert.Equal(25, Save.GetMoney());
        Save.SpendMoney(10);
        Assert.Equal((15, true, false), (Save.GetMoney(), Save.CheckMoney(15), Save.CheckMoney(16)));
    });

    [Fact]
    public void HeartPointsOnlyForTheCollabsSetsAndEveryFiftySetsItsFlag() => Host.Run(() =>
    {
        // A map outside the collab's SID awards nothing and sets no flag.
        SaveData.Instance.RegisterHeartGem(Area("OtherMod/1-Maps/Dadish"));
        Assert.Equal(0, Save.pointsTotal);
        Assert.Empty(Save.Flags);
        // This heart is worth 70, which crosses 50 and sets points50; the Ralnotro_B heart then
        // adds 30, for 100.
        SaveData.Instance.RegisterHeartGem(Area("CrossoverCollab/2-Extras/Brutal_Orchestra"));
        Assert.Equal(70, Save.pointsTotal);
        Assert.Equal(["Brutal_Orchestra_heart", "points50"], Save.Flags.Order());
        SaveData.Instance.RegisterHeartGem(Area("CrossoverCollab/1-Submissions/Ralnotro_B"));
        Assert.Equal(100, Save.pointsTotal);
        // Raising the total from 100 to 1100 is expected to leave exactly twenty flags starting
        // with points.
        Save.AddPoints(1000);
        Assert.Equal(20, Save.Flags.Count(f => f.StartsWith("points")));
    });

    [Fact]
    public void FishAreCountedValuedAndSold() => Host.Run(() =>
    {
        // The two bass entries make three fish worth 10 plus 20, and cod adds one worth 5, so the
        // unsold value is 35.
        Save.AddFish("bass", 1, 10);
        Save.AddFish("bass", 2, 20);
        Save.AddFish("cod", 1, 5);
        Assert.Equal(3, Save.GetFishAmount("bass"));
        Assert.Equal(30, Save.GetFishPrice("bass"));
        Assert.Equal(35, Save.TotalFishValue(false));
        // Selling by name sells only cod, for 5, and leaves none; selling everything then yields
        // the other 30 and leaves nothing.
        Assert.Equal(5, Save.TotalFishValue(true, "cod"));
        Assert.Equal(0, Save.GetFishAmount("cod"));
        Assert.Equal(30, Save.TotalFishValue(true));
        Assert.Equal(0, Save.TotalFishValue(false));
    });

    [Fact]
    public void LobbyGetsHeartFlagsAndItsSavedFurnitureFollowsTheSaveData() => Host.Run(() =>
    {
        Save.AddFlag("Dadish_heart");
        // The lamp is saved for the other lobby, so it must not appear here.
        Save.AddFurniture("chair", "objects/CC/chair", 40, 150, 1, 1, 0, Lobby);
        Save.AddFurniture("lamp", "objects/CC/lamp", 0, 0, 1, 1, 0, Other);
        Level level = Host.Enter(Lobby);
        Assert.True(level.Session.GetFlag("Dadish_heart"));
        Assert.Equal(new Vector2(40, 150), Piece(level, "chair").Position);
        Assert.Null(Piece(level, "lamp"));
        Assert.Equal(6f, PointsModule.Instance.lobbyScale);
        // The check runs after resizing back but before any step, so 8 is the scale worked out
        // during the step at 2560×1440.
        Resize(2560, 1440);
        Host.Step();
        Resize(1920, 1080);
        Assert.Equal(8f, PointsModule.Instance.lobbyScale);
        Save.AddFurniture("table", "objects/CC/table", 80, 150, 2, 2, 0, Lobby);
        Save.MoveFurniture("chair", 60, 140);
        Save.ShowHide("chair");
        // Two steps let the lobby pick up the new table, the moved chair and the hidden chair from
        // the save data.
        Host.Step(2);
        Assert.NotNull(Piece(level, "table"));
        Assert.Equal(new Vector2(60, 140), Piece(level, "chair").Position);
        Assert.False(Piece(level, "chair").Visible);
        Save.RemoveFurniture("table");
        Host.Step(2);
        Assert.Null(Piece(level, "table"));
    });

    [Fact]
    public void FurnitureComesBackAfterARoomReloadAndNewPiecesStillAppearAfterRemovals() => Host.Run(() =>
    {
        Save.AddFurniture("chair", "objects/CC/chair", 40, 150, 1, 1, 0, Lobby);
        Save.AddFurniture("table", "objects/CC/table", 80, 150, 1, 1, 0, Lobby);
        Save.AddFurniture("lamp", "objects/CC/lamp", 0, 0, 1, 1, 0, Other);
        Level level = Host.Enter(Lobby);
        level.Reload();
        Host.Step(2);
        Assert.NotNull(Piece(level, "chair"));
        Save.RemoveFurniture("table");
        Host.Step(2);
        Save.AddFurniture("bed", "objects/CC/bed", 100, 150, 1, 1, 0, Lobby);
        Host.Step(2);
        // The chair and the bed remain after the table is removed, so a piece added after a
        // removal still spawns.
        Assert.Equal(2, level.Entities.FindAll<Furniture>().Count);
        Level other = Host.Enter(Other);
        Save.AddFurniture("rug", "objects/CC/rug", 100, 150, 1, 1, 0, Other);
        Host.Step(2);
        Assert.NotNull(Piece(other, "rug"));
    });

    /// <summary>
    /// Adds a floor at y 160, turns the pet on and steps two frames so it spawns, then returns its
    /// sprite for animation checks.
    /// </summary>
    private static Sprite PetIn(Level level)
    {
        level.Add(new Solid(new Vector2(0, 160), 320, 24));
        CrossoverCollabModule.Settings.PetEnabled = true;
        Host.Step(2);
        return level.Tracker.GetEntity<Pet>().Get<Sprite>();
    }

    [Fact]
    public void PetWalksWaitsFliesSleepsAndGoesWhenDisabled() => Host.Run(() =>
    {
        Level level = Host.Enter("OtherMod/1-Maps/Garden");
        Sprite sprite = PetIn(level);
        Pet pet = level.Tracker.GetEntity<Pet>();
        Assert.Equal(new Vector2(160, 152), pet.Position);
        Host.Player.X = 260;
        Host.Step(60);
        // After 60 frames following the player to x 260, the pet should stop 20 to 30 pixels short
        // of it.
        Assert.InRange(pet.X, 230, 240);
        Host.Player.Y = 100;
        Host.Step(20);
        // For 20 frames after the player rises to y 100, the pet keeps walking on the floor; 30
        // frames later it flies above 152.
        Assert.Equal(("Walk", 152f), (sprite.CurrentAnimationID, pet.Y));
        Host.Step(30);
        Assert.Equal("Fly", sprite.CurrentAnimationID);
        Assert.True(pet.Y < 152);
        Host.Player.Y = 160;
        // With the player back on the floor, 540 frames are enough for the pet to fall asleep.
        Host.Step(540);
        Assert.StartsWith("Sleep", sprite.CurrentAnimationID);
        CrossoverCollabModule.Settings.PetEnabled = false;
        Host.Step(2);
        Assert.Null(level.Tracker.GetEntity<Pet>());
    });

    [Fact]
    public void PetEatsCollectedBerriesButNotGoldenOnesAndCelebratesAHeart() => Host.Run(() =>
    {
        Level level = Host.Enter("OtherMod/1-Maps/Orchard", Host.Data("strawberry", 40, 100), Host.Data("goldenBerry", 80, 100), Host.Data("blackGem", 200, 152));
        Sprite sprite = PetIn(level);
        level.Entities.FindAll<Strawberry>().Single(b => b.Golden).OnCollect();
        Host.Step(30);
        Assert.Equal("Walk", sprite.CurrentAnimationID);
        level.Entities.FindAll<Strawberry>().Single(b => !b.Golden).OnCollect();
        Host.Step(12);
        // A normal berry starts a Strawberry animation within 12 frames, and the pet walks again
        // within 60 more.
        Assert.StartsWith("Strawberry", sprite.CurrentAnimationID);
        Host.Step(60);
        Assert.Equal("Walk", sprite.CurrentAnimationID);
        // Moving the player onto the black gem at x 200 should start the pet's LevelComplete
        // animation.
        Host.Player.X = 200;
        Host.Step();
        Assert.StartsWith("LevelComplete", sprite.CurrentAnimationID);
    });

    [Fact]
    public void LobbyFlagControllerCopiesTheSaveFlagIntoTheSession() => Host.Run(() =>
    {
        Save.AddFlag("door_open");
        Level level = Host.Enter(Lobby,
            Host.Data("CrossoverCollab/LobbyFlagToNormalFlagController", 0, 0, ("lobbyFlag", "door_open")));
        Assert.True(level.Session.GetFlag("door_open"));
    });

    [Fact]
    public void PauseMenuReturnsToTheRoom() => Host.Run(() =>
    {
        Level level = Host.Enter(Lobby, Host.Data("strawberry", 160, 150), Host.Data("CrossoverCollab/ReturnToRoomController", 0, 0,
            ("menuIndex", 1), ("dialogID", "CrossoverCollab_ReturnToRoom"), ("flagsToUnset", "a,b"), ("sound", "event:/ui/back"),
            ("loseFollowers", true), ("roomName", "hub"), ("introType", "Respawn"), ("closestSpawnX", 300), ("closestSpawnY", 20)));
        // The player is expected to land on the hub spawn at 300,420 rather than the first one
        // listed, at 20,560.
        LevelData hub = new("hub", new Rectangle(0, 400, 320, 184)) { Spawns = { new Vector2(20, 560), new Vector2(300, 420) } };
        level.Session.MapData.Levels.Add(hub);
        level.Session.SetFlag("a");
        Host.Step(2);
        Assert.Single(Host.Player.Leader.Followers);
        Host.Press(Keys.P);
        TextMenu menu = level.Entities.FindFirst<TextMenu>();
        // The controller's button is expected right after Save and Quit, so pressing Down once
        // more than that index selects it.
        int saveQuit = menu.Items.FindIndex(i => i is TextMenu.Button b && b.Label == Dialog.Clean("menu_pause_savequit"));
        Assert.Equal(Dialog.Clean("CrossoverCollab_ReturnToRoom"), Assert.IsType<TextMenu.Button>(menu.Items[saveQuit + 1]).Label);
        for (int i = 0; i <= saveQuit; i++) Host.Press(Keys.Down);
        Host.Press(Keys.Enter);
        Assert.False(level.Paused);
        Assert.Null(level.Entities.FindFirst<TextMenu>());
        Assert.False(level.Session.GetFlag("a"));
        Assert.Contains(Audio.Played, e => e.Path == "event:/ui/back");
        Assert.Empty(Host.Player.Leader.Followers);
        Assert.Equal("hub", level.Session.Level);
        Assert.Equal(new Vector2(300, 420), Host.Player.Position);
    });

    [Fact]
    public void NoReturnButtonWhileThePreventionFlagIsSet() => Host.Run(() =>
    {
        Level level = Host.Enter(Lobby, Host.Data("CrossoverCollab/ReturnToRoomController", 0, 0,
            ("preventionFlag", "boss"), ("menuIndex", 1), ("dialogID", "CrossoverCollab_ReturnToRoom"), ("roomName", "a")));
        level.Session.SetFlag("boss");
        Host.Press(Keys.P);
        // With the prevention flag set, the menu has only three items, so no return button is
        // added.
        Assert.Equal(3, level.Entities.FindFirst<TextMenu>().Items.Count);
    });
}
