// Stand-in for Celeste's GFX: the game's texture atlases (read from the mod's Graphics/Atlases folders) and drawing
// of raw triangles with the real GraphicsDevice.
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste;

public static partial class GFX
{
    public static Atlas Game = new Atlas();
    public static Atlas Gui = new Atlas();
    private static BasicEffect effect;

    /// <summary>Game and Gui from &lt;modRoot&gt;/Graphics/Atlases/Gameplay and .../Gui (a missing texture is a placeholder).</summary>
    public static void Load(string modRoot)
    {
        Game = Atlas.FromDirectory(Path.Combine(modRoot, "Graphics", "Atlases", "Gameplay"));
        Gui = Atlas.FromDirectory(Path.Combine(modRoot, "Graphics", "Atlases", "Gui"));
    }

    /// <summary>Draws a triangle list (vertexCount vertices) transformed by matrix into the viewport's pixels.</summary>
    public static void DrawVertices<T>(Matrix matrix, T[] vertices, int vertexCount) where T : struct, IVertexType
    {
        GraphicsDevice device = Engine.Graphics.GraphicsDevice;
        Viewport viewport = device.Viewport;
        effect ??= new BasicEffect(device) { VertexColorEnabled = true };
        effect.World = Matrix.Identity;
        effect.View = matrix;
        effect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
        device.BlendState = BlendState.AlphaBlend;
        device.RasterizerState = RasterizerState.CullNone;
        device.DepthStencilState = DepthStencilState.None;
        foreach (EffectPass pass in effect.CurrentTechnique.Passes)
        {
            pass.Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, vertexCount / 3);
        }
    }
}
