// Stand-in for Monocle's Ease (Celeste's engine): easing curves over t in 0..1.
using System;

namespace Monocle;

public static partial class Ease
{
    public delegate float Easer(float t);

    public static readonly Easer SineOut = t => (float)Math.Sin(t * Math.PI / 2);
    public static readonly Easer SineInOut = t => -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
    public static readonly Easer QuadIn = t => t * t;
    public static readonly Easer CubeIn = t => t * t * t;
    public static readonly Easer CubeOut = Invert(CubeIn);
    public static readonly Easer CubeInOut = Follow(CubeIn, CubeOut);
    public static readonly Easer ElasticIn = t => t is 0f or 1f ? t : -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((t * 10 - 10.75) * (2 * Math.PI / 3)));

    public static Easer Invert(Easer easer) => t => 1f - easer(1f - t);
    public static Easer Follow(Easer first, Easer second) => t => t <= 0.5f ? first(t * 2f) / 2f : second(t * 2f - 1f) / 2f + 0.5f;
}
