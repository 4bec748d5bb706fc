// Stand-in for Monocle's Camera (Celeste's engine): a 2D view position with a matrix.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public partial class Camera
{
    public Vector2 Position;
    public Vector2 Origin;
    public Vector2 Zoom = Vector2.One;
    public float Angle;
    public Viewport Viewport = new Viewport(0, 0, 320, 180);

    public Camera() { }
    public Camera(int width, int height) => Viewport = new Viewport(0, 0, width, height);

    public int Width { get => Viewport.Width; set => Viewport.Width = value; }
    public int Height { get => Viewport.Height; set => Viewport.Height = value; }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public float Left => Position.X;
    public float Right => Position.X + Width;
    public float Top => Position.Y;
    public float Bottom => Position.Y + Height;

    public Matrix Matrix => Matrix.CreateTranslation(-Position.X, -Position.Y, 0) * Matrix.CreateScale(Zoom.X, Zoom.Y, 1);
    public Matrix Inverse => Matrix.Invert(Matrix);
}
