// Stand-in for Monocle's colliders (Celeste's engine): rectangles (Hitbox) and circles, with overlap checks.
using System;
using Microsoft.Xna.Framework;

namespace Monocle;

public abstract partial class Collider
{
    public Entity Entity { get; private set; }
    public Vector2 Position;

    internal virtual void Added(Entity entity) => Entity = entity;
    internal virtual void Removed() => Entity = null;

    public abstract float Width { get; set; }
    public abstract float Height { get; set; }
    public abstract float Left { get; set; }
    public abstract float Top { get; set; }
    public float Right { get => Left + Width; set => Left = value - Width; }
    public float Bottom { get => Top + Height; set => Top = value - Height; }
    public float CenterX { get => Left + Width / 2f; set => Left = value - Width / 2f; }
    public float CenterY { get => Top + Height / 2f; set => Top = value - Height / 2f; }
    public Vector2 Center => new Vector2(CenterX, CenterY);

    public Vector2 AbsolutePosition => Entity != null ? Entity.Position + Position : Position;
    public float AbsoluteLeft => Entity != null ? Entity.X + Left : Left;
    public float AbsoluteTop => Entity != null ? Entity.Y + Top : Top;
    public float AbsoluteRight => AbsoluteLeft + Width;
    public float AbsoluteBottom => AbsoluteTop + Height;
    public Rectangle Bounds => new Rectangle((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height);

    public abstract bool Collide(Vector2 point);
    public abstract bool Collide(Rectangle rect);
    public abstract Collider Clone();
    public abstract void Render(Camera camera, Color color);

    public bool Collide(Entity entity) => entity.Collider != null && Collide(entity.Collider);

    public bool Collide(Collider other)
    {
        if (other is Hitbox box)
            return Collide(box.Bounds);
        if (other is Circle circle)
            return circle.Collide(this);
        return false;
    }
}

public partial class Hitbox : Collider
{
    private float width;
    private float height;

    public Hitbox(float width, float height, float x = 0, float y = 0)
    {
        this.width = width;
        this.height = height;
        Position = new Vector2(x, y);
    }

    public override float Width { get => width; set => width = value; }
    public override float Height { get => height; set => height = value; }
    public override float Left { get => Position.X; set => Position.X = value; }
    public override float Top { get => Position.Y; set => Position.Y = value; }

    public override bool Collide(Vector2 point) =>
        point.X >= AbsoluteLeft && point.X < AbsoluteRight && point.Y >= AbsoluteTop && point.Y < AbsoluteBottom;

    public override bool Collide(Rectangle rect) =>
        AbsoluteRight > rect.Left && AbsoluteBottom > rect.Top && AbsoluteLeft < rect.Right && AbsoluteTop < rect.Bottom;

    public override Collider Clone() => new Hitbox(width, height, Position.X, Position.Y);

    public override void Render(Camera camera, Color color) =>
        Draw.HollowRect(AbsoluteLeft, AbsoluteTop, Width, Height, color);
}

public partial class Circle : Collider
{
    public float Radius;

    public Circle(float radius, float x = 0, float y = 0)
    {
        Radius = radius;
        Position = new Vector2(x, y);
    }

    public override float Width { get => Radius * 2; set => Radius = value / 2; }
    public override float Height { get => Radius * 2; set => Radius = value / 2; }
    public override float Left { get => Position.X - Radius; set => Position.X = value + Radius; }
    public override float Top { get => Position.Y - Radius; set => Position.Y = value + Radius; }

    public override bool Collide(Vector2 point) => Vector2.DistanceSquared(AbsolutePosition, point) < Radius * Radius;

    public override bool Collide(Rectangle rect)
    {
        Vector2 c = AbsolutePosition;
        Vector2 closest = new Vector2(Math.Clamp(c.X, rect.Left, rect.Right), Math.Clamp(c.Y, rect.Top, rect.Bottom));
        return Vector2.DistanceSquared(c, closest) < Radius * Radius;
    }

    public new bool Collide(Collider other) => other is Circle circle
        ? Vector2.Distance(AbsolutePosition, circle.AbsolutePosition) < Radius + circle.Radius
        : Collide(other.Bounds);

    public override Collider Clone() => new Circle(Radius, Position.X, Position.Y);

    public override void Render(Camera camera, Color color) => Draw.Circle(AbsolutePosition, Radius, color, 8);
}

public static partial class Collide
{
    public static bool Check(Entity a, Entity b) =>
        a != b && a.Collidable && b.Collidable && a.Collider != null && b.Collider != null && a.Collider.Collide(b.Collider);
}
