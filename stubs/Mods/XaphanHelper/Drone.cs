// Stand-in for XaphanHelper's remote drone: the drone the player steers while it is out (found through the tracker).
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.XaphanHelper.Entities;

[Tracked]
public partial class Drone : Actor
{
    public Drone(Vector2 position) : base(position) => Collider = new Hitbox(8f, 8f, -4f, -8f);
}
