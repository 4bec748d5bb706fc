// The tests' host: one GameHost (a MonoGame window under Xvfb) that loads the mod like Everest, on one thread that every
// test runs on (the GraphicsDevice belongs to it), with levels built from EntityData by name and input fed frame by frame.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverCollab;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrossoverCollab.Tests;

public static class Host
{
    public static readonly string ModRoot = FindModRoot();
    private static readonly BlockingCollection<Action> work = new();
    private static GameHost game;

    static Host()
    {
        Everest.SavePath = Path.Combine(Path.GetTempPath(), "crossover-tests-" + Environment.ProcessId);
        Thread thread = new(() =>
        {
            foreach (Action action in work.GetConsumingEnumerable()) action();
        }) { IsBackground = true };
        thread.Start();
    }

    /// <summary>The mod's folder: the repository root, one above this file.</summary>
    private static string FindModRoot([CallerFilePath] string here = "") => Path.GetDirectoryName(Path.GetDirectoryName(here));

    /// <summary>Runs the test's body on the host thread, the game started and the save data fresh.</summary>
    public static void Run(Action body)
    {
        ExceptionDispatchInfo failure = null;
        using ManualResetEventSlim done = new();
        work.Add(() =>
        {
            try
            {
                if (game == null)
                {
                    MInput.ReadFromDevice = false;
                    game = new GameHost(ModRoot, typeof(CrossoverCollabModule).Assembly);
                    game.RunOneFrame();
                }
                NewSave();
                body();
            }
            catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
            finally { done.Set(); }
        });
        done.Wait();
        failure?.Throw();
    }

    /// <summary>A new file: Celeste's save data and every module's settings, save data and session as on a new game.</summary>
    public static void NewSave()
    {
        SaveData.Instance = new SaveData();
        foreach (EverestModule module in Everest.Modules)
        {
            if (module.SettingsType != null) module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
            if (module.SaveDataType != null) module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType);
            if (module.SessionType != null) module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
        }
        Audio.Played.Clear();
        Engine.Scene = null;
        Step();
        Keys();
        Mouse(Vector2.Zero);
    }

    /// <summary>An entity of the map as the map editor places it: its name, position in the room and attributes.</summary>
    public static EntityData Data(string name, float x, float y, params (string key, object value)[] values) => new()
    {
        Name = name,
        Position = new Vector2(x, y),
        Values = values.ToDictionary(v => v.key, v => v.value)
    };

    /// <summary>Enters the area (registered anew each time) with one 320x184 room "a" holding the entities, the player's
    /// spawn at (160, 160), and returns the level once loaded.</summary>
    public static Level Enter(string sid, params EntityData[] entities)
    {
        LevelData room = new("a", new Rectangle(0, 0, 320, 184));
        room.Spawns.Add(new Vector2(160, 160));
        for (int i = 0; i < entities.Length; i++)
        {
            entities[i].ID = i + 1;
            room.Add(entities[i], entities[i].Name.EndsWith("Trigger"));
        }
        MapData map = new(default);
        map.Levels.Add(room);
        AreaData.Areas.RemoveAll(area => area.SID == sid);
        Session session = GameHost.Enter(AreaData.Register(sid, map));
        for (int i = 0; i < 5 && (Engine.Scene as Level)?.Session != session; i++) Step();
        Step();
        return Assert.IsType<Level>(Engine.Scene);
    }

    public static Player Player => (Engine.Scene as Level)?.Tracker.GetEntity<Player>();

    /// <summary>Runs frames (updates, and renders when asked).</summary>
    public static void Step(int frames = 1, bool render = false)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
            if (render) Engine.RenderFrame();
        }
    }

    /// <summary>The keys held from the next frame on.</summary>
    public static void Keys(params Keys[] down)
    {
        MInput.Keyboard.PreviousState = MInput.Keyboard.CurrentState;
        MInput.Keyboard.CurrentState = new KeyboardState(down);
    }

    /// <summary>Presses and releases a key over two frames.</summary>
    public static void Press(Keys key)
    {
        Keys(key);
        Step();
        Keys();
        Step();
    }

    /// <summary>The mouse from the next frame on, at a point of the 1920x1080 screen.</summary>
    public static void Mouse(Vector2 at, bool left = false)
    {
        MInput.Mouse.PreviousState = MInput.Mouse.CurrentState;
        MInput.Mouse.CurrentState = new MouseState((int)at.X, (int)at.Y, 0,
            left ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
    }

    /// <summary>Clicks at a point of the screen: moves there, presses and releases the left button.</summary>
    public static void Click(Vector2 at)
    {
        Mouse(at);
        Step();
        Mouse(at, true);
        Step();
        Mouse(at);
        Step();
    }
}
