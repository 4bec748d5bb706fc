// Stand-in for Monocle's Draw (Celeste's engine): a shared SpriteBatch and primitives drawn with a 1x1 white pixel.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public static partial class Draw
{
    public static SpriteBatch SpriteBatch { get; private set; }
    public static MTexture Pixel { get; private set; }

    /// <summary>Called by Engine.Initialize; makes the shared SpriteBatch and the white pixel.</summary>
    public static void Initialize(GraphicsDevice device)
    {
        SpriteBatch = new SpriteBatch(device);
        Texture2D white = new Texture2D(device, 1, 1);
        white.SetData(new[] { Color.White });
        Pixel = new MTexture(new VirtualTexture(white));
    }

    public static void Point(Vector2 at, Color color) => Rect(at.X, at.Y, 1, 1, color);

    /// <summary>
    /// The origin (0, 0.5) centres the thickness on the line; Monocle's Draw.Line uses origin zero,
    /// which puts the whole thickness on one side.
    /// </summary>
    public static void Rect(float x, float y, float width, float height, Color color) =>
        SpriteBatch.Draw(Pixel.Texture.Texture, new Vector2(x, y), null, color, 0f, Vector2.Zero, new Vector2(width, height), SpriteEffects.None, 0f);

    public static void Rect(Vector2 position, float width, float height, Color color) => Rect(position.X, position.Y, width, height, color);
    public static void Rect(Rectangle rect, Color color) => Rect(rect.X, rect.Y, rect.Width, rect.Height, color);

    public static void HollowRect(float x, float y, float width, float height, Color color)
    {
        Rect(x, y, width, 1, color);
        Rect(x, y + height - 1, width, 1, color);
        Rect(x, y + 1, 1, height - 2, color);
        Rect(x + width - 1, y + 1, 1, height - 2, color);
    }

    public static void HollowRect(Vector2 position, float width, float height, Color color) => HollowRect(position.X, position.Y, width, height, color);
    public static void HollowRect(Rectangle rect, Color color) => HollowRect(rect.X, rect.Y, rect.Width, rect.Height, color);

    public static void Line(Vector2 start, Vector2 end, Color color) => Line(start, end, color, 1f);

    public static void Line(Vector2 start, Vector2 end, Color color, float thickness)
    {
        Vector2 d = end - start;
        SpriteBatch.Draw(Pixel.Texture.Texture, start, null, color, (float)Math.Atan2(d.Y, d.X), new Vector2(0f, 0.5f),
            new Vector2(d.Length(), thickness), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Draws resolution segments around the whole circle; Monocle's Draw.Circle takes resolution
    /// per quarter, so the same argument gives it four times as many.
    /// </summary>
    public static void Circle(Vector2 position, float radius, Color color, int resolution)
    {
        Vector2 last = position + new Vector2(radius, 0f);
        for (int i = 1; i <= resolution; i++)
        {
            float angle = i * MathHelper.TwoPi / resolution;
            Vector2 next = position + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
            Line(last, next, color);
            last = next;
        }
    }
}
