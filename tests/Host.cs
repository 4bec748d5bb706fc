// The tests' host: one GameHost (a MonoGame window under Xvfb) that loads the mod like Everest, on one thread that every
// test runs on (the GraphicsDevice belongs to it), with levels built from EntityData by name and input fed frame by frame.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Lobby;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
        // A save folder per process, in the temp folder, so that runs do not touch one another's
        // saves.
        Everest.SavePath = Path.Combine(Path.GetTempPath(), "crossover-tests-" + Environment.ProcessId);
        // The one thread every test body runs on; it is a background thread so that it never keeps
        // the process alive.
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
        // A failure is caught on the host thread and rethrown on the test's thread with its own
        // stack. done is set in finally so the test never waits forever.
        ExceptionDispatchInfo failure = null;
        using ManualResetEventSlim done = new();
        work.Add(() =>
        {
            try
            {
                // The game is made once, on the first run, and on the host thread. Device input is
                // turned off so that only Keys and Mouse feed it.
                if (game == null)
                {
                    MInput.ReadFromDevice = false;
                    game = new GameHost(ModRoot, typeof(CrossoverCollabModule).Assembly);
                    // One frame finishes the game's start-up before any test.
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
        // A render target left bound by the last test would take the next frame's drawing.
        Engine.Instance.GraphicsDevice.SetRenderTarget(null);
        Engine.Scene = null;
        // One step lets the cleared scene take effect; then the keys and mouse are let go.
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

    /// <summary>An entity given a size, as the map editor sizes triggers and resizable entities.</summary>
    public static EntityData Sized(EntityData data, int width, int height)
    {
        data.Width = width;
        data.Height = height;
        return data;
    }

    /// <summary>Enters the area (its map made anew each time) with one 320x184 room "a" holding the entities, the player's
    /// spawn at (160, 160), and returns the level once loaded.</summary>
    public static Level Enter(string sid, params EntityData[] entities) => Enter(sid, "a", new Rectangle(0, 0, 320, 184), null, entities);

    /// <summary>Enters the area with one room of that name and bounds holding the entities, at the checkpoint if one is given.</summary>
    public static Level Enter(string sid, string room, Rectangle bounds, string checkpoint, params EntityData[] entities)
    {
        // A new map on every entry, so no room or entity carries over from another test.
        MapData map = new(default);
        map.Levels.Add(Room(room, bounds, entities));
        // The SID is registered once; later entries only swap in the new map.
        AreaData area = AreaData.Get(sid) ?? AreaData.Register(sid, map);
        map.Area = new AreaKey(area.ID);
        area.Mode[0].MapData = map;
        Session session = GameHost.Enter(area, checkpoint);
        // The level appears within five frames; one more step lets the entities awake.
        for (int i = 0; i < 5 && (Engine.Scene as Level)?.Session != session; i++) Step();
        Step();
        return Assert.IsType<Level>(Engine.Scene);
    }

    /// <summary>Adds a room to the level's map, as another room of the map editor.</summary>
    public static void AddRoom(Level level, string name, Rectangle bounds, params EntityData[] entities) =>
        level.Session.MapData.Levels.Add(Room(name, bounds, entities));

    /// <summary>A room holding the entities (numbered from 1 unless numbered already), the player's spawn 160 pixels right
    /// of and below its corner.</summary>
    private static LevelData Room(string name, Rectangle bounds, EntityData[] entities)
    {
        LevelData room = new(name, bounds);
        room.Spawns.Add(new Vector2(bounds.X + 160, bounds.Y + 160));
        for (int i = 0; i < entities.Length; i++)
        {
            // An ID of 0 becomes the entity's place plus one, so each entity has its own nonzero
            // ID.
            if (entities[i].ID == 0) entities[i].ID = i + 1;
            // Names ending in "Trigger" (such as "eventTrigger") are added as triggers.
            room.Add(entities[i], entities[i].Name.EndsWith("Trigger"));
        }
        return room;
    }

    /// <summary>
    /// Null when the scene is not a level or the player is gone, for example while dead.
    /// </summary>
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
        // The last state becomes the previous one, so a change shows as a press or a release on
        // the next frame.
        MInput.Keyboard.PreviousState = MInput.Keyboard.CurrentState;
        MInput.Keyboard.CurrentState = new KeyboardState(down);
    }

    /// <summary>Presses and releases a key over two frames.</summary>
    public static void Press(Keys key)
    {
        // One frame down, one frame up: one press and one release.
        Keys(key);
        Step();
        Keys();
        Step();
    }

    /// <summary>The mouse from the next frame on, at a point of the 1920x1080 screen.</summary>
    public static void Mouse(Vector2 at, bool left = false, bool right = false)
    {
        MInput.Mouse.PreviousState = MInput.Mouse.CurrentState;
        MInput.Mouse.CurrentState = new MouseState((int)at.X, (int)at.Y, 0,
            left ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, right ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released);
    }

    /// <summary>Clicks at a point of the screen: moves there, presses and releases the left button.</summary>
    public static void Click(Vector2 at)
    {
        // The pointer moves first so that the press lands where the pointer already is.
        Mouse(at);
        Step();
        Mouse(at, true);
        Step();
        Mouse(at);
        Step();
    }

    /// <summary>A field's value read by reflection, public or not: the object's, or the type's static one when given a Type.</summary>
    public static T Field<T>(object owner, string name) => (T)(owner as Type ?? owner.GetType())
        .GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);

    /// <summary>Enters the lobby with the computer under the player and talks to it: BerryOS starts.</summary>
    public static Level SitAtComputer()
    {
        // The computer is placed on the spawn, so the player stands at it.
        Level level = Enter("CrossoverCollab/0-Lobbies/0-Lobby", Data("CrossoverCollab/LobbyEntity", 160, 160));
        Press(Microsoft.Xna.Framework.Input.Keys.X);
        Step();
        return level;
    }

    /// <summary>Sits at the lobby computer with Quick Start on and returns BerryOS, its desktop shown at once.</summary>
    public static Lobby StartBerryOS()
    {
        // Quick Start skips the logo, so the desktop is drawn one frame after sitting down.
        PointsModule.SaveData.Settings_SkipIntro = true;
        Lobby lobby = SitAtComputer().Tracker.GetEntity<Lobby>();
        Step();
        Assert.True(lobby.RenderMainDesktop);
        return lobby;
    }

    /// <summary>BerryOS's 540x405 screen as last drawn.</summary>
    public static RenderTarget2D BerryOSScreen(Lobby lobby) => Field<VirtualRenderTarget>(lobby, "desktopTarget").Target;

    /// <summary>The colours of an area of a texture (of a render target: as last drawn).</summary>
    public static Color[] Pixels(Texture2D texture, Rectangle area)
    {
        Color[] pixels = new Color[area.Width * area.Height];
        texture.GetData(0, area, pixels, 0, pixels.Length);
        return pixels;
    }

    /// <summary>Which pixels of the area have the colour on BerryOS's screen, and which would have it with only the text
    /// drawn (in that font, at the point, clipped to the area): the two match where the screen shows the text.</summary>
    public static (bool[] shown, bool[] alone) TextPixels(Lobby lobby, Framework.PixelFont font, string text, Point at, Color color, Rectangle area)
    {
        GraphicsDevice device = Engine.Instance.GraphicsDevice;
        using RenderTarget2D alone = new(device, Lobby.ScreenWidth, Lobby.ScreenHeight);
        device.SetRenderTarget(alone);
        device.Clear(Color.Transparent);
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, RasterizerState.CullNone);
        font.Draw(text, at, color, area);
        Draw.SpriteBatch.End();
        device.SetRenderTarget(null);
        return (Pixels(BerryOSScreen(lobby), area).Select(c => c == color).ToArray(), Pixels(alone, area).Select(c => c == color).ToArray());
    }

    /// <summary>The window point over the middle of a pixel of BerryOS's screen: the lobby puts the screen at
    /// ScreenGuiTransform (room pixels) times lobbyScale and halves the mouse's offset from there.</summary>
    public static Vector2 OnBerryOS(Point pixel) =>
        Lobby.ScreenGuiTransform.Location.ToVector2() * PointsModule.Instance.lobbyScale + pixel.ToVector2() * 2 + Vector2.One;

    /// <summary>Clicks a pixel of BerryOS's screen.</summary>
    public static void ClickOnBerryOS(Point pixel) => Click(OnBerryOS(pixel));

    /// <summary>Clicks a pixel of BerryOS's screen.</summary>
    public static void ClickOnBerryOS(int x, int y) => ClickOnBerryOS(new Point(x, y));

    /// <summary>Drags with the left button held from one pixel of BerryOS's screen to another.</summary>
    public static void DragOnBerryOS(Point from, Point to)
    {
        Mouse(OnBerryOS(from));
        Step();
        Mouse(OnBerryOS(from), true);
        Step();
        Mouse(OnBerryOS(to), true);
        Step();
        Mouse(OnBerryOS(to));
        Step();
    }

    /// <summary>A point on the BerryOS desktop icon in grid cell (column, row).</summary>
    public static Point DesktopIcon(int column, int row) => new(34 + 60 * column, 26 + 60 * row);

    /// <summary>Double-clicks the BerryOS desktop icon in grid cell (column, row).</summary>
    public static void DoubleClickIcon(int column, int row)
    {
        // Two clicks of three frames each.
        ClickOnBerryOS(DesktopIcon(column, row));
        ClickOnBerryOS(DesktopIcon(column, row));
    }

    /// <summary>Double-clicks the desktop icon in grid cell (column, row) and returns the app it opened.</summary>
    public static T OpenIcon<T>(Lobby lobby, int column, int row) where T : LobbyApp
    {
        DoubleClickIcon(column, row);
        return Assert.IsType<T>(lobby.Apps.Last());
    }
}
