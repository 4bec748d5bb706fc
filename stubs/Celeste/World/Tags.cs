// Stand-in for Celeste's Tags and Everest's TagsExt: entity tag bits.  Persistent entities stay when the room unloads,
// PauseUpdate ones update while paused, HUD and SubHUD ones draw in HUD space (SubHUD below HUD).
namespace Celeste;

public static partial class Tags
{
    public const int Persistent = 1 << 0;
    public const int PauseUpdate = 1 << 1;
    public const int TransitionUpdate = 1 << 2;
    public const int HUD = 1 << 3;
}

public static partial class TagsExt
{
    public const int SubHUD = 1 << 4;
}
