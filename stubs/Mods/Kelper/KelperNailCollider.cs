// Stand-in for Kelper's nail collider: a component whose entity (or own hitbox) the player's nail hits, calling HitAction.
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Kelper.Components;

[Tracked]
public partial class KelperNailCollider : Component
{
    public Func<Player, Vector2, bool> HitAction;
    public Collider Collider;

    public KelperNailCollider(Func<Player, Vector2, bool> hitAction, Collider collider = null) : base(false, false)
    {
        HitAction = hitAction;
        Collider = collider;
    }

    public static KelperNailCollider CreateCollider(Func<Player, Vector2, bool> hitAction, Collider collider = null) => new(hitAction, collider);

    public bool Check(Player player)
    {
        if (Entity == null || !Entity.Collidable)
            return false;
        Collider entityCollider = Entity.Collider;
        Entity.Collider = Collider ?? entityCollider;
        bool result = player.CollideCheck(Entity);
        Entity.Collider = entityCollider;
        return result;
    }
}
