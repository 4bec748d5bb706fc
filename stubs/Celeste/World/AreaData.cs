// Stand-in for Celeste's AreaData registry, AreaKey and AreaMode: every chapter (its SID, level set and the map of
// each side), found by SID or by ID, where an area's ID is its index in Areas.
using System;
using System.Collections.Generic;
using System.Linq;
using Monocle;

namespace Celeste;

public enum AreaMode
{
    Normal,
    BSide,
    CSide
}

public partial struct AreaKey : IEquatable<AreaKey>
{
    public int ID;
    public AreaMode Mode;

    public AreaKey(int id, AreaMode mode = AreaMode.Normal)
    {
        ID = id;
        Mode = mode;
    }

    public string SID => AreaData.Get(ID)?.SID;
    public string LevelSet => AreaData.Get(ID)?.LevelSet;

    public bool Equals(AreaKey other) => ID == other.ID && Mode == other.Mode;
    public override bool Equals(object obj) => obj is AreaKey other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(ID, Mode);
    public override string ToString() => $"{SID ?? ID.ToString()} {Mode}";
}

public partial class ModeProperties
{
    public MapData MapData;

    public int TotalStrawberries => MapData?.Strawberries.Count ?? 0;
}

public partial class AreaData
{
    public static readonly List<AreaData> Areas = new();

    public string SID;
    public ModeProperties[] Mode = { new ModeProperties() };

    public int ID => Areas.IndexOf(this);

    /// <summary>The SID's folder: "CrossoverCollab/1-Submissions" for "CrossoverCollab/1-Submissions/Dadish".</summary>
    public string LevelSet => SID == null || !SID.Contains('/') ? "" : SID.Substring(0, SID.LastIndexOf('/'));

    /// <summary>Adds an area whose maps are given side by side (A, B, C); each map's Area becomes this area's key.</summary>
    public static AreaData Register(string sid, params MapData[] maps)
    {
        AreaData area = new AreaData { SID = sid };
        Areas.Add(area);
        area.Mode = maps.Select((map, side) =>
        {
            if (map != null) map.Area = new AreaKey(area.ID, (AreaMode)side);
            return new ModeProperties { MapData = map };
        }).ToArray();
        if (area.Mode.Length == 0) area.Mode = new[] { new ModeProperties() };
        return area;
    }

    public static AreaData Get(int id) => id >= 0 && id < Areas.Count ? Areas[id] : null;
    public static AreaData Get(AreaKey area) => Get(area.ID);
    public static AreaData Get(string sid) => Areas.FirstOrDefault(area => area.SID == sid);

    /// <summary>Starts the chapter's screen wipe over the scene, calling onComplete when it is done.</summary>
    public void DoScreenWipe(Scene scene, bool wipeIn, Action onComplete = null) => new FadeWipe(scene, wipeIn, onComplete);
}
