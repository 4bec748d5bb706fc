// Stand-in for Monocle's colliders (Celeste's engine): rectangles (Hitbox), with overlap checks.
using Microsoft.Xna.Framework;

namespace Monocle;

public abstract partial class Collider
{
    public Entity Entity { get; private set; }
    public Vector2 Position;

    internal void Added(Entity entity) => Entity = entity;
    internal void Removed() => Entity = null;

    public abstract float Width { get; }
    public abstract float Height { get; }
    public float Left => Position.X;
    public float Top => Position.Y;
    public float Right => Left + Width;
    public float Bottom => Top + Height;
    public float CenterX => Left + Width / 2f;
    public float CenterY => Top + Height / 2f;

    public float AbsoluteLeft => Entity != null ? Entity.X + Left : Left;
    public float AbsoluteTop => Entity != null ? Entity.Y + Top : Top;
    public float AbsoluteRight => AbsoluteLeft + Width;
    public float AbsoluteBottom => AbsoluteTop + Height;
    public Rectangle Bounds => new Rectangle((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height);

    public abstract bool Collide(Rectangle rect);
    public abstract void Render(Camera camera, Color color);

    /// <summary>
    /// This stub tests against the other collider's Bounds, truncated to whole numbers; Monocle
    /// picks the check by collider type and keeps float edges.
    /// </summary>
    public bool Collide(Collider other) => Collide(other.Bounds);
}

public partial class Hitbox : Collider
{
    private readonly float width;
    private readonly float height;

    public Hitbox(float width, float height, float x = 0, float y = 0)
    {
        this.width = width;
        this.height = height;
        Position = new Vector2(x, y);
    }

    public override float Width => width;
    public override float Height => height;

    public override bool Collide(Rectangle rect) =>
        AbsoluteRight > rect.Left && AbsoluteBottom > rect.Top && AbsoluteLeft < rect.Right && AbsoluteTop < rect.Bottom;

    public override void Render(Camera camera, Color color) =>
        Draw.HollowRect(AbsoluteLeft, AbsoluteTop, Width, Height, color);
}

public static partial class Collide
{
    public static bool Check(Entity a, Entity b) =>
        a != b && a.Collidable && b.Collidable && a.Collider != null && b.Collider != null && a.Collider.Collide(b.Collider);
}
