// Stand-in for Celeste's SaveData, AreaStats, AreaModeStats, LevelSetStats and Assists: the save file's progress per
// area and side (deaths, strawberries, times, heart, completion), written as YAML with Everest's mod save data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Celeste.Mod;
using YamlDotNet.Serialization;

namespace Celeste;

public partial struct Assists
{
    public bool Invincible;
    public bool NoGrabbing;
}

public partial class AreaModeStats
{
    public HashSet<EntityID> Strawberries = new();
    public int TotalStrawberries;
    public bool Completed;
    public bool SingleRunCompleted;
    public int Deaths;
    public long TimePlayed;
    public long BestTime;
    public int BestDashes;
    public int BestDeaths;
    public bool HeartGem;
}

public partial class AreaStats
{
    public int ID;
    public string SID;
    public AreaModeStats[] Modes = { new(), new(), new() };

    [YamlIgnore]
    public int ID_Safe => AreaData.Get(SID)?.ID ?? ID;

    [YamlIgnore]
    public string LevelSet => AreaData.Get(ID_Safe)?.LevelSet ?? "";
}

public partial class LevelSetStats
{
    public string Name;
    public List<AreaStats> Areas = new();
}

public partial class SaveData
{
    public static SaveData Instance = new();

    public int FileSlot;
    public Assists Assists;
    public List<AreaStats> Areas = new();

    [YamlIgnore]
    public Session CurrentSession;

    /// <summary>The stats of every registered area, index = area ID (missing ones are added).</summary>
    [YamlIgnore]
    public List<AreaStats> Areas_Safe
    {
        get
        {
            for (int id = 0; id < AreaData.Areas.Count; id++)
            {
                string sid = AreaData.Areas[id].SID;
                AreaStats stats = Areas.FirstOrDefault(s => s.SID == sid) ?? new AreaStats { SID = sid };
                stats.ID = id;
                if (id < Areas.Count && Areas[id] == stats) continue;
                Areas.Remove(stats);
                Areas.Insert(id, stats);
            }
            return Areas;
        }
    }

    public AreaStats GetAreaStatsFor(AreaKey area) => Areas_Safe[area.ID];

    private AreaModeStats ModeStats(AreaKey area) => GetAreaStatsFor(area).Modes[(int)area.Mode];

    public LevelSetStats GetLevelSetStatsFor(string levelSet)
    {
        List<AreaStats> areas = Areas_Safe.Where(stats => stats.LevelSet == levelSet).ToList();
        return areas.Count == 0 ? null : new LevelSetStats { Name = levelSet, Areas = areas };
    }

    /// <summary>Whether the strawberry was ever collected in the area of the session being played.</summary>
    public bool CheckStrawberry(EntityID strawberry) =>
        CurrentSession != null && ModeStats(CurrentSession.Area).Strawberries.Contains(strawberry);

    public void AddStrawberry(AreaKey area, EntityID strawberry, bool golden)
    {
        AreaModeStats mode = ModeStats(area);
        if (mode.Strawberries.Add(strawberry)) mode.TotalStrawberries++;
    }

    public void AddDeath(AreaKey area) => ModeStats(area).Deaths++;

    public void AddTime(AreaKey area, long ticks) => ModeStats(area).TimePlayed += ticks;

    public void RegisterHeartGem(AreaKey area) =>
        On.Celeste.SaveData.RegisterHeartGem_Hooks.Chain((self, key) => self.ModeStats(key).HeartGem = true)(this, area);

    /// <summary>Records a finished run: completion, and the best deaths/dashes/time of a run from the start.</summary>
    public void RegisterCompletion(Session session)
    {
        AreaModeStats mode = ModeStats(session.Area);
        if (session.StartedFromBeginning)
        {
            if (!mode.SingleRunCompleted || session.Deaths < mode.BestDeaths) mode.BestDeaths = session.Deaths;
            if (!mode.SingleRunCompleted || session.Dashes < mode.BestDashes) mode.BestDashes = session.Dashes;
            if (!mode.SingleRunCompleted || session.Time < mode.BestTime) mode.BestTime = session.Time;
            mode.SingleRunCompleted = true;
        }
        mode.Completed = true;
    }

    /// <summary>Writes this file as YAML to Everest.SavePath/&lt;slot&gt;.celeste, then every module's save data and session.</summary>
    public void Save()
    {
        YamlFile.Write(Path.Combine(Everest.SavePath, $"{FileSlot}.celeste"), this);
        foreach (EverestModule module in Everest.Modules)
        {
            module.WriteSaveData(FileSlot);
            module.SaveSession(FileSlot);
        }
    }
}
