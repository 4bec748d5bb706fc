// Stand-in for Celeste's Session, AudioState and AudioTrackState: the state of one play of a chapter (room, flags,
// counters, collected strawberries, deaths, time, respawn point) and its music, applied to Audio.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Celeste;

public partial class AudioTrackState
{
    private string ev;
    public Dictionary<string, float> Parameters = new();

    /// <summary>The event path; changing it forgets the previous event's parameters.</summary>
    public string Event
    {
        get => ev;
        set
        {
            if (ev == value) return;
            ev = value;
            Parameters.Clear();
        }
    }

    public int Progress => (int)GetParam("progress");

    public void SetProgress(int progress) => Param("progress", progress);

    public void Layer(int index, float value) => Param("layer" + index, value);

    public void Param(string key, float value) => Parameters[key] = value;

    public float GetParam(string key) => Parameters.TryGetValue(key, out float value) ? value : 0f;
}

public partial class AudioState
{
    public AudioTrackState Music = new();

    /// <summary>Plays the music event (if it is not already playing) and sets its parameters.</summary>
    public void Apply(bool forceSixteenthNoteHack = false)
    {
        Audio.SetMusic(Music.Event);
        foreach (KeyValuePair<string, float> param in Music.Parameters)
            Audio.SetMusicParam(param.Key, param.Value);
    }
}

public partial class Session
{
    public AreaKey Area;
    public string Level;
    public Vector2? RespawnPoint;
    public AudioState Audio = new();
    public HashSet<string> Flags = new();
    public HashSet<string> LevelFlags = new();
    public Dictionary<string, int> Counters = new();
    public HashSet<EntityID> Strawberries = new();
    public HashSet<EntityID> DoNotLoad = new();
    public int Deaths;
    public int Dashes;
    public long Time;
    public bool HeartGem;
    public bool FirstLevel = true;
    public bool StartedFromBeginning;
    public bool JustStarted = true;

    /// <summary>A new play of the area, in the checkpoint's room (or the map's first room).</summary>
    public Session(AreaKey area, string checkpoint = null)
    {
        Area = area;
        StartedFromBeginning = checkpoint == null;
        Level = checkpoint ?? MapData?.StartLevel()?.Name;
    }

    public MapData MapData => AreaData.Get(Area)?.Mode.ElementAtOrDefault((int)Area.Mode)?.MapData;

    public LevelData LevelData => MapData?.Get(Level);

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true) => On.Celeste.Session.SetFlag_Hooks.Chain(SetFlagBody)(this, flag, setTo);

    private static void SetFlagBody(Session self, string flag, bool setTo)
    {
        if (setTo) self.Flags.Add(flag);
        else self.Flags.Remove(flag);
    }

    public void SetCounter(string counter, int value) => Counters[counter] = value;

    /// <summary>The room's spawn point nearest to <paramref name="at"/> (the room's top left when it has none).</summary>
    public Vector2 GetSpawnPoint(Vector2 at)
    {
        LevelData level = LevelData;
        if (level == null) return at;
        if (level.Spawns.Count == 0) return level.Position;
        return level.Spawns.OrderBy(spawn => Vector2.DistanceSquared(spawn, at)).First();
    }
}
