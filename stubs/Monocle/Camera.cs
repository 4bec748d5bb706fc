// Stand-in for Monocle's Camera (Celeste's engine): a 2D view position with a matrix.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public partial class Camera
{
    public Vector2 Position;
    public Viewport Viewport;

    public Camera(int width, int height) => Viewport = new Viewport(0, 0, width, height);

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public float Left => Position.X;
    public float Right => Position.X + Viewport.Width;
    public float Top => Position.Y;
    public float Bottom => Position.Y + Viewport.Height;

    /// <summary>
    /// Translation only here; Monocle's Camera matrix also applies origin, zoom and angle.
    /// </summary>
    public Matrix Matrix => Matrix.CreateTranslation(-Position.X, -Position.Y, 0);
}
