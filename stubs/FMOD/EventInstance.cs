// Stand-in for FMOD Studio's EventInstance: one playing event or snapshot, kept as its path and parameters
// (no sound device; Audio records what was played).
using System.Collections.Generic;
using FMOD;

namespace FMOD.Studio;

public partial class EventInstance
{
    public string Path { get; }
    private readonly Dictionary<string, float> parameters = new();
    private bool released;

    public EventInstance(string path) => Path = path;

    public RESULT release()
    {
        if (released) return RESULT.ERR_INVALID_HANDLE;
        released = true;
        return RESULT.OK;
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
