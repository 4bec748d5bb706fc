// Stand-in for Monocle's MTexture (Celeste's engine): a texture drawn with Draw.SpriteBatch (or the caller's batch).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public partial class MTexture
{
    public VirtualTexture Texture { get; private set; }
    public float ScaleFix = 1f; // extra scale applied when drawing (the image viewer fits pictures with it)
    public int Width { get; private set; }
    public int Height { get; private set; }

    public MTexture(VirtualTexture texture)
    {
        Texture = texture;
        Width = texture.Width;
        Height = texture.Height;
    }

    public Vector2 Center => new Vector2(Width, Height) / 2f;

    public void Draw(Vector2 position) => Draw(position, Vector2.Zero, Color.White, Vector2.One, 0f);
    public void Draw(Vector2 position, Vector2 origin, Color color) => Draw(position, origin, color, Vector2.One, 0f);
    public void Draw(Vector2 position, Vector2 origin, Color color, float scale, float rotation = 0f, SpriteEffects flip = SpriteEffects.None) =>
        Draw(position, origin, color, new Vector2(scale), rotation, flip);

    public void Draw(Vector2 position, Vector2 origin, Color color, Vector2 scale, float rotation = 0f, SpriteEffects flip = SpriteEffects.None) =>
        Draw(Monocle.Draw.SpriteBatch, position, origin, color, scale, rotation, flip);

    /// <summary>Draws with a SpriteBatch of the caller's (the lobby draws its room with its own point-sampled batch).</summary>
    public void Draw(ref SpriteBatch batch, Vector2 position, Vector2 origin, Color color, float scale) =>
        Draw(batch, position, origin, color, new Vector2(scale), 0f, SpriteEffects.None);

    /// <summary>
    /// Draws the whole texture with the origin as given; Monocle's MTexture draws only its ClipRect
    /// region and subtracts its DrawOffset from the origin, and this stub has neither.
    /// </summary>
    private void Draw(SpriteBatch batch, Vector2 position, Vector2 origin, Color color, Vector2 scale, float rotation, SpriteEffects flip) =>
        batch.Draw(Texture.Texture, position, null, color, rotation, origin, scale * ScaleFix, flip, 0f);

    public void DrawCentered(Vector2 position) => Draw(position, Center, Color.White);
    public void DrawCentered(Vector2 position, Color color, float scale, float rotation = 0f) => Draw(position, Center, color, scale, rotation);

    public void DrawJustified(Vector2 position, Vector2 justify) => DrawJustified(position, justify, Color.White);
    public void DrawJustified(Vector2 position, Vector2 justify, Color color, float scale = 1f, float rotation = 0f) =>
        Draw(position, new Vector2(Width * justify.X, Height * justify.Y), color, scale, rotation);
}
