/*
 * Checks map-specific mechanics of the Hat in Time extra and the Terraria and Knight maps in
 * freshly entered areas. The AHiT tests cover deathwish berries, their challenges and the collapse
 * timer. The Terraria tests cover the Skeletron fight, the swap of Xaphan save data between maps,
 * the plant percentage on pause, upgrades as debug decals, the regeneration band and the weather
 * controller's music. Helpers mark areas completed, place berries by type and find each berry's
 * text by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Deathwish;
using Celeste.Mod.CrossoverCollab.Terraria;
using Celeste.Mod.DisplayMessageCommand;
using Celeste.Mod.GameHelper;
using Celeste.Mod.XaphanHelper;
using Celeste.Mod.XaphanHelper.Entities;
using Celeste.Mod.XaphanHelper.UI_Elements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace CrossoverCollab.Tests;

public class MapMechanicsTests
{
    /// <summary>
    /// Sounds is a prefix joined with paths such as "Sounds/Timer/14".
    /// </summary>
    private const string Terraria = "CrossoverCollab/1-Submissions/Terraria", Knight = "CrossoverCollab/1-Submissions/Knight", AHiT = "CrossoverCollab/2-Extras/AHiT", Sounds = "event:/VelletraCollabs/VelletraCrossover_AHiT/";

    /// <summary>
    /// Recording mode 0 as completed before entering makes the map behave as already cleared.
    /// </summary>
    private static Level EnterCompleted(string sid, params EntityData[] entities)
    {
        AreaStats stats = new() { SID = sid };
        stats.Modes[0].Completed = true;
        SaveData.Instance.Areas.Add(stats);
        return Host.Enter(sid, entities);
    }

    /// <summary>
    /// The berries stand at y 155, just above the spawn height of 160, so one placed at x 160 is
    /// touched on arrival.
    /// </summary>
    private static EntityData Berry(int type, float x) => Host.Data("CrossoverCollab/DeathwishBerry", x, 155, ("typeIndex", type));

    private static DeathwishBerry Pon(Level level, int type) => level.Tracker.GetEntities<DeathwishBerry>().Cast<DeathwishBerry>().First(b => b.TypeIndex == type);

    /// <summary>
    /// Copies that have left the scene are skipped, and Single fails if two live texts share an id.
    /// </summary>
    private static TextDisplayInLevel Text(Level level, int i) =>
        level.Tracker.GetEntities<TextDisplayInLevel>().Cast<TextDisplayInLevel>().Single(t => t.Id == "deathwish_" + i && t.Scene != null);

    private static bool Played(string path) => Audio.Played.Any(e => e.Path == path);

    [Fact]
    public void DeathwishBerriesFollowAreStoredAndComeBackAfterDeath() => Host.Run(() =>
    {
        // Room numbering gives Berry(0) ID 1 and Berry(1) ID 2. The save already holds strawberry
        // a:2, so type 1 counts as collected before and shows cyan.
        SaveData.Instance.Areas.Add(new AreaStats { SID = AHiT, Modes = [new() { Completed = true, Strawberries = { new EntityID("a", 2) } }, new(), new()] });
        Level level = Host.Enter(AHiT, Berry(0, 160), Berry(1, 160));
        Host.Step(2);
        Assert.Equal(2, CrossoverCollabModule.Session.StoredDeathBerries.Count);
        Assert.False(CollabModule.Instance.Session.SaveAndReturnToLobbyAllowed);
        // Within two frames both berries are stored in the session, collab save-and-return is
        // disabled, and the collapse and ghost flags are set.
        Assert.True(level.Session.GetFlag("Collapse") && level.Session.GetFlag("deathwish_ghost_1"));
        Assert.Equal(Calc.HexToColor("5dffff"), Text(level, 1).Color);
        Assert.Equal(Color.White, Text(level, 0).Color);
        Assert.Equal(5, level.Tracker.GetEntities<TextDisplayInLevel>().Count);
        // After a death and 60 frames, both berries follow the respawned player again.
        Host.Player.Die(Vector2.Zero);
        Host.Step(60);
        Assert.Equal(2, Host.Player.Leader.Followers.Count);
        Assert.All(Host.Player.Leader.Followers, f => Assert.IsType<DeathwishBerry>(f.Entity));
        Assert.Equal(2, level.Tracker.GetEntities<DeathwishBerry>().Count);

        // With retry disabled, setting the third berry's flag still leaves two berries and two
        // followers. The strawberry collect sound plays once.
        level.Add(new DeathwishBerry(Host.Data("CrossoverCollab/DeathwishBerry", 160, 155, ("typeIndex", 3), ("flag", "pon")), Vector2.Zero, new EntityID("a", 9)));
        Host.Step(2);
        level.CanRetry = false;
        level.Session.SetFlag("pon");
        Host.Step(30);
        Assert.Equal(2, level.Tracker.GetEntities<DeathwishBerry>().Count);
        Assert.Equal(2, Host.Player.Leader.Followers.Count);
        Assert.Single(Audio.Played, e => e.Path == "event:/game/general/strawberry_get");
    });

    [Fact]
    public void ChallengeBerriesCollectOnSpeedAndFiveBerriesAndTheShipKills() => Host.Run(() =>
    {
        // These are berry types 5, 6 and 8, with a refill at (100, 155).
        Level level = EnterCompleted(AHiT, Berry(5, 160), Berry(6, 160), Berry(8, 160), Host.Data("refill", 100, 155));
        Host.Step(2);
        Assert.True(level.Session.GetFlag("Deathwish_Challenge_xxx"));
        DeathwishBerry six = Pon(level, 6);
        Assert.Equal(4, level.Tracker.GetEntities<TextDisplayInLevel>().Count);
        // An X speed of 900 does not collect type 8, while 1100 over two frames does and turns its
        // text gold.
        Host.Player.Speed.X = 900;
        Host.Step();
        Assert.False(Pon(level, 8).collected);
        Host.Player.Speed.X = 1100;
        Host.Step(2);
        Host.Player.Speed.X = 0;
        Assert.True(Pon(level, 8).collected);
        Assert.Equal(Color.Gold, Text(level, 3).Color);
        // Four extra strawberries do not collect type 6, and the fifth does.
        for (int i = 0; i < 4; i++) level.Session.Strawberries.Add(new EntityID("b", i));
        Host.Step(40);
        Assert.False(six.collected);
        level.Session.Strawberries.Add(new EntityID("b", 4));
        Host.Step(40);
        Assert.True(six.collected);
        Assert.Equal(Color.Gold, Text(level, 1).Color);
        // With zero dashes, moving onto the refill's spot removes the player.
        Host.Player.Dashes = 0;
        Host.Player.Position = new Vector2(100, 160);
        Host.Step(2);
        Assert.Null(Host.Player);
    });

    [Fact]
    public void CollapseBerryTimerMilestonesPauseTextAndTimeBonus() => Host.Run(() =>
    {
        Level level = EnterCompleted(AHiT, Berry(0, 60), Host.Data("strawberry", 260, 155));
        CountdownDisplay display = new(11f);
        level.Add(display);
        Host.Step(5);
        // Within five frames the 122, 82, 42 and 14 timer sounds have played but the 10 sound has
        // not. After 60 more frames the music is the Collapse sting.
        Assert.True(new[] { 122, 82, 42, 14 }.All(t => Played(Sounds + "Sounds/Timer/" + t)));
        Assert.False(Played(Sounds + "Sounds/Timer/10"));
        Host.Step(60);
        Assert.Equal(Sounds + "Stings/Collapse", level.Session.Audio.Music.Event);
        // A floor under x 200..300 holds the player at the strawberry at (260, 160).
        level.Add(new Solid(new Vector2(200, 160), 100, 8));
        Host.Player.Position = new Vector2(260, 160);
        long before = display.GetRemainingTime();
        Host.Step(20);
        // Time is measured in ticks of 10,000,000 per second, so collecting the strawberry adds
        // more than 9 seconds.
        Assert.True(display.GetRemainingTime() > before + 9 * 10000000L);
        Assert.True(Played(Sounds + "Sounds/Timer/Increase"));
        Host.Player.Position = new Vector2(60, 160);
        Host.Step(2);
        // While paused, text 4 gets a duration of 0, and unpausing makes it leave.
        Host.Press(Keys.P);
        Assert.True(level.Paused);
        Host.Step(20);
        Assert.Equal(0f, Text(level, 4).Duration);
        Host.Press(Keys.P);
        Assert.False(level.Paused);
        Assert.True(Text(level, 4).Leaving);
    });

    [Fact]
    public void BellAndFullClearTriggerLoseTheirBerries() => Host.Run(() =>
    {
        // The trigger covers x 100..116 and y 140..170, so the player at (108, 160) is inside it
        // and berry 2's text turns red.
        EntityData trigger = Host.Sized(Host.Data("CrossoverCollab/DeathwishFcTrigger", 100, 140), 16, 30);
        Level level = EnterCompleted(AHiT, Berry(0, 160), Berry(2, 160), Berry(4, 160), Host.Data("strawberry", 40, 60),
            Host.Data("CherryHelper/EntityToggleBell", 260, 155, ("flag", "bell")), trigger);
        Host.Step(2);
        Host.Player.Position = new Vector2(108, 160);
        Host.Step(2);
        Assert.Equal(Color.Red, Text(level, 2).Color);
        // At the bell, berry 4 fails. Berry 0 stays the sole follower at index 0, and the
        // objective-fail sound plays.
        Host.Player.Position = new Vector2(260, 160);
        Host.Step(40);
        Assert.Equal(Color.Red, Text(level, 4).Color);
        Assert.Equal(0, Pon(level, 0).Follower.FollowIndex);
        Assert.Single(Host.Player.Leader.Followers);
        Assert.Single(level.Tracker.GetEntities<DeathwishBerry>());
        Assert.True(Played(Sounds + "Sounds/PonObjectiveFail"));
    });

    [Fact]
    public void SkeletronTalkerSpawnsTheBossThatIsFoughtToDefeat() => Host.Run(() =>
    {
        EntityData talker = Host.Data("CrossoverCollab/SkeletronTalker", 144, 120);
        (talker.Width, talker.Height, talker.Nodes) = (32, 48, [new(150, 40), new(130, 120)]);
        // Node positions are relative to the room at (-10176, 296).
        Level level = Host.Enter(Terraria, "Dungeon4-11", new Rectangle(-10176, 296, 320, 184), null, talker);
        level.Add(new Solid(new Vector2(-10176, 456), 320, 24), new Solid(new Vector2(-9896, 296), 8, 160));
        Host.Step();
        Assert.Empty(level.Tracker.GetComponents<TalkComponent>());
        // The talker offers no TalkComponent until this flag is set.
        level.Session.SetFlag("DoNotLoadDungeon4-11:10004653");
        Host.Step();
        Host.Press(Keys.X);
        Skeletron boss = level.Entities.FindAll<Skeletron>().Single();
        // The boss appears at the room corner plus node 1 (150, 40), which is (-10026, 336). After
        // 160 frames it is centred on the corner plus node 2 (130, 120), which is (-10046, 416).
        Assert.True(Vector2.Distance(new Vector2(-10026, 336), boss.Position) < 1);
        Assert.Equal("event:/CC/CC_CyretixDiamond_BossLoop", Audio.CurrentMusic);
        Host.Step(160);
        Assert.Equal(new Vector2(-10046, 416), boss.Center);
        Assert.True(Played("event:/CC/CC_CyretixDiamond_sounds/Roar") && level.Session.GetFlag("awokenpileofbones"));
        string save = System.IO.Path.Combine(Everest.SavePath, "0.celeste");
        // The save file is deleted so that its later existence shows the win wrote a save.
        if (System.IO.File.Exists(save)) System.IO.File.Delete(save);
        HashSet<string> seen = [];
        // For up to 4000 frames, the dash is refilled, the player is set 5.5 px below the boss's
        // centre and X is pressed on even frames. Animations, health values and textbox texts are
        // recorded.
        for (int i = 0; i < 4000 && boss.Scene != null; i++)
        {
            Host.Player.Dashes = 1;
            Host.Player.Position = boss.Center + new Vector2(0, 5.5f);
            Host.Keys(i % 2 == 0 ? [Keys.X] : []);
            Host.Step();
            seen.Add(boss.Get<Sprite>().CurrentAnimationID);
            seen.Add("health" + level.Session.Counters["CC_Skeletron_Health"]);
            seen.UnionWith(level.Entities.FindAll<MiniTextbox>().Select(box => box.Text));
        }
        Assert.Null(boss.Scene);
        Assert.Subset(seen, new HashSet<string> {"crack2", "crack1", "crack0", "health20", "health8", "health0", Dialog.Clean("CC_CyretixDiamond_PileOfBonesC"), Dialog.Clean("CC_CyretixDiamond_PileOfBonesE") });
        Assert.True(level.Session.GetFlag("PileOfBonesBeaten") && level.Session.GetFlag("canEnterInDungeon"));
        Assert.False(level.Session.GetFlag("awokenpileofbones") || level.Session.GetFlag("skeletronHandHint"));
        Assert.True(System.IO.File.Exists(save));
        // After dying and respawning, talking again shows the F dialog and spawns no boss.
        Host.Player.Die(Vector2.Zero, true);
        Host.Keys();
        Host.Step(60);
        Host.Press(Keys.X);
        Assert.Contains(level.Entities.FindAll<MiniTextbox>(), box => box.Text == Dialog.Clean("CC_TordeRen_PileOfBonesF"));
        Assert.Empty(level.Entities.FindAll<Skeletron>());
    });

    [Fact]
    public void TerrariaMapsKeepTheirXaphanDataAndPauseShowsThePercentage() => Host.Run(() =>
    {
        // Entering Terraria clears the fish list.
        PointsModule.SaveData.fishes.Add(new Fish("bass", 1));
        Host.Enter(Terraria);
        Assert.Empty(PointsModule.SaveData.fishes);
        XaphanModule.ModSaveData.SavedFlags.Add("CrossoverCollab/1-Submissions_Upgrade_Bombs");
        // Entering Knight at a checkpoint empties the Xaphan flags. Entering Terraria then moves
        // "knight" into XaphanHK and restores Terraria's own Bombs flag.
        Host.Enter(Knight, "a", new Rectangle(0, 0, 320, 184), "a");
        Assert.Empty(XaphanModule.ModSaveData.SavedFlags);
        XaphanModule.ModSaveData.SavedFlags.Add("knight");
        Level level = Host.Enter(Terraria, "a", new Rectangle(0, 0, 320, 184), "a");
        Assert.Contains("knight", PointsModule.SaveData.XaphanHK.SavedFlags);
        HashSet<string> flags = XaphanModule.ModSaveData.SavedFlags;
        Assert.Equal(["CrossoverCollab/1-Submissions_Upgrade_Bombs"], flags);
        // Three more upgrades, a heart, two strawberries and a Drone give "3 %" on pause. That
        // value is stored as the best percentage.
        foreach (string upgrade in new[] { "WaveBeam", "IceBeam", "ScrewAttack" }) flags.Add("CrossoverCollab/1-Submissions_Upgrade_" + upgrade);
        flags.Add("CrossoverCollab/1-Submissions_Ch24_heart1");
        level.Session.Strawberries.UnionWith([new EntityID("a", 3), new EntityID("a", 155)]);
        level.Add(new Drone(new Vector2(40, 40)));
        Host.Step();
        Assert.False(CollabModule.Instance.Session.SaveAndReturnToLobbyAllowed);
        Host.Press(Keys.P);
        Host.Step(15);
        TextDisplayInLevel[] texts = level.Tracker.GetEntities<TextDisplayInLevel>().Cast<TextDisplayInLevel>().ToArray();
        Assert.Equal("3 %", texts.Single(t => t.Id == "plants_info").Text);
        Assert.Contains(texts, t => t.Id == "drone_info");
        Assert.Equal(3, PointsModule.SaveData.terrariaBestPercent);
        Host.Press(Keys.P);
        Assert.All(texts, t => Assert.True(t.Leaving));
        // The command prints to the console, which is captured in a StringWriter and then
        // restored.
        TextWriter console = Console.Out;
        StringWriter printed = new();
        Console.SetOut(printed);
        Engine.Commands.ExecuteCommand("crossover_plant_stats", []);
        Console.SetOut(console);
        Assert.StartsWith("Clear: 3 % (", printed.ToString());
    });

    [Fact]
    public void TerrariaUpgradesBecomeDebugDecalsAndTheBandRefillsOnTheGround() => Host.Run(() =>
    {
        Level level = Host.Enter(Terraria, Host.Data("XaphanHelper/UpgradeCollectable", 80, 40, ("customSprite", "x"), ("upgrade", "Bombs")));
        Dictionary<string, object> decal = GameHelperExports.GenerateDebugDecals(level.Session, level.Session.LevelData).Single();
        // (10, 5) is the collectable's (80, 40) divided by 8. The data joins customSprite and the
        // upgrade name, and the Knight map yields no decals.
        Assert.Equal((new Vector2(10, 5), "x/Bombs", 4f), ((Vector2)decal["position"], (string)decal["data"], (float)decal["scaleX"]));
        level.Add(new Solid(new Vector2(0, 160), 320, 24));
        Host.Player.Dashes = 0;
        Host.Step();
        // On the ground, dashes refill only once BandOfRegeneration is set.
        Assert.Equal(0, Host.Player.Dashes);
        level.Session.SetFlag("BandOfRegeneration");
        Host.Step();
        Assert.Equal(1, Host.Player.Dashes);
        level = Host.Enter(Knight, Host.Data("XaphanHelper/UpgradeCollectable", 80, 40));
        Assert.Empty(GameHelperExports.GenerateDebugDecals(level.Session, level.Session.LevelData));
    });

    /// <summary>
    /// The controller takes its chances and cooldown from the attributes, and its behaviour depends
    /// on the room name.
    /// </summary>
    private static Level Weather(string room, params (string, object)[] attrs) =>
        Host.Enter(Terraria, room, new Rectangle(0, 0, 320, 184), null, Host.Data("CrossoverCollab/WeatherMusicController", 0, 0, attrs));

    private static int StepUntil(System.Func<bool> done)
    {
        int frames = 0;
        // Steps up to 600 frames, asserts the condition held and returns the number of frames
        // taken.
        for (; frames < 600 && !done(); frames++) Host.Step();
        Assert.True(done());
        return frames;
    }

    [Fact]
    public void WeatherStartsAndStopsRainWithItsMusicAfterTheCooldownAndPartiesOverrule() => Host.Run(() =>
    {
        // rainChance 10000 starts rain with its music. Rain ends no sooner than 110 frames later,
        // switching to sunny weather and overworld music.
        Level level = Weather("Forest-1", ("rainChance", 10000), ("weatherCooldown", 2));
        Session session = level.Session;
        StepUntil(() => session.GetFlag("weatherRain"));
        Assert.Equal("event:/CC/CC_TordeRen_Rain", Audio.CurrentMusic);
        Assert.False(session.GetFlag("weatherSunny"));
        Assert.True(StepUntil(() => !session.GetFlag("weatherRain")) >= 110);
        Assert.True(session.GetFlag("weatherSunny"));
        Assert.Equal("event:/CC/CC_TordeRen_Overworld", Audio.CurrentMusic);
        // PartyCenter overrides the weather music on the next frame.
        session.SetFlag("PartyCenter");
        Host.Step();
        Assert.Equal("event:/CC/CC_TordeRen_Party", Audio.CurrentMusic);
    });

    [Fact]
    public void WeatherOfSnowDesertAndBiomeRoomsAndFog() => Host.Run(() =>
    {
        Session session = Weather("Snow-2", ("snowChance", 10000)).Session;
        StepUntil(() => session.GetFlag("weatherSnow"));
        Assert.Equal("event:/CC/CC_TordeRen_Snow", Audio.CurrentMusic);
        // With sandstormChance 0, no sandstorm starts and the desert music plays. EchoChamber
        // silences the music.
        session = Weather("Desert-1", ("sandstormChance", 0)).Session;
        Host.Step(70);
        Assert.False(session.GetFlag("weatherSandstorm"));
        Assert.Equal("event:/CC/CC_TordeRen_Desert", Audio.CurrentMusic);
        session.SetFlag("EchoChamber");
        Host.Step();
        Assert.Equal("event:/none", session.Audio.Music.Event);
        // Crimson and Jungle rooms pick their biome music in the first frame.
        session = Weather("Crimson-3", ("rainChance", 0)).Session;
        Host.Step();
        Assert.Equal("event:/CC/CC_TordeRen_Corruption", Audio.CurrentMusic);
        session = Weather("Jungle-3", ("rainChance", 0)).Session;
        Host.Step();
        Assert.Equal("event:/CC/CC_TordeRen_Jungle", Audio.CurrentMusic);
    });
}
