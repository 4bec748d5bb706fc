// Stand-in for Celeste's Audio and SFX: no sound device, so every played event, snapshot and music change is
// recorded (Played, Snapshots, CurrentMusic) as FMOD event instances that keep their path and parameters.
using System.Collections.Generic;
using FMOD.Studio;
using Microsoft.Xna.Framework;

namespace Celeste;

public static partial class Audio
{
    public static readonly List<EventInstance> Played = new();
    public static readonly List<EventInstance> Snapshots = new();
    public static EventInstance CurrentMusicEventInstance { get; private set; }
    public static string CurrentMusic => CurrentMusicEventInstance?.Path;

    public static EventInstance Play(string path) => Play(path, Vector2.Zero);

    /// <summary>Plays the event with up to two parameters; an empty path plays nothing.</summary>
    public static EventInstance Play(string path, Vector2 position, string param = null, float value = 0f, string param2 = null, float value2 = 0f)
    {
        if (string.IsNullOrEmpty(path)) return null;
        EventInstance instance = new EventInstance(path);
        if (param != null) instance.setParameterValue(param, value);
        if (param2 != null) instance.setParameterValue(param2, value2);
        Played.Add(instance);
        return instance;
    }

    /// <summary>A snapshot, kept in Snapshots until released (no sound device, so start changes nothing).</summary>
    public static EventInstance CreateSnapshot(string name, bool start = true)
    {
        EventInstance snapshot = new EventInstance(name);
        Snapshots.Add(snapshot);
        return snapshot;
    }

    public static void ReleaseSnapshot(EventInstance snapshot)
    {
        if (snapshot != null && Snapshots.Remove(snapshot)) snapshot.release();
    }

    /// <summary>Changes the music event (null or empty stops it); false when that event already plays.</summary>
    public static bool SetMusic(string path)
    {
        if (string.IsNullOrEmpty(path)) path = null;
        if (path == CurrentMusic) return false;
        CurrentMusicEventInstance?.release();
        CurrentMusicEventInstance = path == null ? null : new EventInstance(path);
        return true;
    }

    public static void SetMusicParam(string name, float value) => CurrentMusicEventInstance?.setParameterValue(name, value);
}

public static partial class SFX
{
    /// <summary>The event path of a sound handle: the handle itself when it is already an "event:/" path.</summary>
    public static string EventnameByHandle(string handle) =>
        string.IsNullOrEmpty(handle) || handle.StartsWith("event:/") ? handle : "event:/" + handle;
}
