// BerryOS's UI toolkit: the Windows 98 palette, lit and dithered rectangles, anchoring, lobby textures, pixel fonts
// and the FileSystem.xml tree. Lobby.Component derives from it, so the apps use these names unqualified.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Lobby;

/// <summary>
/// Draws BerryOS's Windows 98 style UI and reads its disk. DrawLitRect stacks two one-pixel rings
/// for a 3D edge, DrawDitheredRect stamps a lazily built checkerboard texture tinted per colour,
/// and RectPositionToAbsolute turns corner-anchored offsets into screen rectangles. PixelFont
/// builds one shared glyph texture from a string of base-32 rows, then draws, clips and wraps text
/// with it. Both textures are cached in static fields and rebuilt when Draw.SpriteBatch's
/// GraphicsDevice changes, so the drawing calls need Draw.SpriteBatch to exist. FileSystem loads
/// FileSystem.xml on first access and keeps it in a static field.
/// </summary>
public abstract class Framework
{
    public static class Color98
    {
        /// <summary>
        /// Readonly statics, so each colour is parsed from its hex string once, when Color98 is
        /// first used.
        /// </summary>
        public static readonly Color Black = Calc.HexToColor("000000"), White = Calc.HexToColor("ffffff"),
            LightGray = Calc.HexToColor("c0c0c0"), DarkGray = Calc.HexToColor("808080"),
            Red = Calc.HexToColor("ff0000"), DarkRed = Calc.HexToColor("800000"),
            Green = Calc.HexToColor("00ff00"), DarkGreen = Calc.HexToColor("008000"),
            Blue = Calc.HexToColor("0000ff"), DarkBlue = Calc.HexToColor("000080"),
            Cyan = Calc.HexToColor("00ffff"), DarkCyan = Calc.HexToColor("008080"),
            Magenta = Calc.HexToColor("ff00ff"), DarkMagenta = Calc.HexToColor("800080"),
            Yellow = Calc.HexToColor("ffff00"), DarkYellow = Calc.HexToColor("808000"),
            Orange = Calc.HexToColor("ff8040"), DarkOrange = Calc.HexToColor("804000"),
            Brown = Calc.HexToColor("a0724a"), DarkBrown = Calc.HexToColor("503018"),
            Cream = Calc.HexToColor("ffffc0"), DarkCream = Calc.HexToColor("a0a060");
    }

    // The two 1-pixel rings of a 3D edge: outer then inner, each lit from the top left.
    public struct RectColors(Color outerTopLeft, Color outerBottomRight, Color innerTopLeft, Color innerBottomRight)
    {
        /// <summary>
        /// Mutable struct fields; the presets below build a new value on each get, so changing a
        /// copy never alters Button and the others.
        /// </summary>
        public Color OuterTopLeft = outerTopLeft, OuterBottomRight = outerBottomRight,
            InnerTopLeft = innerTopLeft, InnerBottomRight = innerBottomRight;

        /// <summary>
        /// Flat border: all four edges in one colour.
        /// </summary>
        public RectColors(Color color) : this(color, color, color, color) { }

        public static RectColors Button => new(Color98.White, Color98.Black, Color98.LightGray, Color98.DarkGray);
        /// <summary>
        /// Button with each outer and inner pair swapped, so the light edges fall bottom right and
        /// the control reads as sunk.
        /// </summary>
        public static RectColors ButtonPressed => new(Color98.Black, Color98.White, Color98.DarkGray, Color98.LightGray);
        public static RectColors Indent => new(Color98.DarkGray, Color98.White, Color98.Black, Color98.LightGray);
    }

    /// <summary>
    /// The corner of the outer rectangle that RectPositionToAbsolute measures from.
    /// </summary>
    public enum Side { TopLeft, TopRight, BottomLeft, BottomRight }

    public static void DrawLitRect(Rectangle rect, RectColors colors)
    {
        drawRing(rect, colors.OuterTopLeft, colors.OuterBottomRight);
        // The inner ring is inset one pixel on every side: a 10x10 rect at (0,0) gets an 8x8 inner
        // ring at (1,1); at 2 px or less the inner ring has no size and drawRing skips it.
        drawRing(new Rectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2), colors.InnerTopLeft, colors.InnerBottomRight);
    }

    private static void drawRing(Rectangle rect, Color topLeft, Color bottomRight)
    {
        if (rect.Width <= 0 || rect.Height <= 0) return;
        // The top-left edges stop one pixel short, so the bottom-right colour owns the top-right,
        // bottom-left and bottom-right corners; a 4x3 ring gives (3,0) and (0,2) the bottomRight
        // colour.
        Draw.Rect(rect.X, rect.Y, rect.Width - 1, 1, topLeft);
        Draw.Rect(rect.X, rect.Y, 1, rect.Height - 1, topLeft);
        Draw.Rect(rect.X, rect.Bottom - 1, rect.Width, 1, bottomRight);
        Draw.Rect(rect.Right - 1, rect.Y, 1, rect.Height, bottomRight);
    }

    // A checkerboard: pixels whose x + y is even get color, the others altColor; null leaves them as they are.
    public static void DrawDitheredRect(Rectangle rect, Color? color = null, Color? altColor = null)
    {
        const int tile = 256;
        // One extra column, so a source rectangle starting at x = 1 still has 256 columns to
        // sample.
        Texture2D checker = texture(ref ditherTexture, tile + 1, tile, (x, y) => (x + y) % 2 == 0);
        for (int ty = 0; ty < rect.Height; ty += tile)
            for (int tx = 0; tx < rect.Width; tx += tile)
            {
                // Starting the source at column parity makes a screen pixel lit exactly when its
                // absolute x + y is even, so patterns of neighbouring rects line up. The double
                // modulo keeps negative sums in 0..1: x + y = -3 gives -1, then 1.
                int x = rect.X + tx, y = rect.Y + ty, parity = ((x + y) % 2 + 2) % 2;
                // Larger rects are covered tile by tile, the last one cut to the remainder: a
                // width of 600 draws 256, 256 and 88.
                int width = Math.Min(tile, rect.Width - tx), height = Math.Min(tile, rect.Height - ty);
                if (color is Color even)
                    Draw.SpriteBatch.Draw(checker, new Vector2(x, y), new Rectangle(parity, 0, width, height), even);
                if (altColor is Color odd)
                    Draw.SpriteBatch.Draw(checker, new Vector2(x, y), new Rectangle(1 - parity, 0, width, height), odd);
            }
    }

    public static void DrawDitheredHollowRect(Rectangle rect, Color? color = null, Color? altColor = null)
    {
        DrawDitheredRect(new Rectangle(rect.X, rect.Y, rect.Width, 1), color, altColor);
        DrawDitheredRect(new Rectangle(rect.X, rect.Bottom - 1, rect.Width, 1), color, altColor);
        // The side columns skip the first and last rows, so no pixel is drawn twice; with a height
        // of 2 or less they have no height and draw nothing.
        DrawDitheredRect(new Rectangle(rect.X, rect.Y + 1, 1, rect.Height - 2), color, altColor);
        DrawDitheredRect(new Rectangle(rect.Right - 1, rect.Y + 1, 1, rect.Height - 2), color, altColor);
    }

    // rect's X/Y are measured from the anchored corner of outer, inwards for left/top and outwards for right/bottom
    // (so a right-anchored X of -2 leaves a 2-pixel gap to the right edge).
    public static Rectangle RectPositionToAbsolute(Rectangle rect, Rectangle outer, Side side)
    {
        bool right = side is Side.TopRight or Side.BottomRight, bottom = side is Side.BottomLeft or Side.BottomRight;
        // Example: outer (100, 50, 200, 100), rect (-2, 4, 30, 10), TopRight gives x = 300 - 2 -
        // 30 = 268 and y = 54, so the right edge sits at 298.
        return new Rectangle(
            right ? outer.Right + rect.X - rect.Width : outer.Left + rect.X,
            bottom ? outer.Bottom + rect.Y - rect.Height : outer.Top + rect.Y,
            rect.Width, rect.Height);
    }

    /// <summary>
    /// For TopLeft this is just outer.Location; right and bottom anchors also subtract rect's width
    /// or height, so the offset depends on rect's size.
    /// </summary>
    public static Point RectPositionToAbsoluteOffset(Rectangle rect, Rectangle outer, Side side) =>
        RectPositionToAbsolute(rect, outer, side).Location - rect.Location;

    /// <summary>
    /// With lobbyFolder the name is relative to objects/CC/Lobby/ in the Game atlas; otherwise it
    /// is a full atlas path.
    /// </summary>
    public static MTexture GetTexture(string name, bool lobbyFolder = true) => GFX.Game[lobbyFolder ? "objects/CC/Lobby/" + name : name];

    private static Texture2D ditherTexture;

    // A white-on-transparent texture made once per GraphicsDevice.
    private static Texture2D texture(ref Texture2D cache, int width, int height, Func<int, int, bool> lit)
    {
        GraphicsDevice device = Draw.SpriteBatch.GraphicsDevice;
        // The ref parameter lets each caller keep its own cache field; a cached texture is reused
        // only while it is undisposed and on the current device.
        if (cache != null && !cache.IsDisposed && cache.GraphicsDevice == device) return cache;
        // Row-major pixels: (x, y) is at y * width + x.
        Color[] data = new Color[width * height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                data[y * width + x] = lit(x, y) ? Color.White : Color.Transparent;
        cache = new Texture2D(device, width, height);
        cache.SetData(data);
        return cache;
    }

    /// <summary>
    /// Font1 and Font2 differ only in line spacing; Font4 doubles every glyph pixel, giving 12 px
    /// per character.
    /// </summary>
    public static readonly PixelFont Font1 = new(1, 11), Font2 = new(1, 12), Font3 = new(1, 12, bold: true), Font4 = new(2, 20);

    // Printable ASCII in 6x10 cells, drawn scaled by pixel (bold: struck twice, one pixel apart, into the gap column).
    public class PixelFont(int pixel, int lineHeight, bool bold = false)
    {
        /// <summary>
        /// The cell width includes the blank gap column, so characters sit 6 glyph pixels apart.
        /// </summary>
        private const int cellWidth = 6, cellHeight = 10;
        // Glyphs ' '..'~' of the public-domain X11 misc-fixed 6x10 font: ten rows per glyph, each row a base-32 digit
        // whose five bits are the left five columns (the sixth is the gap).
        private const string glyphRows =
        "000000000004444404000AAA0000000AAVAVAA0004EKE5E40009LA4ALI0008KK8LID0004440000000248884200084222480000HAVAH0000044V44000" +
        "00000064800000V000000000004E40011248GG0004AHHHA40004CK444V000EH168GV000V1261HE00026AIV22000VGMP1HE00068GMPHE000V12248800" +
        "0EHHEHHE000EHJD12C00004E404E40004E4064800124842100000V0V000008421248000EH24404000EHJLMGE0004AHHVHH000U99E99U000EHGGGHE00" +
        "0U99999U000VGGUGGV000VGGUGGG000EHGGJHE000HHHVHHH000E44444E00072222IC000HIKOKIH000GGGGGGV000HHRLHHH000HHPLJHH000EHHHHHE00" +
        "0UHHUGGG000EHHHHLE100UHHUKIH000EHGE1HE000V444444000HHHHHHE000HHHAAA4000HHHLLRH000HHA4AHH000HHA4444000V1248GV000E88888E00" +
        "0GG84211000E22222E0004AH00000000000000V04200000000000E1FHF000GGMPHPM00000EHGHE00011DJHJD00000EHVGE000698U88800000FHHF1HE" +
        "0GGMPHHH00040C444E0001031119960GGHISIH000C44444E00000QLLLH00000MPHHH00000EHHHE00000MPHPMGG000DJHJD11000MPGGG00000EGE1U00" +
        "088U889600000HHHJD00000HHAA400000HHLLA00000HA4AH00000HHJD1HE000V248V000342C2430004444444000C24342C0009LI000000";
        /// <summary>
        /// One texture shared by all PixelFont instances: 95 glyphs side by side, 570 by 10 pixels.
        /// </summary>
        private static Texture2D glyphTexture;

        /// <summary>
        /// Line spacing in screen pixels at scale 1; unlike cell sizes it is not multiplied by
        /// pixel.
        /// </summary>
        public readonly int FontCharacterHeight = lineHeight;
        private readonly int advance = cellWidth * pixel;

        /// <summary>
        /// Monospace, so the longest line's character count times advance is its unscaled width;
        /// null counts as empty.
        /// </summary>
        public int MeasureWidth(string text) => (text ?? "").Split('\n').Max(line => line.Length) * advance;

        public void Draw(string text, Point position, Color color, Rectangle? clip = null, Vector2? justify = null, float scale = 1f, bool wrap = false)
        {
            // Wrapping needs both wrap and a clip, and uses the room from position.X to the clip's
            // right edge in unscaled pixels: 240 px at scale 2 is 120, which is 20 characters at
            // Font1.
            List<string> lines = wrap && clip is Rectangle area
                ? wrapLines(text ?? "", (int)((area.Right - position.X) / scale))
                : (text ?? "").Split('\n').ToList();
            Vector2 align = justify ?? Vector2.Zero;
            float size = pixel * scale;
            // justify.Y of 0 puts the block's top at position, 1 its bottom; three Font2 lines are
            // 2 * 12 + 10 = 34 px tall, so 0.5 starts 17 px higher.
            float top = position.Y - align.Y * ((lines.Count - 1) * FontCharacterHeight + cellHeight * pixel) * scale;
            Texture2D glyphs = texture(ref glyphTexture, cellWidth * 95, cellHeight,
                (x, y) => x % cellWidth < 5 && (digit(glyphRows[x / cellWidth * cellHeight + y]) >> (4 - x % cellWidth) & 1) == 1);
            for (int i = 0; i < lines.Count; i++)
            {
                // Each line is justified horizontally on its own width.
                float x = position.X - align.X * MeasureWidth(lines[i]) * scale, y = top + i * FontCharacterHeight * scale;
                foreach (char c in lines[i])
                {
                    // Characters outside ' '..'~' are drawn as the '?' glyph.
                    int index = c is >= ' ' and <= '~' ? c - ' ' : '?' - ' ';
                    drawGlyph(glyphs, index, x, y, size, color, clip);
                    if (bold) drawGlyph(glyphs, index, x + size, y, size, color, clip);
                    x += advance * scale;
                }
            }
        }

        /// <summary>
        /// '0'..'9' map to 0..9 and letters from 'A' up to 10 and on, so 'V' is 31, the largest
        /// five-bit row.
        /// </summary>
        private static int digit(char c) => c <= '9' ? c - '0' : c - 'A' + 10;

        private static void drawGlyph(Texture2D glyphs, int index, float x, float y, float size, Color color, Rectangle? clip)
        {
            int left = 0, top = 0, right = cellWidth, bottom = cellHeight;
            if (clip is Rectangle c)
            {
                // Only texture pixels lying wholly inside the clip are kept: with size 2, x = 5
                // and a clip left of 8, (8 - 5) / 2 = 1.5 rounds up to column 2, drawn from x = 9.
                left = Math.Max(0, (int)Math.Ceiling((c.Left - x) / size));
                top = Math.Max(0, (int)Math.Ceiling((c.Top - y) / size));
                right = Math.Min(cellWidth, (int)Math.Floor((c.Right - x) / size));
                bottom = Math.Min(cellHeight, (int)Math.Floor((c.Bottom - y) / size));
                if (right <= left || bottom <= top) return;
            }
            // Monocle.Draw is spelled out because inside PixelFont, Draw names the text method.
            // The sprite scale of size stretches each texel to size screen pixels.
            Monocle.Draw.SpriteBatch.Draw(glyphs, new Vector2(x + left * size, y + top * size),
                new Rectangle(index * cellWidth + left, top, right - left, bottom - top), color, 0f, Vector2.Zero, size, SpriteEffects.None, 0f);
        }

        // Greedy word wrap to maxWidth pixels; a word wider than a line is cut.
        private List<string> wrapLines(string text, int maxWidth)
        {
            // At least one character per line, so cutting always progresses. At 5 per line, "hello
            // wonderful" gives "hello", "wonde", "rful"; an empty paragraph stays as an empty
            // line.
            int perLine = Math.Max(1, maxWidth / advance);
            List<string> lines = new();
            foreach (string paragraph in text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string joined = line.Length == 0 ? word : line + " " + word;
                    if (joined.Length <= perLine) { line = joined; continue; }
                    if (line.Length > 0) lines.Add(line);
                    line = word;
                    for (; line.Length > perLine; line = line[perLine..]) lines.Add(line[..perLine]);
                }
                lines.Add(line);
            }
            return lines;
        }

        // The text as the font can draw it (accents dropped, other letters as '?'), wrapped to maxWidth pixels.
        public static string Cleanup(PixelFont font, string text, int maxWidth = int.MaxValue)
        {
            StringBuilder plain = new();
            // FormD splits an accented letter into its base and combining marks, and dropping the
            // marks turns 'é' into 'e'. Tabs become spaces and other non-printables '?'. At the
            // default width only '\n' splits lines.
            foreach (char c in (text ?? "").Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    plain.Append(c is '\n' or (>= ' ' and <= '~') ? c : c == '\t' ? ' ' : '?');
            return string.Join("\n", font.wrapLines(plain.ToString(), maxWidth));
        }
    }

    // BerryOS's disk: FileSystem.xml at the mod root, read once. The desktop is the (only) <Desktop> element.
    public static class FileSystem
    {
        private static XmlDocument fs;

        /// <summary>
        /// The first access reads the file and later ones reuse it; if loading throws, fs stays
        /// null and the next access tries again.
        /// </summary>
        public static XmlDocument Fs => fs ??= load();

        /// <summary>
        /// The first Desktop element in document order; XmlNodeList's indexer gives null when there
        /// is none.
        /// </summary>
        public static XmlNode Desktop => Fs.GetElementsByTagName("Desktop")[0];

        private static XmlDocument load()
        {
            if (!Everest.Content.TryGet("FileSystem.xml", out ModAsset asset))
                throw new FileNotFoundException("BerryOS needs FileSystem.xml at the mod's root");
            XmlDocument document = new();
            using Stream stream = asset.Stream;
            // The using declaration disposes the asset's stream once the method returns, after
            // Load has read it.
            document.Load(stream);
            return document;
        }
    }
}
