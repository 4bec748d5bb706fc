// Stand-in for Celeste's Actor, Solid and Water: actors move pixel by pixel and stop against solids; water is where
// the player swims.
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

[Tracked(true)]
public partial class Actor : Entity
{
    private Vector2 movementCounter;

    public Actor(Vector2 position) : base(position) { }

    public bool OnGround(int downCheck = 1) => CollideCheck<Solid>(Position + Vector2.UnitY * downCheck);

    public bool OnGround(Vector2 at, int downCheck = 1) => CollideCheck<Solid>(at + Vector2.UnitY * downCheck);

    /// <summary>Moves by moveH (sub-pixels kept for later); true when a solid stopped it.</summary>
    public bool MoveH(float moveH)
    {
        movementCounter.X += moveH;
        int move = (int)Math.Round(movementCounter.X, MidpointRounding.ToEven);
        if (move == 0) return false;
        movementCounter.X -= move;
        return MoveExact(new Point(Math.Sign(move), 0), Math.Abs(move));
    }

    /// <summary>Moves by moveV (sub-pixels kept for later); true when a solid stopped it.</summary>
    public bool MoveV(float moveV)
    {
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y, MidpointRounding.ToEven);
        if (move == 0) return false;
        movementCounter.Y -= move;
        return MoveExact(new Point(0, Math.Sign(move)), Math.Abs(move));
    }

    private bool MoveExact(Point step, int pixels)
    {
        Vector2 direction = step.ToVector2();
        for (; pixels > 0; pixels--)
        {
            if (CollideCheck<Solid>(Position + direction))
            {
                if (step.X != 0) movementCounter.X = 0f;
                else movementCounter.Y = 0f;
                return true;
            }
            Position += direction;
        }
        return false;
    }
}

[Tracked(true)]
public partial class Solid : Entity
{
    public Solid(Vector2 position, float width, float height) : base(position) => Collider = new Hitbox(width, height);
}

[Tracked]
public partial class Water : Entity
{
    public Water(Vector2 position, float width, float height) : base(position) => Collider = new Hitbox(width, height);
}
