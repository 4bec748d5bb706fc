// Stand-in for Celeste's DisperseImage: an image that drifts away in a direction while fading out, then is removed.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public partial class DisperseImage : Entity
{
    public const float Duration = 1.2f;
    private readonly Vector2 direction;
    private readonly Image image;
    private float timer;

    public DisperseImage(Vector2 position, Vector2 direction, Vector2 origin, Vector2 scale, MTexture texture) : base(position)
    {
        this.direction = direction;
        Add(image = new Image(texture) { Origin = origin, Scale = scale });
        Depth = -10000;
    }

    public override void Update()
    {
        base.Update();
        timer += Engine.DeltaTime;
        image.Position = direction * 20f * timer;
        image.Color = Color.White * (1f - timer / Duration);
        if (timer >= Duration) RemoveSelf();
    }
}
