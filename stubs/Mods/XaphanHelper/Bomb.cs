// Stand-in for XaphanHelper's bomb: a holdable bomb that explodes (goes) once told to explode immediately.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.XaphanHelper.Entities;

[Tracked]
public partial class Bomb : Actor
{
    public Holdable Hold;
    private bool shouldExplodeImmediately;

    public Bomb(Vector2 position) : base(position)
    {
        Collider = new Hitbox(8f, 8f, -4f, -8f);
        Add(Hold = new Holdable());
    }

    public override void Update()
    {
        base.Update();
        if (shouldExplodeImmediately)
            RemoveSelf();
    }
}
