// The host's part of starting the mod, and no more: a 1920x1080 window, the mod loaded like Everest, the lobby entered
// with the player standing at the BerryOS computer, and the game loop. Each line typed on standard input runs as a
// debug-console command (e.g. `crossover_give_points 60`); closing the window (or Ctrl+C) saves and unloads the mod.
using System;
using System.Collections.Concurrent;
using System.IO;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverCollab;
using Microsoft.Xna.Framework;
using Monocle;

// the mod's folder: the one holding everest.yaml, above the program or the current directory
string modRoot = AppContext.BaseDirectory;
while (modRoot != null && !File.Exists(Path.Combine(modRoot, "everest.yaml")))
    modRoot = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(modRoot));
modRoot ??= Environment.CurrentDirectory;
Everest.SavePath = Path.Combine(modRoot, "Saves");

using ExampleGame game = new(modRoot);
game.Run();

internal class ExampleGame(string modRoot) : GameHost(modRoot, typeof(CrossoverCollabModule).Assembly)
{
    private readonly ConcurrentQueue<string> commands = new();
    private volatile bool closing;

    protected override void Initialize()
    {
        base.Initialize();
        Window.Title = "Crossover Collab";
        Window.TextInput += (_, e) => TextInput.ReceiveChar(e.Character);
        IsMouseVisible = true;
        // the lobby holds the computer, with the player at it, and the Dream Journal; the desktop's map launcher starts
        // Dadish and Bonus Tetris
        AreaData lobby = Map("CrossoverCollab/0-Lobbies/0-Lobby",
            new EntityData { ID = 1, Name = "CrossoverCollab/LobbyEntity", Position = new Vector2(160, 160) },
            new EntityData
            {
                ID = 2, Name = "CrossoverCollab/DreamJournalEntity", Position = new Vector2(80, 160), Width = 16, Height = 16,
                Values = new() { ["columns"] = 6, ["rows"] = 5 }
            });
        Map("CrossoverCollab/1-Submissions/Dadish");
        Map("CrossoverCollab/2-Extras/zzz_BonusTetris");
        Enter(lobby);
        new System.Threading.Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) commands.Enqueue(line);
        }) { IsBackground = true }.Start();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; closing = true; };
    }

    protected override void Update(GameTime gameTime)
    {
        while (commands.TryDequeue(out string line))
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0) Commands.ExecuteCommand(words[0], words[1..]);
        }
        if (closing) Exit();
        base.Update(gameTime);
    }

    /// <summary>A one-room map as a map file would give it: the player's spawn at (160, 160) and the entities placed by name.</summary>
    private static AreaData Map(string sid, params EntityData[] entities)
    {
        LevelData room = new("a", new Rectangle(0, 0, 320, 184));
        room.Spawns.Add(new Vector2(160, 160));
        foreach (EntityData entity in entities) room.Add(entity);
        MapData map = new(default);
        map.Levels.Add(room);
        return AreaData.Register(sid, map);
    }
}
