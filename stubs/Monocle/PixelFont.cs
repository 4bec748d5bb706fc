// Stand-in for Monocle's PixelFont (Celeste's engine): a named bitmap font holding its loaded sizes.
using System.Collections.Generic;

namespace Monocle;

public partial class PixelFont
{
    public string Face;
    public readonly List<PixelFontSize> Sizes = new();

    public PixelFont(string face) => Face = face;

    public PixelFontSize AddSize(float size, float lineHeight)
    {
        PixelFontSize fontSize = new PixelFontSize { Size = size, LineHeight = lineHeight };
        Sizes.Add(fontSize);
        return fontSize;
    }
}

public partial class PixelFontSize
{
    public float Size;
    public float LineHeight;
}
