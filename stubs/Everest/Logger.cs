// Stand-in for Everest's Logger: tagged log lines filtered by each tag's level, written to the console and kept in
// Logger.Lines so tests can check what was logged.
using System;
using System.Collections.Generic;

namespace Celeste.Mod;

public enum LogLevel
{
    Verbose,
    Info,
    Warn,
    Error
}

public static partial class Logger
{
    public static readonly List<string> Lines = new();
    private static readonly Dictionary<string, LogLevel> levels = new();
    private const LogLevel DefaultLevel = LogLevel.Info;

    public static void SetLogLevel(string tag, LogLevel level) => levels[tag] = level;

    public static void Log(LogLevel level, string tag, string message)
    {
        if (level < (levels.TryGetValue(tag, out LogLevel min) ? min : DefaultLevel)) return;
        string line = $"({DateTime.Now:HH:mm:ss}) [{level}] [{tag}] {message}";
        lock (Lines) Lines.Add(line);
        Console.WriteLine(line);
    }

    public static void Verbose(string tag, string message) => Log(LogLevel.Verbose, tag, message);
    public static void Info(string tag, string message) => Log(LogLevel.Info, tag, message);
    public static void Warn(string tag, string message) => Log(LogLevel.Warn, tag, message);
    public static void Error(string tag, string message) => Log(LogLevel.Error, tag, message);
}
