// Stand-in for Monocle's ParticleType and ParticleSystem (Celeste's engine): bursts of small squares that move,
// slow down and fade over their life.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle;

public partial class ParticleType
{
    /// <summary>
    /// Two color and two fade modes only; Monocle's ParticleType also has blinking and fading
    /// colors and linear and in-and-out fades.
    /// </summary>
    public enum ColorModes { Static, Choose }
    public enum FadeModes { None, Late }

    public Color Color = Color.White;
    public Color Color2 = Color.White;
    public ColorModes ColorMode;
    public FadeModes FadeMode;
    public float DirectionRange;
    public float Friction;
    public float LifeMin = 1f;
    public float LifeMax = 1f;
    public float Size = 2f;
    public float SpeedMin;
    public float SpeedMax;
}

public partial class ParticleSystem : Entity
{
    private sealed class Particle
    {
        public ParticleType Type;
        public Vector2 Position, Speed;
        public Color Color;
        public float Life, StartLife;
    }

    private readonly List<Particle> particles = new();
    private readonly int maxParticles;

    public ParticleSystem(int depth, int maxParticles)
    {
        Depth = depth;
        this.maxParticles = maxParticles;
    }

    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange)
    {
        for (int i = 0; i < amount; i++)
        {
            if (particles.Count >= maxParticles) particles.RemoveAt(0);
            // The spread is centered on angle zero (rightward), as this ParticleType has no
            // Direction; Monocle's centers it on the type's Direction.
            float angle = Calc.Random.Range(-type.DirectionRange / 2f, type.DirectionRange / 2f);
            float life = Calc.Random.Range(type.LifeMin, type.LifeMax);
            particles.Add(new Particle
            {
                Type = type,
                Position = position + new Vector2(Calc.Random.Range(-positionRange.X, positionRange.X), Calc.Random.Range(-positionRange.Y, positionRange.Y)),
                Speed = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * Calc.Random.Range(type.SpeedMin, type.SpeedMax),
                Color = type.ColorMode == ParticleType.ColorModes.Choose && Calc.Random.Next(2) == 0 ? type.Color2 : type.Color,
                Life = life,
                StartLife = life
            });
        }
    }

    public override void Update()
    {
        float dt = Engine.DeltaTime;
        foreach (Particle p in particles)
        {
            p.Life -= dt;
            p.Position += p.Speed * dt;
            p.Speed = Calc.Approach(p.Speed, Vector2.Zero, p.Type.Friction * dt);
        }
        particles.RemoveAll(p => p.Life <= 0f);
    }

    public override void Render()
    {
        foreach (Particle p in particles)
        {
            float alpha = p.Type.FadeMode == ParticleType.FadeModes.Late ? Math.Min(1f, p.Life / p.StartLife / 0.25f) : 1f;
            Draw.Rect(p.Position.X - p.Type.Size / 2f, p.Position.Y - p.Type.Size / 2f, p.Type.Size, p.Type.Size, p.Color * alpha);
        }
    }
}
