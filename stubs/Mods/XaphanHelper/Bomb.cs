// Stand-in for XaphanHelper's bomb: a holdable bomb whose fuse burns while not held, or that explodes at once when told to.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.XaphanHelper.Entities;

[Tracked]
public partial class Bomb : Actor
{
    public Holdable Hold;
    public float Fuse = 1.5f;
    public bool Exploded;
    private bool shouldExplodeImmediately;

    public Bomb(Vector2 position) : base(position)
    {
        Collider = new Hitbox(8f, 8f, -4f, -8f);
        Add(Hold = new Holdable());
    }

    public override void Update()
    {
        base.Update();
        if (!Hold.IsHeld)
            Fuse -= Engine.DeltaTime;
        if (shouldExplodeImmediately || Fuse <= 0f)
            Explode();
    }

    private void Explode()
    {
        Exploded = true;
        RemoveSelf();
    }
}
