// Stand-in for Celeste's Settings: the game's options object, with the fields the mod reads.
namespace Celeste;

public enum SpeedrunType
{
    Off,
    Chapter,
    Timer
}

public partial class Settings
{
    public static Settings Instance = new Settings();

    public SpeedrunType SpeedrunClock = SpeedrunType.Off;
}
