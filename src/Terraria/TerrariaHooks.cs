/*
 * Keeps XaphanHelper save data separate for three collab maps, tracks the Terraria map's
 * completion percentage and shows it while paused. On each level load the live Xaphan data is
 * stored under the previously played map and the current map's stored copy is loaded in, or reset
 * on a fresh start. Each frame in the Terraria map, save-and-return is blocked while a Drone
 * exists, pause overlays are shown or hidden, and a session flag refills the dash on the ground.
 * Hook and Unhook add and remove the same four handlers and must be called as a pair.
 */
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.DisplayMessageCommand;
using Celeste.Mod.Entities;
using Celeste.Mod.GameHelper.Entities;
using Celeste.Mod.XaphanHelper;
using Celeste.Mod.XaphanHelper.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.CrossoverCollab.Terraria;

public static class TerrariaHooks
{
    public const string TERRARIA_SID = "CrossoverCollab/1-Submissions/Terraria";
    private const string HK_SID = "CrossoverCollab/1-Submissions/Knight";
    private const string TERRACRAFT_SID = "CrossoverCollab/1-Submissions/Terracraft";
    private const string XAPHAN_UPGRADE = "XaphanHelper/UpgradeCollectable";
    /// <summary>
    /// Each prefix is joined with an entry of the matching array below to form the saved flag name
    /// looked up in XaphanModule.ModSaveData.SavedFlags.
    /// </summary>
    private const string PLANT_PREFIX = "CrossoverCollab/1-Submissions_Ch24_";
    private const string UPGRADE_PREFIX = "CrossoverCollab/1-Submissions_Upgrade_";
    private const string FLAG_PREFIX = "CrossoverCollab/1-Submissions_";

    /// <summary>
    /// With 96 entries, these make up most of the 151 items in the completion total.
    /// </summary>
    private static readonly string[] PLANTS = [
        "collectable_guidecritter",
        "collectable_mechanickey",
        "collectable_wrench",
        "crimsonheart00",
        "crimsonheart01",
        "crimsonheart02",
        "crimsonheart03",
        "crimsonheart04",
        "crimsonplant00",
        "crimsonplant01",
        "crimsonplant02",
        "crimsonplant03",
        "crimsonplant04",
        "crimsonplant05",
        "goldenPole",
        "goodPole",
        "hasPole",
        "lavaPole",
        "heart1",
        "heart2",
        "heart3",
        "heart4",
        "heart5",
        "heart6",
        "heart7",
        "heart8",
        "heart9",
        "jungleplant00",
        "jungleplant01",
        "jungleplant02",
        "jungleplant03",
        "jungleplant04",
        "jungleplant05",
        "jungleplant06",
        "jungleplant07",
        "jungleplant08",
        "jungleplant09",
        "jungleplant10",
        "jungleplant11",
        "jungleplant12",
        "mana1",
        "mana2",
        "mana3",
        "mana4",
        "mana5",
        "mana6",
        "mana7",
        "mana8",
        "mana9",
        "mana10",
        "oceanplant00",
        "oceanplant01",
        "oceanplant02",
        "oceanplant03",
        "oceanplant04",
        "oceanplant05",
        "oceanplant06",
        "oceanplant07",
        "oceanplant08",
        "snowplant00",
        "snowplant01",
        "snowplant02",
        "snowplant03",
        "snowplant04",
        "snowplant05",
        "snowplant06",
        "snowplant07",
        "snowplant08",
        "snowplant09",
        "snowplant10",
        "snowplant11",
        "sunkenplant00",
        "sunkenplant01",
        "sunkenplant02",
        "sunkenplant03",
        "sunkenplant04",
        "sunkenplant05",
        "undergroundplant00",
        "undergroundplant01",
        "undergroundplant02",
        "undergroundplant03",
        "undergroundplant04",
        "undergroundplant05",
        "undergroundplant06",
        "undergroundplant07",
        "undergroundplant08",
        "undergroundplant09",
        "undergroundplant10",
        "undergroundplant11",

        "underworldplant00",
        "underworldplant01",
        "underworldplant02",
        "underworldplant03",
        "underworldplant04",
        "underworldplant05",
        "underworldplant06",
    ];

    private static readonly string[] UPGRADES = [
        "WaveBeam",
        "LongBeam",
        "SpiderMagnet",
        "DroneTeleport",
        "EtherealDash",
        "MegaBombs",
        "PulseRadar",
        "ClimbingKit",
        "DashBoots",
        "JumpBoost",
        "GoldenFeather",
        "SpaceJump",
        "HoverJet",
        "GravityJacket",
        "VariaJacket",
        "PowerGrip",
        "Bombs",
        "ScrewAttack",
        "RemoteDrone",
        "Binoculars",
        "PortableStation",
        "IceBeam",
        "LightningDash",
    ];

    private static readonly string[] FLAGS = [
        "Can_Open_Map",
    ];

    /// <summary>
    /// BERRIES is a fixed count in the denominator, while the numerator counts session strawberries
    /// whose ID is not GOLDEN_ID.
    /// </summary>
    private const int BERRIES = 31;
    private const int GOLDEN_ID = 155;

    /// <summary>
    /// Zero means no overlay is up; it accumulates while paused, and is set to 101 once the
    /// overlays appear so the show step runs only once per pause.
    /// </summary>
    private static float PauseTimer;
    private static TextDisplayInLevel plantsInfo;
    private static TextDisplayInLevel droneInfo;

    /// <summary>
    /// Any SID other than the three maps, including a null last-played value, matches no case and
    /// stores nothing.
    /// </summary>
    private static void SetStorage(string sid, XaphanModuleSaveData save)
    {
        switch (sid)
        {
            case TERRARIA_SID:
                PointsModule.SaveData.XaphanTerraria = save;
                break;
            case HK_SID:
                PointsModule.SaveData.XaphanHK = save;
                break;
            case TERRACRAFT_SID:
                PointsModule.SaveData.XaphanTerracraft = save;
                break;
        }
    }

    /// <summary>
    /// Returns the stored copy or a new empty one for the three maps, and null for any other map,
    /// which tells LevelLoader to leave Xaphan data alone.
    /// </summary>
    private static XaphanModuleSaveData GetStorage(string sid)
    {
        return sid switch
        {
            TERRARIA_SID => PointsModule.SaveData.XaphanTerraria ?? new XaphanModuleSaveData(),
            HK_SID => PointsModule.SaveData.XaphanHK ?? new XaphanModuleSaveData(),
            TERRACRAFT_SID => PointsModule.SaveData.XaphanTerracraft ?? new XaphanModuleSaveData(),
            _ => null,
        };
    }

    private static void LevelLoader(On.Celeste.LevelLoader.orig_ctor orig, LevelLoader self, Session session, Vector2? startingPosition)
    {
        // The original constructor runs first, so the swap happens after the session is set up.
        orig(self, session, startingPosition);
        XaphanModuleSaveData toStore = GetStorage(session.Area.SID);
        if (toStore == null)
        {
            return;
        }
        string current = session.Area.SID;
        string last = PointsModule.SaveData.XaphanLastPlayed;
        // Recorded before the comparisons below, which use the local copy in last.
        PointsModule.SaveData.XaphanLastPlayed = current;

        if (current != last)
        {
            Logger.Info("CrossoverCollab", $"Storing previous Xaphan data for {last}");
            // Saves the live Xaphan data, which belongs to the map played before, into that map's
            // slot before it is replaced below.
            SetStorage(last, XaphanModule.ModSaveData);
        }

        // A fresh start in the first room clears both the live data and the stored slot; the
        // Terraria map also clears its fish list.
        if (session.FirstLevel && session.StartedFromBeginning && session.JustStarted)
        {
            Logger.Info("CrossoverCollab", $"Resetting Xaphan data for {current}");
            XaphanModule.Instance._SaveData = new XaphanModuleSaveData();
            SetStorage(current, new XaphanModuleSaveData());
            if (current == TERRARIA_SID)
            {
                PointsModule.SaveData.fishes = [];
            }
        }
        else if (current == last)
        {
            // The live data already belongs to this map, as the same map was the last one loaded.
            Logger.Info("CrossoverCollab", $"Not changing Xaphan data for {current}");
        }
        else
        {
            Logger.Info("CrossoverCollab", $"Swapping Xaphan data for {current}");
            // Loads this map's stored data, which is a new empty object if nothing was stored yet.
            XaphanModule.Instance._SaveData = toStore;
        }
    }

    /// <summary>
    /// Only in the Terraria map, each Xaphan upgrade entity becomes an image decal at its position
    /// divided by 8, scaled by 4, with a texture path built from its customSprite and upgrade
    /// attributes. Every other entity returns null.
    /// </summary>
    private static Dictionary<string, object> GenerateDebugDecal(Session session, LevelData level, EntityData entity)
    {
        if (!TERRARIA_SID.Equals(session.Area.SID))
        {
            return null;
        }
        if (entity.Name.Equals(XAPHAN_UPGRADE))
        {
            return new Dictionary<string, object>()
            {
                { "type", "Image" },
                { "position", entity.Position / 8 },
                { "data", entity.Attr("customSprite", "") + "/" + entity.Attr("upgrade", "") },
                { "scaleX", 4f },
                { "scaleY", 4f },
                { "color", Color.White },
            };
        }
        return null;
    }

    internal static int UpdatePlantStats(Level level, bool goldenCollect = false)
    {
        // 96 plants, 23 upgrades, 1 flag and 31 berries give a total of 151.
        int total = PLANTS.Length + UPGRADES.Length + FLAGS.Length + BERRIES;
        int collectables = PLANTS.Count(p => XaphanModule.ModSaveData.SavedFlags.Contains(PLANT_PREFIX + p))
            + UPGRADES.Count(p => XaphanModule.ModSaveData.SavedFlags.Contains(UPGRADE_PREFIX + p))
            + FLAGS.Count(p => XaphanModule.ModSaveData.SavedFlags.Contains(FLAG_PREFIX + p))
            + level.Session.Strawberries.Count(s => s.ID != GOLDEN_ID);
        // Integer math that multiplies first and truncates: 75 of 151 gives 7500 / 151 = 49.
        int clear = 100 * collectables / total;
        // The best percentage only ever rises here.
        if (clear > PointsModule.SaveData.terrariaBestPercent)
        {
            PointsModule.SaveData.terrariaBestPercent = clear;
        }
        // On a golden collect with a full clear, plays the strawberry sound and stores 101, above
        // any full-clear value of 100.
        if (goldenCollect && clear >= 100)
        {
            Player player = level.Tracker.GetEntity<Player>();
            if (player != null)
            {
                Audio.Play("event:/game/general/strawberry_get", player.Position, "colour", 2f, "count", 100f);
            }
            PointsModule.SaveData.terrariaBestPercent = 101;
        }
        return clear;
    }

    [Command("crossover_plant_stats", "Shows the Terraria map's clear percentage and what is missing.")]
    internal static void PlantStatsCommand()
    {
        // Repeats the UpdatePlantStats math but keeps plants, upgrades with flags, and berries
        // apart so each can be logged, without changing the saved best.
        int total = PLANTS.Length + UPGRADES.Length + FLAGS.Length + BERRIES;
        int plants = PLANTS.Count(p => XaphanModule.ModSaveData.SavedFlags.Contains(PLANT_PREFIX + p));
        int others = UPGRADES.Count(p => XaphanModule.ModSaveData.SavedFlags.Contains(UPGRADE_PREFIX + p))
            + FLAGS.Count(p => XaphanModule.ModSaveData.SavedFlags.Contains(FLAG_PREFIX + p));
        int berries = ((Level)Engine.Scene).Session.Strawberries.Count(s => s.ID != GOLDEN_ID);
        int collectables = plants + others + berries;
        int clear = 100 * collectables / total;
        Engine.Commands.Log($"Clear: {clear} % ({collectables} / {total})", Color.Green);
        Engine.Commands.Log($"{others} / {UPGRADES.Length + FLAGS.Length} Upgrades", Color.White);
        Engine.Commands.Log($"{plants} / {PLANTS.Length} Collectables", Color.White);
        Engine.Commands.Log($"{berries} / {BERRIES} Berries", Color.White);
        Engine.Commands.Log($"Best clear: {PointsModule.SaveData.terrariaBestPercent} %", Color.Gold);
        // Lists names only when 25 or fewer non-berry items remain. For example, 110 of the 120
        // non-berry items collected leaves 10, so the list is shown. Missing berries are never
        // listed.
        if (total - BERRIES - plants - others <= 25)
        {
            Engine.Commands.Log($"", Color.White);
            Engine.Commands.Log($"Missing:", Color.Red);
            Engine.Commands.Log(string.Join(", ", UPGRADES.Where(p => !XaphanModule.ModSaveData.SavedFlags.Contains(UPGRADE_PREFIX + p))), Color.Red);
            Engine.Commands.Log(string.Join(", ", PLANTS.Where(p => !XaphanModule.ModSaveData.SavedFlags.Contains(PLANT_PREFIX + p))), Color.Red);
            Engine.Commands.Log(string.Join(", ", FLAGS.Where(p => !XaphanModule.ModSaveData.SavedFlags.Contains(FLAG_PREFIX + p))), Color.Red);
        }
    }

    private static void PlantsInfoText(Level level, bool show, int percent = 0)
    {
        if (show)
        {
            plantsInfo?.RemoveSelf();
            // Any existing overlay is removed first so only one exists. The number passed is
            // picked by the speedrun clock setting, and the text turns gold at 100 percent or
            // more.
            level.Add(plantsInfo = new TextDisplayInLevel("plants_info", $"{percent} %", 1f, Settings.Instance.SpeedrunClock switch
            {
                SpeedrunType.Timer => 230,
                SpeedrunType.Chapter => 250,
                _ => 180,
            }, true, 0, percent < 100 ? Color.White : Color.Gold, false));
        }
        else if (plantsInfo != null)
        {
            // The overlay's transitionOut method is called through DynamicData, and the reference
            // is dropped so the next show creates a new one.
            DynamicData.For(plantsInfo).Invoke("transitionOut");
            plantsInfo = null;
        }
    }

    private static void DroneInfoText(Level level, bool show)
    {
        if (show)
        {
            // Same show and hide pattern as PlantsInfoText, for the message that save-and-return
            // is off while a Drone exists.
            droneInfo?.RemoveSelf();
            level.Add(droneInfo = new TextDisplayInLevel("drone_info", "Save and Return to Lobby\nis disabled as Drone", 0.8f, 980, true, 0, Color.White, false));
        }
        else if (droneInfo != null)
        {
            DynamicData.For(droneInfo).Invoke("transitionOut");
            droneInfo = null;
        }

    }

    private static void OnLevelUpdate(Level level)
    {
        if (level.Session.Area.SID == TERRARIA_SID)
        {
            bool noDrone = level.Tracker.GetEntity<Drone>() == null;
            // Set every frame, so save-and-return comes back as soon as no Drone is tracked.
            CollabModule.Instance.Session.SaveAndReturnToLobbyAllowed = noDrone;
            // The overlays also show while a FleshWall has a Coroutine component, even when not
            // paused. The unpause branch below is skipped in that case.
            if (level.Paused || level.Tracker.GetEntity<FleshWall>()?.Get<Coroutine>() != null)
            {
                // Recomputed every frame in this state, which also keeps the best percentage up to
                // date.
                int percent = UpdatePlantStats(level);
                PauseTimer += Engine.DeltaTime;
                // The overlays appear after 0.2 seconds. Jumping to 101 puts the timer past the
                // 100 limit, so this block does not fire again until the reset below.
                if (PauseTimer >= 0.2f && PauseTimer < 100f)
                {
                    PauseTimer = 101;
                    PlantsInfoText(level, true, percent);
                    if (!noDrone)
                    {
                        DroneInfoText(level, true);
                    }
                }
            }
            else if (!level.Paused && PauseTimer > 0)
            {
                // Reached only when not paused and no FleshWall coroutine is found, so both
                // overlays close together.
                PauseTimer = 0;
                PlantsInfoText(level, false);
                DroneInfoText(level, false);
            }
        }
    }

    private static void OnPlayerUpdate(Player player)
    {
        Session session = player.SceneAs<Level>().Session;
        // With the flag set in the Terraria map, the dash is refilled on every frame the player is
        // on the ground.
        if (session.Area.SID == TERRARIA_SID && session.GetFlag("BandOfRegeneration") && player.OnGround())
        {
            player.RefillDash();
        }
    }

    public static void Hook()
    {
        On.Celeste.LevelLoader.ctor += LevelLoader;
        Everest.Events.Level.OnAfterUpdate += OnLevelUpdate;
        Everest.Events.Player.OnAfterUpdate += OnPlayerUpdate;
        CrossoverCollabModule.GameHelperImports.AddGenerateDebugDecalEvent(GenerateDebugDecal);
    }

    public static void Unhook()
    {
        On.Celeste.LevelLoader.ctor -= LevelLoader;
        Everest.Events.Level.OnAfterUpdate -= OnLevelUpdate;
        Everest.Events.Player.OnAfterUpdate -= OnPlayerUpdate;
        CrossoverCollabModule.GameHelperImports.RemoveGenerateDebugDecalEvent(GenerateDebugDecal);
    }
}
