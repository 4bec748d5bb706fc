// Stand-in for Monocle's GraphicsComponent and Image (Celeste's engine): a texture drawn at the entity's position
// with origin, scale, rotation, colour and flips.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public partial class GraphicsComponent : Component
{
    public Vector2 Position;
    public Vector2 Origin;
    public Vector2 Scale = Vector2.One;
    public float Rotation;
    public Color Color = Color.White;
    public SpriteEffects Effects;

    public GraphicsComponent(bool active) : base(active, true) { }

    public bool FlipX
    {
        get => (Effects & SpriteEffects.FlipHorizontally) != 0;
        set => Effects = value ? Effects | SpriteEffects.FlipHorizontally : Effects & ~SpriteEffects.FlipHorizontally;
    }

    public bool FlipY
    {
        get => (Effects & SpriteEffects.FlipVertically) != 0;
        set => Effects = value ? Effects | SpriteEffects.FlipVertically : Effects & ~SpriteEffects.FlipVertically;
    }

    public Vector2 RenderPosition
    {
        get => (Entity?.Position ?? Vector2.Zero) + Position;
        set => Position = value - (Entity?.Position ?? Vector2.Zero);
    }
}

public partial class Image : GraphicsComponent
{
    public MTexture Texture;

    public Image(MTexture texture, bool active = false) : base(active) => Texture = texture;

    public virtual float Width => Texture?.Width ?? 0;
    public virtual float Height => Texture?.Height ?? 0;

    public override void Render() => Texture?.Draw(RenderPosition, Origin, Color, Scale, Rotation, Effects);

    public Image CenterOrigin()
    {
        Origin = new Vector2(Width / 2f, Height / 2f);
        return this;
    }

    public Image JustifyOrigin(Vector2 at)
    {
        Origin = new Vector2(Width * at.X, Height * at.Y);
        return this;
    }

    public Image JustifyOrigin(float x, float y) => JustifyOrigin(new Vector2(x, y));
}
