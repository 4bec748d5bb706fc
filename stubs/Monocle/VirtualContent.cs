// Stand-in for Monocle's VirtualContent, VirtualTexture and VirtualRenderTarget (Celeste's engine): textures loaded
// from PNG files (a missing file gives a blank placeholder) and render targets on the real GraphicsDevice.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public static partial class VirtualContent
{
    /// <summary>Loads a PNG given by a path relative to Engine.ContentDirectory (or absolute); missing gives a placeholder.</summary>
    public static VirtualTexture CreateTexture(string path) => new VirtualTexture(path);

    /// <summary>
    /// This stub ignores the name argument, unlike Monocle, which stores it as the asset's Name.
    /// </summary>
    public static VirtualRenderTarget CreateRenderTarget(string name, int width, int height, bool depth = false, bool preserve = true, int multiSampleCount = 0) =>
        new VirtualRenderTarget(width, height, depth, preserve, multiSampleCount);
}

/// <summary>A texture made on first use (so it can be declared before the GraphicsDevice exists).</summary>
public partial class VirtualTexture : IDisposable
{
    public const int PlaceholderSize = 16;
    public int Width { get; }
    public int Height { get; }
    private readonly string file;
    private Texture2D texture;

    public VirtualTexture(string path)
    {
        string full = Path.IsPathRooted(path) ? path : Path.Combine(Engine.ContentDirectory, path);
        if (File.Exists(full) && ReadPngSize(full, out int w, out int h))
        {
            file = full;
            Width = w;
            Height = h;
        }
        else
        {
            Width = Height = PlaceholderSize;
        }
    }

    public VirtualTexture(Texture2D texture)
    {
        this.texture = texture;
        Width = texture.Width;
        Height = texture.Height;
    }

    public Texture2D Texture
    {
        get
        {
            if (texture == null || texture.IsDisposed)
            {
                GraphicsDevice device = Engine.Instance?.GraphicsDevice;
                if (device == null) return null;
                if (file != null)
                    using (FileStream stream = File.OpenRead(file))
                        texture = Texture2D.FromStream(device, stream);
                else
                {
                    texture = new Texture2D(device, Width, Height);
                    texture.SetData(new Color[Width * Height]);
                }
            }
            return texture;
        }
    }

    public Texture2D Texture_Safe => Texture;

    private static bool ReadPngSize(string file, out int width, out int height)
    {
        width = height = 0;
        byte[] header = new byte[24];
        using (FileStream stream = File.OpenRead(file))
            if (stream.Read(header, 0, 24) < 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
                return false;
        width = header[16] << 24 | header[17] << 16 | header[18] << 8 | header[19];
        height = header[20] << 24 | header[21] << 16 | header[22] << 8 | header[23];
        return true;
    }

    public void Dispose()
    {
        texture?.Dispose();
        texture = null;
    }
}

public partial class VirtualRenderTarget : IDisposable
{
    public RenderTarget2D Target { get; private set; }
    public int Width => Target.Width;
    public int Height => Target.Height;
    public Rectangle Bounds => Target.Bounds;

    public VirtualRenderTarget(int width, int height, bool depth, bool preserve, int multiSampleCount)
    {
        Target = new RenderTarget2D(Engine.Instance.GraphicsDevice, width, height, false, SurfaceFormat.Color,
            depth ? DepthFormat.Depth24Stencil8 : DepthFormat.None, multiSampleCount,
            preserve ? RenderTargetUsage.PreserveContents : RenderTargetUsage.DiscardContents);
    }

    public void Dispose()
    {
        Target?.Dispose();
        Target = null;
    }

    public static implicit operator RenderTarget2D(VirtualRenderTarget target) => target.Target;
}
