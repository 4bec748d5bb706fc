// Stand-in for Celeste's Fonts (pixel fonts loaded from the mod's Dialog/Fonts/*.fnt) and ActiveFont (the game's
// text font; Celeste's font is not here, so a plain built-in one: fixed-width cells, each glyph a filled block).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public static partial class Fonts
{
    /// <summary>Loads Dialog/Fonts/&lt;face&gt;.fnt (BMFont XML: its size and line height) from the mod's assets; a font
    /// the mod does not ship fails with a NullReferenceException, as the callers expect.</summary>
    public static PixelFont Load(string face)
    {
        Everest.Content.TryGet("Dialog/Fonts/" + face + ".fnt", out ModAsset asset);
        XmlDocument xml = new XmlDocument();
        using (Stream stream = asset.Stream)
            xml.Load(stream);
        XmlElement info = xml["font"]["info"], common = xml["font"]["common"];
        PixelFont font = new PixelFont(face);
        font.AddSize(Math.Abs(float.Parse(info.GetAttribute("size"), CultureInfo.InvariantCulture)),
            float.Parse(common.GetAttribute("lineHeight"), CultureInfo.InvariantCulture));
        return font;
    }
}

public static partial class ActiveFont
{
    public const float LineHeight = 64f;
    private const float CharWidth = 32f;

    public static Vector2 Measure(string text)
    {
        string[] lines = text.Split('\n');
        return new Vector2(lines.Max(l => l.Length) * CharWidth, lines.Length * LineHeight);
    }

    public static void Draw(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color)
    {
        Vector2 origin = position - Measure(text) * scale * justify;
        string[] lines = text.Split('\n');
        for (int row = 0; row < lines.Length; row++)
            for (int col = 0; col < lines[row].Length; col++)
                if (!char.IsWhiteSpace(lines[row][col]))
                    Monocle.Draw.Rect(origin.X + (col * CharWidth + 4f) * scale.X, origin.Y + (row * LineHeight + 16f) * scale.Y,
                        (CharWidth - 8f) * scale.X, (LineHeight - 28f) * scale.Y, color);
    }

    public static void DrawOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor)
    {
        for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
                if (x != 0 || y != 0)
                    Draw(text, position + new Vector2(x, y) * stroke, justify, scale, strokeColor);
        Draw(text, position, justify, scale, color);
    }
}
