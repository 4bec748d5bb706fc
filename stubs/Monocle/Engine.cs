// Stand-in for Monocle's Engine (Celeste's engine): a MonoGame Game that runs the current scene each frame in
// 1920x1080 HUD space.  Without Run() (tests): `var engine = new Engine(); engine.RunOneFrame();` creates the
// GraphicsDevice and calls Initialize (which calls Draw.Initialize) and runs one frame; after that Engine.Step() updates
// one frame (DeltaTime 1/60) and Engine.RenderFrame() renders it. Engine.ContentDirectory is the folder relative paths
// of textures and Sprites.xml are read from (the mod root; tests and the example set it).
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public partial class Engine : Game
{
    public static Engine Instance { get; private set; }
    public static GraphicsDeviceManager Graphics { get; private set; }
    public static Commands Commands { get; private set; } = new Commands();
    public static int Width { get; private set; } = 1920;
    public static int Height { get; private set; } = 1080;
    public static int ViewHeight { get; private set; } = 1080;
    public static float DeltaTime { get; private set; } = 1f / 60f;
    public static float RawDeltaTime { get; private set; } = 1f / 60f;
    public static float TimeRate = 1f;
    public static Matrix ScreenMatrix = Matrix.Identity;
    public static string ContentDirectory = Directory.GetCurrentDirectory();

    private static Scene scene;
    private static Scene nextScene;

    public static Scene Scene
    {
        get => scene;
        set => nextScene = value;
    }

    public Engine()
    {
        Instance = this;
        Graphics = new GraphicsDeviceManager(this)
        {
            PreferredBackBufferWidth = Width,
            PreferredBackBufferHeight = Height
        };
        Graphics.DeviceReset += (_, _) => UpdateView();
        Content.RootDirectory = "Content";
    }

    /// <summary>The view follows the back buffer (a resized window): the largest 16:9 part of it, HUD space scaled to it.</summary>
    private static void UpdateView()
    {
        PresentationParameters buffer = Instance.GraphicsDevice.PresentationParameters;
        float scale = Math.Min(buffer.BackBufferWidth / (float)Width, buffer.BackBufferHeight / (float)Height);
        ViewHeight = (int)(Height * scale);
        ScreenMatrix = Matrix.CreateScale(scale);
    }

    protected override void Initialize()
    {
        base.Initialize();
        Monocle.Draw.Initialize(GraphicsDevice);
    }

    /// <summary>The window has focus, or input is fed by a test (MInput.ReadFromDevice off).</summary>
    public new bool IsActive => base.IsActive || !MInput.ReadFromDevice;

    protected override void Update(GameTime gameTime)
    {
        RawDeltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (RawDeltaTime <= 0f) RawDeltaTime = 1f / 60f;
        Step();
        base.Update(gameTime);
    }

    /// <summary>One frame of the game: input, scene switch, then the scene's update.</summary>
    public static void Step()
    {
        DeltaTime = RawDeltaTime * TimeRate;
        MInput.Update();
        if (nextScene != scene)
        {
            scene?.End();
            scene = nextScene;
            scene?.Begin();
        }
        if (scene != null)
        {
            scene.BeforeUpdate();
            scene.Update();
            scene.AfterUpdate();
        }
    }

    protected override void Draw(GameTime gameTime)
    {
        RenderFrame();
        base.Draw(gameTime);
    }

    /// <summary>Renders the current scene to the back buffer.</summary>
    public static void RenderFrame()
    {
        GraphicsDevice device = Instance.GraphicsDevice;
        scene?.BeforeRender();
        device.SetRenderTarget(null);
        device.Clear(Color.Black);
        scene?.Render();
        scene?.AfterRender();
    }
}
