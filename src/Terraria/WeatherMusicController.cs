/*
 * Picks room music and rolls random weather for rooms grouped by name prefix, recording the
 * weather in session flags and changing the music. The constructor fills static settings from the
 * entity's attributes. Update then runs once per frame in a fixed order: it ticks the three
 * weather cooldowns down, lets the fog flag and then the party flag take over the music in biome
 * rooms, and sets biome music for the second to fourth rain prefixes. Once per second it rolls
 * weather for the room's biome. Because the cooldowns are static, a weather timer keeps running
 * across later instances of this entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.Utils;

namespace Celeste.Mod.CrossoverCollab.Terraria;

[CustomEntity("CrossoverCollab/WeatherMusicController"), Tracked(false)]
public class WeatherMusicController : Entity
{
    /// <summary>
    /// Most settings are static, so each newly constructed controller overwrites them for every
    /// instance.
    /// </summary>
    private static string partyMusic;
    private static string fogMusic;
    private static string snowRooms;
    private static string desertRooms;
    private static string rainRooms;
    private List<string> rainRoomAreas;
    private List<string> rainRoomAreasNoMusicChange = new List<string>();
    private static string snowMusic;
    private static string desertMusic;
    private static string rainMusic;
    private static string oceanMusic;
    private static string jungleMusic;
    private static string crimsonMusic;
    private static string overworldMusic;
    /// <summary>
    /// Split from the same comma list as rainRoomAreas: index 0 gets rain/overworld music, while 1,
    /// 2 and 3 get crimson, jungle and ocean music.
    /// </summary>
    private static string[] rainRoomPrefixes;
    /// <summary>
    /// Chances are out of 10000 per one-second roll, so the default 15 gives a 0.15% chance each
    /// second, about one start every 667 seconds on average.
    /// </summary>
    private static int rainChance;
    private static int snowChance;
    private static int sandstormChance;
    private static string partyFlag;
    private static string fogFlag;
    private static string rainFlag;
    private static string sunnyFlag;
    private static string snowFlag;
    private static string sandstormFlag;
    /// <summary>
    /// Seconds left before that weather may change again; 0 means a change is allowed.
    /// </summary>
    private static float rainCooldown;
    private static float snowCooldown;
    private static float sandstormCooldown;
    /// <summary>
    /// Length handed to the next cooldown, jittered by up to about 10% after each use.
    /// </summary>
    private static float weatherCooldown;
    /// <summary>
    /// The configured length, used to undo the accumulated jitter once per hour of scene time.
    /// </summary>
    private static float weatherCooldownOriginal;

    public WeatherMusicController(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        partyMusic = data.Attr("partyMusic", "event:/CC/CC_TordeRen_Party");
        fogMusic = data.Attr("fogMusic", "event:/none");
        snowRooms = data.Attr("snowRooms", "Snow");
        desertRooms = data.Attr("desertRooms", "Desert");
        rainRooms = data.Attr("rainRooms", "Forest,Crimson,Jungle,Ocean");
        // Trim keeps entries such as "Forest, Crimson" matching room names without a leading
        // space.
        rainRoomAreas = rainRooms.Split(',').Select(room => room.Trim()).ToList();
        rainRoomAreasNoMusicChange = rainRooms.Split(',').Select(room => room.Trim()).Skip(1).ToList();
        snowMusic = data.Attr("snowMusic", "event:/CC/CC_TordeRen_Snow");
        desertMusic = data.Attr("desertMusic", "event:/CC/CC_TordeRen_Desert");
        rainMusic = data.Attr("rainMusic", "event:/CC/CC_TordeRen_Rain");
        overworldMusic = data.Attr("overworldMusic", "event:/CC/CC_TordeRen_Overworld");
        oceanMusic = data.Attr("oceanMusic", "event:/CC/CC_TordeRen_Ocean");
        jungleMusic = data.Attr("jungleMusic", "event:/CC/CC_TordeRen_Jungle");
        crimsonMusic = data.Attr("crimsonMusic", "event:/CC/CC_TordeRen_Corruption");
        // Split always yields at least one element, so index 0 exists even when the list has no
        // comma.
        rainRoomPrefixes = rainRooms.Split(',').Select(room => room.Trim()).ToArray();
        rainChance = data.Int("rainChance", 15);
        snowChance = data.Int("snowChance", 12);
        sandstormChance = data.Int("sandstormChance", 8);
        // Both start at the configured value, default 30 seconds.
        weatherCooldown = weatherCooldownOriginal = data.Float("weatherCooldown", 30);
        partyFlag = data.Attr("partyFlag", "PartyCenter");
        fogFlag = data.Attr("fogFlag", "EchoChamber");
        rainFlag = data.Attr("rainFlag", "weatherRain");
        sunnyFlag = data.Attr("sunnyFlag", "weatherSunny");
        snowFlag = data.Attr("snowFlag", "weatherSnow");
        sandstormFlag = data.Attr("sandstormFlag", "weatherSandstorm");
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Session session = SceneAs<Level>().Session;
    }

    public override void Update()
    {
        base.Update();
        Level level = SceneAs<Level>();
        Session session = level.Session;
        string levelName = level.Session.LevelData.Name;

        // Subtraction can overshoot below zero; the next frame clamps it to exactly 0, which the
        // == 0 checks below need. For example, 0.01 left with a 0.0167 frame step becomes -0.0067,
        // then 0 one frame later.
        if (rainCooldown > 0) rainCooldown -= Engine.DeltaTime; else rainCooldown = 0;
        if (sandstormCooldown > 0) sandstormCooldown -= Engine.DeltaTime; else sandstormCooldown = 0;
        if (snowCooldown > 0) snowCooldown -= Engine.DeltaTime; else snowCooldown = 0;

        // Without this reset, repeated jitter would let the cooldown drift far from its configured
        // length.
        if (Scene.OnInterval(60 * 60.0f /* One In-Game Hour */)) { weatherCooldown = weatherCooldownOriginal; }

        // Fog is checked before the party flag and returns early, so fog music wins when both
        // flags are set in a biome room.
        if (session.GetFlag(fogFlag))
        {
            if (levelName.StartsWith(snowRooms) || levelName.StartsWith(rainRooms) || levelName.StartsWith(desertRooms) || rainRoomAreas.Any(prefix => levelName.StartsWith(prefix)))
            {
                if (session.Audio.Music.Event != fogMusic)
                {
                    Logger.Log(LogLevel.Info, "CrossoverCollab", "The ghosts of your past deaths are proud of you.");
                    session.Audio.Music.Event = SFX.EventnameByHandle(fogMusic);
                    session.Audio.Apply();
                    session.SetFlag(rainFlag, false);
                    session.SetFlag(sunnyFlag, true);
                    session.SetFlag(snowFlag, false);
                    session.SetFlag(sandstormFlag, false);
                }
                return;
            }
        }

        // Outside biome rooms neither flag returns, so normal handling continues below.
        if (session.GetFlag(partyFlag))
        {
            if (levelName.StartsWith(snowRooms) || levelName.StartsWith(rainRooms) || levelName.StartsWith(desertRooms) || rainRoomAreas.Any(prefix => levelName.StartsWith(prefix)))
            {
                if (session.Audio.Music.Event != partyMusic)
                {
                    Logger.Log(LogLevel.Info, "CrossoverCollab", "There's a party!");
                    session.Audio.Music.Event = SFX.EventnameByHandle(partyMusic);
                    session.Audio.Apply();
                    session.SetFlag(rainFlag, false);
                    session.SetFlag(sunnyFlag, true);
                    session.SetFlag(snowFlag, false);
                    session.SetFlag(sandstormFlag, false);
                }
                return;
            }
        }

        // These run every frame, outside the once-per-second roll, so entering a crimson, jungle
        // or ocean room switches the music at once. The Length guards allow lists with fewer than
        // four entries.
        if (rainRoomPrefixes.Length > 1 && levelName.StartsWith(rainRoomPrefixes[1]) && session.Audio.Music.Event != crimsonMusic && !session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
        {
            session.Audio.Music.Event = SFX.EventnameByHandle(crimsonMusic);
            session.Audio.Apply();
        }
        if (rainRoomPrefixes.Length > 2 && levelName.StartsWith(rainRoomPrefixes[2]) && session.Audio.Music.Event != jungleMusic && !session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
        {
            session.Audio.Music.Event = SFX.EventnameByHandle(jungleMusic);
            session.Audio.Apply();
        }
        if (rainRoomPrefixes.Length > 3 && levelName.StartsWith(rainRoomPrefixes[3]) && session.Audio.Music.Event != oceanMusic && !session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
        {
            session.Audio.Music.Event = SFX.EventnameByHandle(oceanMusic);
            session.Audio.Apply();
        }

        // OnInterval(1) is true on the frame the scene's active time crosses a whole second, so
        // rolls happen about once per second.
        if (Scene.OnInterval(1)) // Roll for biome weather effects.
        {
            if (rainRoomAreas.Any(prefix => levelName.StartsWith(prefix))) // Normal, Jungle, Ocean, Crimson.
            {
                // Rain can only start when it is not already raining and the rain cooldown has run
                // out.
                if (Calc.Random.Next(10000) < rainChance && !session.GetFlag(rainFlag) && rainCooldown == 0)
                {
                    Logger.Log(LogLevel.Info, "CrossoverCollab", "It's starting to rain! Better bring an umbrella.");
                    // Only rooms of the first prefix switch to rain music; the other rain biomes
                    // keep their own music and only get the flags.
                    if (levelName.StartsWith(rainRoomPrefixes[0]) && !session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
                    {
                        session.Audio.Music.Event = SFX.EventnameByHandle(rainMusic);
                        session.Audio.Apply();
                    }
                    session.SetFlag(rainFlag, true);
                    session.SetFlag(sunnyFlag, false);
                    session.SetFlag(snowFlag, false);
                    session.SetFlag(sandstormFlag, false);
                    // Starting rain arms the cooldown, so rain lasts about weatherCooldown seconds
                    // before the block below ends it.
                    rainCooldown = weatherCooldown;
                    // Next's upper bound is exclusive, so 30 gives a value from 27 to 32. The cast
                    // truncates, so 27 next gives a value from 24 to 28.
                    weatherCooldown = Calc.Random.Next((int)(weatherCooldown - weatherCooldown / 10), (int)(weatherCooldown + weatherCooldown / 10));
                }
                // A rain that has just started has a nonzero cooldown, so it cannot end on the
                // same tick. Ending rain re-arms the cooldown, which also keeps a dry spell going
                // for at least that long.
                if (rainCooldown == 0 && session.GetFlag(rainFlag))
                {
                    Logger.Log(LogLevel.Info, "CrossoverCollab", "It's a nice day outside! You should go touch some grass.");
                    if (levelName.StartsWith(rainRoomPrefixes[0]) && !session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
                    {
                        session.Audio.Music.Event = SFX.EventnameByHandle(overworldMusic);
                        session.Audio.Apply();
                    }
                    session.SetFlag(rainFlag, false);
                    session.SetFlag(sunnyFlag, true);
                    session.SetFlag(snowFlag, false);
                    session.SetFlag(sandstormFlag, false);
                    rainCooldown = weatherCooldown;
                    weatherCooldown = Calc.Random.Next((int)(weatherCooldown - weatherCooldown / 10), (int)(weatherCooldown + weatherCooldown / 10));
                }
                else if (session.Audio.Music.Event != rainMusic && session.Audio.Music.Event != overworldMusic)
                {
                    if (rainRoomPrefixes.Length > 1 && levelName.StartsWith(rainRoomPrefixes[1]) && !session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
                    {
                        session.Audio.Music.Event = SFX.EventnameByHandle(crimsonMusic);
                    }
                    else if (rainRoomPrefixes.Length > 2 && levelName.StartsWith(rainRoomPrefixes[2]) && !session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
                    {
                        session.Audio.Music.Event = SFX.EventnameByHandle(jungleMusic);
                    }
                    else if (rainRoomPrefixes.Length > 3 && levelName.StartsWith(rainRoomPrefixes[3]) && !session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
                    {
                        session.Audio.Music.Event = SFX.EventnameByHandle(oceanMusic);
                    }
                    else if (!session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
                    {
                        session.Audio.Music.Event = SFX.EventnameByHandle(overworldMusic);
                    }
                    else if (session.GetFlag(fogFlag))
                    {
                        session.Audio.Music.Event = SFX.EventnameByHandle(fogMusic);
                    }
                    else if (session.GetFlag(partyFlag))
                    {
                        session.Audio.Music.Event = SFX.EventnameByHandle(partyMusic);
                    }

                    // Runs whichever branch set the event, and also clears the weather flags that
                    // belong to other biomes.
                    session.Audio.Apply();
                    session.SetFlag(snowFlag, false);
                    session.SetFlag(sandstormFlag, false);
                }
            }
            else if (levelName.StartsWith(snowRooms)) // Snow.
            {
                // Unlike rain, this roll does not check whether snow is already on; snow that is
                // on usually has its cooldown running, which blocks the roll.
                if (Calc.Random.Next(10000) < snowChance && snowCooldown == 0)
                {
                    Logger.Log(LogLevel.Info, "CrossoverCollab", "It's snowing today! Gingerbread men are your friends.");
                    session.SetFlag(rainFlag, false);
                    session.SetFlag(sunnyFlag, false);
                    session.SetFlag(snowFlag, true);
                    session.SetFlag(sandstormFlag, false);
                    snowCooldown = weatherCooldown;
                    weatherCooldown = Calc.Random.Next((int)(weatherCooldown - weatherCooldown / 10), (int)(weatherCooldown + weatherCooldown / 10));
                }
                // Ending snow clears all four flags, including sunny, whereas ending rain sets
                // sunny.
                if (snowCooldown == 0 && session.GetFlag(snowFlag))
                {
                    Logger.Log(LogLevel.Info, "CrossoverCollab", "It's not snowing anymore. Your bones appreciate it.");
                    session.SetFlag(rainFlag, false);
                    session.SetFlag(sunnyFlag, false);
                    session.SetFlag(snowFlag, false);
                    session.SetFlag(sandstormFlag, false);
                    snowCooldown = weatherCooldown;
                    weatherCooldown = Calc.Random.Next((int)(weatherCooldown - weatherCooldown / 10), (int)(weatherCooldown + weatherCooldown / 10));
                }
                else if (session.Audio.Music.Event != snowMusic)
                {
                    if (!session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
                    {
                        Logger.Log(LogLevel.Info, "CrossoverCollab", "Applying Snow music!");
                        session.Audio.Music.Event = SFX.EventnameByHandle(snowMusic);
                        session.Audio.Apply();
                    }

                    session.SetFlag(rainFlag, false);
                    session.SetFlag(sandstormFlag, false);
                }

                // Reapplied on every roll tick in snow rooms, whether or not the branch above
                // already set it.
                session.Audio.Music.Event = SFX.EventnameByHandle(snowMusic);
                session.Audio.Apply();
            }
            else if (levelName.StartsWith(desertRooms)) // Desert.
            {
                // The sandstorm roll mirrors the snow roll, using its own chance and cooldown.
                if (Calc.Random.Next(10000) < sandstormChance && sandstormCooldown == 0)
                {
                    Logger.Log(LogLevel.Info, "CrossoverCollab", "Did you know? Sandstorms attract scorpions. So fun!");
                    session.SetFlag(rainFlag, false);
                    session.SetFlag(sunnyFlag, false);
                    session.SetFlag(snowFlag, false);
                    session.SetFlag(sandstormFlag, true);
                    sandstormCooldown = weatherCooldown;
                    weatherCooldown = Calc.Random.Next((int)(weatherCooldown - weatherCooldown / 10), (int)(weatherCooldown + weatherCooldown / 10));
                }
                // As with snow, the end clears all four flags and re-arms the cooldown.
                if (sandstormCooldown == 0 && session.GetFlag(sandstormFlag))
                {
                    Logger.Log(LogLevel.Info, "CrossoverCollab", "The desert is now less lethal. Only the infinite heat remains. Good luck.");
                    session.SetFlag(rainFlag, false);
                    session.SetFlag(sunnyFlag, false);
                    session.SetFlag(snowFlag, false);
                    session.SetFlag(sandstormFlag, false);
                    sandstormCooldown = weatherCooldown;
                    weatherCooldown = Calc.Random.Next((int)(weatherCooldown - weatherCooldown / 10), (int)(weatherCooldown + weatherCooldown / 10));
                    // Returning here skips the desert music reapply below for this tick only.
                    return;
                }
                else if (session.Audio.Music.Event != desertMusic)
                {
                    if (!session.GetFlag(partyFlag) && !session.GetFlag(fogFlag))
                    {
                        Logger.Log(LogLevel.Info, "CrossoverCollab", "Applying Desert music!");
                        session.Audio.Music.Event = SFX.EventnameByHandle(desertMusic);
                        session.Audio.Apply();
                    }

                    session.SetFlag(snowFlag, false);
                    session.SetFlag(rainFlag, false);
                }

                // Reapplied on every roll tick in desert rooms that didn't just end a sandstorm.
                session.Audio.Music.Event = SFX.EventnameByHandle(desertMusic);
                session.Audio.Apply();
            }
        }
    }
}
