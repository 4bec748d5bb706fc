// Stand-in for Celeste's Dialog: English text by key, from the mod's Dialog/English.txt plus the few of Celeste's
// own keys the mod and the stand-ins look up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Celeste;

public static partial class Dialog
{
    // Celeste's own English lines that the mod's code and the host stand-ins ask for.
    private static readonly Dictionary<string, string> celeste = new(StringComparer.OrdinalIgnoreCase)
    {
        ["menu_pause_resume"] = "Resume",
        ["menu_pause_retry"] = "Retry",
        ["menu_pause_skip_cutscene"] = "Skip Cutscene",
        ["menu_pause_savequit"] = "Save & Quit",
    };

    private static readonly Dictionary<string, string> lines = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Regex keyLine = new(@"^(\w+)\s*=(.*)$");
    private static readonly Regex command = new(@"\{[^}]*\}|\[[^\]]*\]");

    /// <summary>Reads &lt;modRoot&gt;/Dialog/English.txt: "KEY= text" lines, then continuation lines until the next key;
    /// lines starting with # are comments.</summary>
    public static void Load(string modRoot)
    {
        lines.Clear();
        string file = Path.Combine(modRoot, "Dialog", "English.txt");
        if (!File.Exists(file)) return;
        string key = null;
        foreach (string raw in File.ReadAllLines(file))
        {
            string line = raw.Trim();
            if (line.StartsWith('#')) continue;
            Match match = keyLine.Match(line);
            if (match.Success)
            {
                key = match.Groups[1].Value.DialogKeyify();
                lines[key] = match.Groups[2].Value.Trim();
            }
            else if (key != null && line.Length > 0)
                lines[key] = lines[key].Length == 0 ? line : lines[key] + "\n" + line;
        }
    }

    /// <summary>A name as a dialog key: '/', '-', '+' and spaces become '_' (keys match without regard to case).</summary>
    public static string DialogKeyify(this string name) =>
        name.Replace('/', '_').Replace('-', '_').Replace('+', '_').Replace(' ', '_');

    private static bool TryGet(string key, out string text) =>
        lines.TryGetValue(key.DialogKeyify(), out text) || celeste.TryGetValue(key.DialogKeyify(), out text);

    public static bool Has(string key) => TryGet(key, out _);

    /// <summary>The text with its commands; "[KEY]" when the key is missing.</summary>
    public static string Get(string key) => TryGet(key, out string text) ? text : "[" + key + "]";

    /// <summary>The text without {commands} and [portraits] ({n} and {break} become line breaks).</summary>
    public static string Clean(string key)
    {
        if (!TryGet(key, out string text)) return "[" + key + "]";
        text = command.Replace(text.Replace("{n}", "\n").Replace("{break}", "\n"), "");
        return string.Join("\n", text.Split('\n').Select(line => line.Trim())).Trim();
    }

    /// <summary>A time in ticks as "m:ss.fff", or "h:mm:ss.fff" from one hour.</summary>
    public static string Time(long ticks)
    {
        TimeSpan time = TimeSpan.FromTicks(ticks);
        return time.TotalHours >= 1
            ? $"{(int)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}.{time.Milliseconds:000}"
            : $"{time.Minutes}:{time.Seconds:00}.{time.Milliseconds:000}";
    }
}
