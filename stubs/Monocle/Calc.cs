// Stand-in for Monocle's Calc (Celeste's engine): the maths helpers and the shared Random the mod calls.
using System;
using Microsoft.Xna.Framework;

namespace Monocle;

public static partial class Calc
{
    public static Random Random = new Random();

    public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
    public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);

    public static Vector2 Clamp(Vector2 value, float left, float top, float right, float bottom) =>
        new Vector2(Clamp(value.X, left, right), Clamp(value.Y, top, bottom));

    public static float Approach(float value, float target, float maxMove) =>
        value > target ? Math.Max(value - maxMove, target) : Math.Min(value + maxMove, target);

    public static Vector2 Approach(Vector2 value, Vector2 target, float maxMove)
    {
        if (maxMove == 0f || value == target) return value;
        Vector2 diff = target - value;
        return diff.Length() < maxMove ? target : value + Vector2.Normalize(diff) * maxMove;
    }

    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);

    public static float ClampedMap(float value, float min, float max, float newMin = 0f, float newMax = 1f) =>
        MathHelper.Clamp((value - min) / (max - min), 0f, 1f) * (newMax - newMin) + newMin;

    public static Vector2 Floor(this Vector2 value) => new Vector2((float)Math.Floor(value.X), (float)Math.Floor(value.Y));

    public static float Range(this Random random, float min, float max) => min + (float)random.NextDouble() * (max - min);

    public static Vector2 SafeNormalize(this Vector2 vector) =>
        vector == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(vector);

    /// <summary>"rrggbb" (optionally with a leading '#') to a Color; characters that are not hex digits count as 0.</summary>
    public static Color HexToColor(this string hex)
    {
        hex = hex.TrimStart('#');
        int Channel(int i) => i + 2 <= hex.Length ? Digit(hex[i]) * 16 + Digit(hex[i + 1]) : 0;
        return new Color(Channel(0), Channel(2), Channel(4));
    }

    private static int Digit(char c) => c switch
    {
        >= '0' and <= '9' => c - '0',
        >= 'a' and <= 'f' => c - 'a' + 10,
        >= 'A' and <= 'F' => c - 'A' + 10,
        _ => 0
    };
}
