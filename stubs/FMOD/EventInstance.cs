// Stand-in for FMOD Studio's EventInstance: one playing event or snapshot, kept as its path, playback state and parameters
// (no sound device; Audio records what was played).
using System.Collections.Generic;
using FMOD;

namespace FMOD.Studio;

public enum PLAYBACK_STATE
{
    PLAYING,
    SUSTAINING,
    STOPPED,
    STARTING,
    STOPPING
}

public enum STOP_MODE
{
    ALLOWFADEOUT,
    IMMEDIATE
}

public partial class EventInstance
{
    public string Path { get; }
    private readonly Dictionary<string, float> parameters = new();
    private bool released;
    private PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;

    public EventInstance(string path) => Path = path;

    public bool isValid() => !released;

    public RESULT start()
    {
        if (released) return RESULT.ERR_INVALID_HANDLE;
        state = PLAYBACK_STATE.PLAYING;
        return RESULT.OK;
    }

    public RESULT stop(STOP_MODE mode)
    {
        if (released) return RESULT.ERR_INVALID_HANDLE;
        state = PLAYBACK_STATE.STOPPED;
        return RESULT.OK;
    }

    public RESULT release()
    {
        if (released) return RESULT.ERR_INVALID_HANDLE;
        state = PLAYBACK_STATE.STOPPED;
        released = true;
        return RESULT.OK;
    }

    public RESULT getPlaybackState(out PLAYBACK_STATE state)
    {
        state = this.state;
        return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
    }

    public RESULT setParameterValue(string name, float value)
    {
        if (released) return RESULT.ERR_INVALID_HANDLE;
        parameters[name] = value;
        return RESULT.OK;
    }

    public RESULT getParameterValue(string name, out float value, out float finalvalue)
    {
        parameters.TryGetValue(name, out value);
        finalvalue = value;
        return released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
    }
}
