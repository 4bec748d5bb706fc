/*
 * Simulates a desktop screen in the lobby room and drives its input. Each Update draws the
 * desktop, its app windows, the taskbar and the cursor into an offscreen render target. Render
 * then draws the room background, any earned stamps and, when enabled, that target scaled into the
 * room's screen area. Input also runs in Update: mouse events are raised first. Controller input
 * then goes to the selected app, or to the LobbyButtons events when no app is selected. The Apps
 * list order is the window stacking order: the last app is drawn on top and is the one kept
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.ModInterop;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using System.Xml;
using Celeste.Mod.Entities;
using Celeste.Mod.CrossoverCollab.Code;
using FMOD.Studio;
using Microsoft.Xna.Framework.Input;
using Celeste.Mod.DoonvHelper.Utils;

namespace Celeste.Mod.CrossoverCollab.Lobby;

[CustomEntity("CrossoverCollab/Lobby")]
[Tracked]
public class Lobby : Entity
{
    /// <summary>
    /// Base for lobby parts, holding the owning lobby for subclasses and requiring each to draw
    /// itself.
    /// </summary>
    public abstract class Component(Lobby lobby) : Framework
    {
        protected Lobby lobby = lobby;
        public abstract void Render();
    }
    #region FIELDS
    public LobbyMouse Mouse;
    /// <summary>
    /// Screen-space origin of the desktop area, which is the unscaled origin multiplied by
    /// lobbyScale and recomputed every Update.
    /// </summary>
    private Vector2 Transformer;
    private Rectangle mouseScreenTransform;
    public LobbyButtons Buttons = new LobbyButtons();
    public float BerryOSLogoAlpha = 0f;
    public bool RenderBerryOS = false;
    public bool RenderMainDesktop = false;
    public bool thingy = false;
    public static readonly Rectangle ScreenDimensions = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
    /// <summary>
    /// Desktop area inside the room background in unscaled pixels; 180x135 is one third of 540x405,
    /// which is why Render draws the target at a 0.333 factor.
    /// </summary>
    public static readonly Rectangle ScreenGuiTransform = new Rectangle(70, 22, 180, 135);
    public readonly Color TaskbarColor = Calc.HexToColor("d9d3b1");
    public readonly Color DesktopColor = Calc.HexToColor("118475");
    public Color DesktopBGColor = Color.Black;
    /// <summary>
    /// Drawn in list order, so later apps cover earlier ones; Update moves the selected app to the
    /// end.
    /// </summary>
    public List<LobbyApp> Apps = [];
    public const int ScreenWidth = 540;
    public const int ScreenHeight = 405;
    public SpriteBatch PixelSpriteBatch;
    private readonly MTexture roomBG;
    private readonly MTexture berryOSLogo;
    /// <summary>
    /// Each name gives both a session flag (name + "_heart") and a texture path under
    /// furnitureStamps/stamp_.
    /// </summary>
    private static readonly List<string> stampNames = [
        "lorsator",
        "Terraria",
        "LastLocationUnknown",
        "QueenOfThievesNew",
        "lannemex",
        "CatAndComparator",
        "Ralnotro",
        "GeometryDash",
        "earthblade",
        "vvvvvv",
        "Echo",
        "Ghajestis",
        "Inferno_",
        "Dadish",
        "Brutal_Orchestra",
        "Catbird",
        "evaPortal",
        "evaCelestris",
        "Knight"
    ];
    private VirtualRenderTarget desktopTarget;
    private MTexture startBerryIcon;
    private Desktop desktop;
    private MTexture dateNAudioImage;
    /// <summary>
    /// Focused side button of the Map app, kept across frames and clamped to that app's button
    /// range.
    /// </summary>
    private int mapFocusIndex = 0;
    /// <summary>
    /// Cursor name resolved against the Cursors/ texture folder.
    /// </summary>
    private string cursorTexture;
    #endregion
    #region METHODS
    public Lobby() : base()
    {
        Tag = TagsExt.SubHUD;
        Depth = 1;
        roomBG = Framework.GetTexture("bg");
        berryOSLogo = Framework.GetTexture("berryOSlogo");
        startBerryIcon = Framework.GetTexture("startberry");
        // The tray icon variant follows the sound setting; UpdateSettings repeats this choice
        // after settings change.
        dateNAudioImage = PointsModule.SaveData.Settings_Sounds ? Framework.GetTexture("desktopicons/dateNAudio") : Framework.GetTexture("desktopicons/dateNAudioSilent");

        // The cursor is the first saved setting entry containing "Cursor". When there is none,
        // FirstOrDefault returns null and CursorBird is used.
        if (PointsModule.SaveData.Settings_Cursor.FirstOrDefault(s => s.Contains("Cursor")) != null)
        {
            cursorTexture = PointsModule.SaveData.Settings_Cursor.FirstOrDefault(s => s.Contains("Cursor"));
        }
        else
        {
            cursorTexture = "CursorBird";
        }
        Mouse = new LobbyMouse()
        {
            ScreenTransform = ScreenGuiTransform,
            Texture = Framework.GetTexture("Cursors/" + cursorTexture)
        };
        // Render draws with this batch so its scaled room drawing stays separate from
        // Draw.SpriteBatch, which Update uses for the desktop target.
        PixelSpriteBatch = new SpriteBatch(Draw.SpriteBatch.GraphicsDevice);
        desktopTarget = VirtualContent.CreateRenderTarget("cc-desktop", ScreenWidth, ScreenHeight);
        desktop = new Desktop(this);

        // Each child node of the desktop XML that CreateIcon accepts becomes an icon at grid cell
        // (x, y). Missing coordinates default to 0, and a non-numeric one makes int.Parse throw.
        foreach (XmlNode node in Framework.FileSystem.Desktop.ChildNodes)
        {
            ReadFileSystemIcons.IconInfo? createdIcon = ReadFileSystemIcons.CreateIcon(node, this);
            if (createdIcon.HasValue)
            {
                ReadFileSystemIcons.IconInfo icon = createdIcon.Value;
                int x = int.Parse(node.Attributes["x"]?.Value ?? "0");
                int y = int.Parse(node.Attributes["y"]?.Value ?? "0");

                // A later node with the same coordinates replaces the earlier icon in that cell.
                desktop.Icons.Icons[x, y] = new Desktop.Icon(icon.Icon, icon.Name, icon.Action);
            }
        }
    }
    /// <summary>
    /// Lets every open app react to the scene ending, then releases the render target and sprite
    /// batch.
    /// </summary>
    public override void SceneEnd(Scene scene)
    {
        base.SceneEnd(scene);
        foreach (LobbyApp app in Apps)
        {
            app.OnSceneEnd();
        }
        desktopTarget.Dispose();
        PixelSpriteBatch.Dispose();
    }
    public override void Removed(Scene scene)
    {
        base.Removed(scene);
        ((Level)scene).PauseLock = false;
        desktopTarget.Dispose();
        PixelSpriteBatch.Dispose();
    }
    public void End()
    {
        Remove();
    }
    public override void Update()
    {
        base.Update();
        // Pausing is blocked only while the desktop is shown and the selected app is a Notepad or
        // BerryChat.
        SceneAs<Level>().PauseLock = RenderMainDesktop && Apps.Any(app => app.Selected && (app is Notepad or BerryChat));
        Level level = SceneAs<Level>();
        // Resetting the idle timer every frame stops the player's idle animation from starting
        // while the lobby is active.
        level.Tracker.GetEntity<Player>()?.idleTimer = 0f;

        // Example: with lobbyScale 6 the origin is (420, 132), and the mouse area is 179*6 = 1074
        // by 134*6 = 804 pixels.
        Transformer = ScreenGuiTransform.Location.ToVector2() * PointsModule.Instance.lobbyScale;
        mouseScreenTransform = new Rectangle(
                (int)Transformer.X,
                (int)Transformer.Y,
                (int)((ScreenGuiTransform.Width - 1) * PointsModule.Instance.lobbyScale),
                (int)((ScreenGuiTransform.Height - 1) * PointsModule.Instance.lobbyScale)
            );
        Mouse.ScreenTransform = mouseScreenTransform;

        if (MInput.Mouse != null)
        {
            Mouse.InvokeMouseEvents();

            // Example: with Apps [A, B, C] and A selected, A is moved to the end to give [B, C,
            // A]. SelectNewApp then marks only A and clears desktop icon selection.
            int selectedIndex = Apps.FindIndex(app => app.Selected);
            if (selectedIndex >= 0)
            {
                LobbyApp selectedApp = Apps[selectedIndex];
                if (selectedIndex < Apps.Count - 1)
                {
                    Apps.Remove(selectedApp);
                    Apps.ForEach(app => app.Selected = false);
                    Apps.Add(selectedApp);
                    SelectNewApp();
                }

                // Map gets up/down focus and confirm, and Explorer gets four-way movement.
                // Explorer's cancel comes from the Jump button, not MenuCancel.
                if (selectedApp is Map mapApp)
                {
                    MapAppButtonInputs(mapApp);
                }
                if (selectedApp is Explorer explorerApp)
                {
                    Vector2 dir = Vector2.Zero;
                    if (Input.MenuLeft.Pressed) dir.X -= 1;
                    if (Input.MenuRight.Pressed) dir.X += 1;
                    if (Input.MenuUp.Pressed) dir.Y -= 1;
                    if (Input.MenuDown.Pressed) dir.Y += 1;

                    bool confirm = Input.MenuConfirm.Pressed && !Input.MenuConfirm.Repeating;
                    bool cancel = Input.Jump.Pressed && !Input.Jump.Repeating;

                    explorerApp.HandleInput(dir, false, confirm, cancel);
                }
                // MenuCancel closes the selected app, except for the Notepad and BerryChat apps.
                if (Input.MenuCancel.Pressed && !Input.MenuCancel.Repeating && selectedApp is not (Notepad or BerryChat))
                {
                    selectedApp?.Close();
                }
            }
            else
            {
                // Controller input reaches desktop listeners only when no app is selected.
                Buttons.InvokeButtonEvents();
            }
        }

        // The target must be bound before Clear so the clear fills the desktop, not the back
        // buffer; Render only draws the finished texture.
        Engine.Graphics.GraphicsDevice.SetRenderTarget(desktopTarget);
        Engine.Graphics.GraphicsDevice.Clear(DesktopBGColor);

        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, RasterizerState.CullNone, null, Matrix.Identity);
        // The logo is drawn every frame with BerryOSLogoAlpha, so changing that value fades it in
        // or out even while the desktop is hidden.
        berryOSLogo.Draw(new Vector2(80, 90), new Vector2(0, 0), Color.White * BerryOSLogoAlpha);

        if (RenderMainDesktop)
        {
            desktop.Render();

            foreach (LobbyApp app in Apps)
            {
                app.Render();
            }

            // A 28-pixel taskbar along the bottom, with a 1-pixel white highlight line just below
            // its top edge.
            Draw.Rect(0f, desktopTarget.Height - 28, desktopTarget.Width, 28, Framework.Color98.LightGray);
            Draw.Rect(0f, desktopTarget.Height - 27, desktopTarget.Width, 1, Framework.Color98.White);

            for (int i = 0; i < Apps.Count; i++)
            {
                LobbyApp app = Apps[i];
                // Task buttons are 35 wide and spaced 40 apart starting at x = 66, so the third
                // app (i = 2) sits at x = 146.
                Rectangle taskRect = new Rectangle(66 + 40 * i, desktopTarget.Height - 24, 35, 22);
                if (app.Selected)
                {
                    Framework.DrawDitheredRect(taskRect, Framework.Color98.White, Framework.Color98.White);
                }
                else
                {
                    Framework.DrawDitheredRect(taskRect, Framework.Color98.White, Framework.Color98.LightGray);
                }

                Framework.DrawLitRect(taskRect, new(Framework.Color98.Black, Framework.Color98.White, Framework.Color98.DarkGray, Framework.Color98.LightGray));
                app.WindowIcon.Draw(new Vector2(taskRect.X+9, taskRect.Y + 3));
            }

            string startStr = Dialog.Clean("CC_Lobby_Intro_Start");
            Rectangle startBounds = Framework.RectPositionToAbsolute(new Rectangle(2, -2, 54, 22), ScreenDimensions, Framework.Side.BottomLeft);

            // Mouse.X and Mouse.Y are in desktop coordinates, the same space as startBounds, so
            // the hover test needs no conversion.
            if(startBounds.Contains(Mouse.X, Mouse.Y))
            {
                Framework.DrawDitheredRect(new Rectangle(startBounds.X + 1, startBounds.Y + 1, startBounds.Width - 1, startBounds.Height - 1), Framework.Color98.White);
            }

            startBerryIcon.Draw(new Vector2(startBounds.Left + 4, startBounds.Center.Y), new Vector2(0, startBerryIcon.Height / 2f), Color.White);
            Framework.DrawLitRect(startBounds, Framework.RectColors.Button);
            Framework.Font3.Draw(startStr, new Point(startBounds.Left + 23, startBounds.Center.Y), Framework.Color98.Black, null, new Vector2(0.0f, 0.5f));
            Draw.Rect(startBounds.Right + 4, startBounds.Top, 1, startBounds.Height, Framework.Color98.White);
            Draw.Rect(startBounds.Right + 3, startBounds.Top, 1, startBounds.Height, Framework.Color98.DarkGray);

            // "t" is the short time pattern of the current culture.
            string time = DateTime.Now.ToString("t");
            Rectangle trayBounds = Framework.RectPositionToAbsolute(
                new Rectangle(-2, -2, 98, 22),
                ScreenDimensions, Framework.Side.BottomRight);
            dateNAudioImage.Draw(new Vector2(trayBounds.X+3, trayBounds.Y + 3));
            Framework.DrawLitRect(trayBounds, new(Framework.Color98.DarkGray, Framework.Color98.White, Framework.Color98.LightGray, Framework.Color98.LightGray));
            {
                Framework.Font2.Draw(time, new Point(desktopTarget.Width - 11, trayBounds.Center.Y), Color.Black, null, new Vector2(1.0f, 0.5f));
            }
            Draw.Rect(trayBounds.Left - 3, trayBounds.Top, 1, trayBounds.Height, Framework.Color98.White);
            Draw.Rect(trayBounds.Left - 4, trayBounds.Top, 1, trayBounds.Height, Framework.Color98.DarkGray);

            // The cursor is drawn last so it sits above every window and the taskbar, at half
            // scale.
            Mouse.Texture.DrawCentered(Mouse.VecPos, Color.White, 0.5f);
        }

        Draw.SpriteBatch.End();
    }
    public override void Render()
    {
        base.Render();
        PixelSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, RasterizerState.CullNone, null, Matrix.Identity);
        // The background and stamps are scaled by lobbyScale from the top-left corner.
        roomBG.Draw(ref PixelSpriteBatch, Vector2.Zero, Vector2.Zero, Color.White, PointsModule.Instance.lobbyScale);
        foreach (var stamp in stampNames)
        {
            string stampFlag = stamp + "_heart";
            // A stamp overlay appears for each name whose heart flag is set in the session.
            if (SceneAs<Level>().Session.GetFlag(stampFlag))
            {
                Framework.GetTexture($"furnitureStamps/stamp_{stamp}").Draw(ref PixelSpriteBatch, Vector2.Zero, Vector2.Zero, Color.White, PointsModule.Instance.lobbyScale);
            }
        }

        if (RenderBerryOS)
        {
            // The 540x405 target is drawn at lobbyScale*0.333. For example, with lobbyScale 6 it
            // becomes about 1079x809 pixels at (420, 132).
            PixelSpriteBatch.Draw(desktopTarget, ScreenGuiTransform.Location.ToVector2() * PointsModule.Instance.lobbyScale, desktopTarget.Bounds, Color.White, 0f, Vector2.Zero, PointsModule.Instance.lobbyScale * 0.333f, SpriteEffects.None, 0f);
        }

        PixelSpriteBatch.End();
    }
    public override void Added(Scene scene)
    {
        base.Added(scene);

        //Fixes Turtle holding your backpack and krakathur floating weirdly
        Player player = scene.Tracker.GetEntity<Player>();
        if (player != null)
        {
            player.DummyAutoAnimate = false;
        }
    }
    /// <summary>
    /// Reapplies the cursor and tray icon after settings change. Unlike the constructor, it keeps
    /// the current cursor when no entry contains "Cursor".
    /// </summary>
    public void UpdateSettings()
    {
        string newCursorTexture = PointsModule.SaveData.Settings_Cursor.FirstOrDefault(s => s.Contains("Cursor"));
        if (!string.IsNullOrEmpty(newCursorTexture) && newCursorTexture != cursorTexture)
        {
            cursorTexture = newCursorTexture;
            Mouse.Texture = Framework.GetTexture("Cursors/" + cursorTexture);
        }
        dateNAudioImage = PointsModule.SaveData.Settings_Sounds ? Framework.GetTexture("desktopicons/dateNAudio") : Framework.GetTexture("desktopicons/dateNAudioSilent");
    }
    /// <summary>
    /// Marks only the last app selected, then clears the desktop's drag-selection start and every
    /// icon highlight.
    /// </summary>
    public void SelectNewApp()
    {
        for (int i = 0; i < Apps.Count; i++)
        {
            Apps[i].Selected = i == Apps.Count - 1;
        }
        desktop.selectionStartPos = null;
        desktop.Icons.ForEachIcon(info => info.Icon.iconSelected = false);
    }
    /// <summary>
    /// Example: with 3 side buttons and focus at 2, pressing down gives 3, which is clamped back to
    /// 2. The move sound still plays because input.Y was nonzero.
    /// </summary>
    private void MapAppButtonInputs(Map mapApp)
    {
        Vector2 input = Vector2.Zero;
        bool btnConfirm = Input.MenuConfirm.Pressed && !Input.MenuConfirm.Repeating;
        bool btnCancel = Input.MenuCancel.Pressed && !Input.MenuCancel.Repeating;
        if (Input.MenuUp.Pressed) input.Y -= 1;
        if (Input.MenuDown.Pressed) input.Y += 1;

        if (input.Y != 0)
        {
            mapFocusIndex = Math.Clamp(mapFocusIndex + (int)input.Y, 0, mapApp.Sidebuttons.Length - 1);
            if (PointsModule.SaveData.Settings_Sounds)
            {
                Audio.Play("event:/game/general/assist_dash_aim");
            }
        }
        // Selection flags are rewritten every frame, so exactly the focused button is marked.
        for (int i = 0; i < mapApp.Sidebuttons.Length; i++)
        {
            mapApp.Sidebuttons[i].Selected = i == mapFocusIndex;
        }
        if (btnConfirm)
        {
            // Confirm acts as if the focused button had been clicked and released.
            mapApp.Sidebuttons[mapFocusIndex].SimulateRelease();
        }
    }
    #endregion
    public class LobbyMouse
    {
        /// <summary>
        /// The last position is cached and refreshed only while the game window is active, so the
        /// cursor stays frozen while the window is unfocused.
        /// </summary>
        private Vector2 lastPosition;
        private Vector2 currentPosition
        {
            get
            {
                if (Engine.Instance.IsActive)
                {
                    lastPosition = MInput.Mouse.Position;
                }
                return lastPosition;
            }
        }
        public MTexture Texture;
        /// <summary>
        /// Clamps the raw mouse position to the scaled screen area, subtracts its origin and halves
        /// the result. Example: raw (720, 432) with origin (420, 132) gives (300, 300)/2 = (150,
        /// 150).
        /// </summary>
        public Vector2 VecPos => (Calc.Clamp(currentPosition, ScreenTransform.Left, ScreenTransform.Top, ScreenTransform.Right, ScreenTransform.Bottom) - ScreenTransform.Location.ToVector2()) / 2;
        /// <summary>
        /// Integer form of the same mapping; after clamping the offsets are non-negative, so the
        /// division truncates downward.
        /// </summary>
        public Point Position => (Calc.Clamp(
                        currentPosition,
                        ScreenTransform.Left,
                        ScreenTransform.Top,
                        ScreenTransform.Right,
                        ScreenTransform.Bottom
                    ).ToPoint() - ScreenTransform.Location) / new Point(2, 2);
        public Rectangle ScreenTransform;
        public int X => Position.X;
        public int Y => Position.Y;
        /// <summary>
        /// True if the pointer is inside any app window, whatever the stacking.
        /// </summary>
        public bool MouseOnApp(List<LobbyApp> apps)
        {
            foreach (LobbyApp app in apps)
            {
                if (app.OuterWindowDimensions.Contains(Position)) { return true; }
            }
            return false;
        }
        /// <summary>
        /// Walks from the topmost window down and answers at the first window containing the
        /// pointer. It is true only when that window is targetApp, so a covered window reports
        /// false. The explicit generic Reverse uses the LINQ version, which leaves the list order
        /// unchanged.
        /// </summary>
        public bool MouseOnApp(List<LobbyApp> apps, LobbyApp targetApp)
        {
            foreach (LobbyApp app in apps.Reverse<LobbyApp>())
            {
                if (app.OuterWindowDimensions.Contains(Position)) { return (app == targetApp); }
            }
            return false;
        }


        #region EVENTS
        public event Action Pressed, Released, PressedRight, ReleasedRight;
        /// <summary>
        /// Mouse events fire only while the session marks the computer as in use.
        /// </summary>
        public void InvokeMouseEvents()
        {
            if (CrossoverCollabModule.Session.IsUsingComputer)
            {
                if (MInput.Mouse.PressedLeftButton) { Pressed?.Invoke(); }
                if (MInput.Mouse.ReleasedLeftButton) { Released?.Invoke(); }
                if (MInput.Mouse.PressedRightButton) { PressedRight?.Invoke(); }
                if (MInput.Mouse.ReleasedRightButton) { ReleasedRight?.Invoke(); }
            }
        }
        #endregion
    }
    public class LobbyButtons
    {
        #region EVENTS
        public event Action<Vector2, bool> PressedDirection;
        public event Action PressedConfirm, PressedCancel;

        /// <summary>
        /// Pressed directions are summed, so left and right together cancel to zero and raise no
        /// event. Up and right give (1, -1). The flag is true when any contributing button press is
        /// a repeat.
        /// </summary>
        public void InvokeButtonEvents()
        {
            VirtualButton[] moveButtons = [Input.MenuLeft, Input.MenuRight, Input.MenuUp, Input.MenuDown];
            Vector2[] moveVectors = [-Vector2.UnitX, Vector2.UnitX, -Vector2.UnitY, Vector2.UnitY];
            Vector2 dir = Vector2.Zero;
            bool allreadyPressed = false;

            if (CrossoverCollabModule.Session.IsUsingComputer)
            {
                for (int i = 0; i < moveButtons.Length; i++)
                {
                    if (moveButtons[i].Pressed)
                    {
                        allreadyPressed |= moveButtons[i].Repeating;
                        dir += moveVectors[i];
                    }
                }

                if (dir != Vector2.Zero)
                {
                    PressedDirection?.Invoke(dir, allreadyPressed);
                    if (PointsModule.SaveData.Settings_Sounds)
                    {
                        Audio.Play("event:/game/general/assist_dash_aim");
                    }
                }

                // Confirm and cancel fire only on the first press, never on held-key repeats.
                if (Input.MenuConfirm.Pressed && !Input.MenuConfirm.Repeating)
                {
                    PressedConfirm?.Invoke();
                }
                if (Input.MenuCancel.Pressed && !Input.MenuCancel.Repeating)
                {
                    PressedCancel?.Invoke();
                }
            }
        }
        #endregion
    }
}
