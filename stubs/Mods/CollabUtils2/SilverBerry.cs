// Stand-in for CollabUtils2's silver berry: a strawberry kind the full-clear rule leaves out.
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.CollabUtils2.Entities;

[CustomEntity("CollabUtils2/SilverBerry")]
[RegisterStrawberry(tracked: false, blocksCollection: true)]
public partial class SilverBerry : Strawberry
{
    public SilverBerry(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) { }
}
