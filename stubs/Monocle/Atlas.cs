// Stand-in for Monocle's Atlas (Celeste's engine): textures by path, read from a folder of PNGs; a missing path
// gives a blank placeholder texture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Monocle;

public partial class Atlas
{
    public readonly Dictionary<string, MTexture> Textures = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, MTexture> placeholders = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Every PNG below <paramref name="directory"/>, keyed by its relative path without extension ("a/b/c").
    /// A folder that does not exist gives an empty atlas.</summary>
    public static Atlas FromDirectory(string directory)
    {
        Atlas atlas = new Atlas();
        if (!Directory.Exists(directory)) return atlas;
        foreach (string file in Directory.EnumerateFiles(directory, "*.png", SearchOption.AllDirectories))
        {
            string key = Path.ChangeExtension(Path.GetRelativePath(directory, file), null).Replace('\\', '/');
            atlas.Textures[key] = new MTexture(new VirtualTexture(file));
        }
        return atlas;
    }

    public MTexture this[string path]
    {
        get
        {
            if (Textures.TryGetValue(path, out MTexture texture)) return texture;
            if (!placeholders.TryGetValue(path, out texture))
                placeholders[path] = texture = new MTexture(new VirtualTexture(""));
            return texture;
        }
    }

    /// <summary>The numbered frames "key0", "key00", "key01"… in order; one placeholder when there are none.</summary>
    public List<MTexture> GetAtlasSubtextures(string key)
    {
        List<MTexture> frames = Textures
            .Where(pair => pair.Key.StartsWith(key, StringComparison.OrdinalIgnoreCase) && pair.Key.Length > key.Length
                && pair.Key.Substring(key.Length).All(char.IsDigit))
            .OrderBy(pair => int.Parse(pair.Key.Substring(key.Length)))
            .Select(pair => pair.Value)
            .ToList();
        if (frames.Count == 0) frames.Add(this[key]);
        return frames;
    }
}
