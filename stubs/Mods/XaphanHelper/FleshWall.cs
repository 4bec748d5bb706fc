// Stand-in for XaphanHelper's flesh wall: a deadly wall that, once awakened, runs its advance across the room.
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.XaphanHelper.Entities;

[Tracked]
public partial class FleshWall : Entity
{
    public float Speed;

    public FleshWall(Vector2 position, float height, float speed) : base(position)
    {
        Speed = speed;
        Collider = new Hitbox(16f, height);
        Add(new PlayerCollider(player => player.Die(Vector2.UnitX * System.Math.Sign(Speed))));
    }

    public void Awaken() => Add(new Coroutine(AdvanceRoutine()));

    private IEnumerator AdvanceRoutine()
    {
        Rectangle bounds = SceneAs<Level>().Bounds;
        while (Right > bounds.Left && Left < bounds.Right)
        {
            X += Speed * Engine.DeltaTime;
            yield return null;
        }
        RemoveSelf();
    }
}
