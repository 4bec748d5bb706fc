// Stand-in for XaphanHelper's flesh wall: the mod only asks whether one is advancing (runs a Coroutine).
using Monocle;

namespace Celeste.Mod.XaphanHelper.Entities;

[Tracked]
public partial class FleshWall : Entity
{
}
