// Stand-in for DoonvHelper's utility extensions on rectangles used by the lobby's windows.
using Microsoft.Xna.Framework;

namespace Celeste.Mod.DoonvHelper.Utils;

public static partial class RectangleExt
{
    public static Rectangle Inflated(this Rectangle rect, int horizontal, int vertical) =>
        new(rect.X - horizontal, rect.Y - vertical, rect.Width + horizontal * 2, rect.Height + vertical * 2);

    public static Rectangle AddPosition(this Rectangle rect, Point offset) =>
        new(rect.X + offset.X, rect.Y + offset.Y, rect.Width, rect.Height);
}
