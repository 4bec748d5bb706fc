/*
 * Implements a desktop-style window for the lobby, plus nested scroll bar, button and component
 * types. The constructor subscribes to the lobby mouse's Pressed and Released events.
 * onMousePressed decides whether the window becomes selected and whether a title drag or a border
 * resize starts, and stores that state. Render then applies the drag or resize from the current
 * mouse position each frame, clamps the size, and draws the border, title bar and menu rows before
 * calling the virtual InnerRender. Components keep Dimensions relative to their parent and record
 * AbsoluteDimensions when rendered, so button hit tests use the position from the most recent
 * render.
 */
using Celeste.Mod.DoonvHelper.Utils;
using Microsoft.Xna.Framework;
using Monocle;
using NLua;
using System;
using System.Collections.Generic;
using static Celeste.Mod.CrossoverCollab.Lobby.Framework;

namespace Celeste.Mod.CrossoverCollab.Lobby;

// A normal app
public class LobbyApp : Lobby.Component
{
	/// <summary>
	/// Drawn in the title bar, trimmed by PixelFont.Cleanup to the window width minus 36 pixels.
	/// </summary>
	public string WindowTitle;

	/// <summary>
	/// Besides sizing the title strip and offsetting InnerDimensions, ScrollBar reuses this value
	/// as the top of its vertical drag track.
	/// </summary>
	public const int TitleHeight = 18;

	public MTexture WindowIcon;

	/// <summary>
	/// Client rectangle including the title bar. Dragging, border resizing and the maximize and
	/// minimize buttons all write to it directly.
	/// </summary>
	public Rectangle WindowDimensions;

	public Point MinimumSize;

	/// <summary>
	/// An axis left at int.MaxValue skips the maximum clamp in Render entirely.
	/// </summary>
	public Point MaximumSize;

	/// <summary>
	/// Adds an 8-pixel margin on each side; a 300x200 window at (50,50) becomes (42,42,316,216). A
	/// press in this margin but outside WindowDimensions starts a resize.
	/// </summary>
	public Rectangle OuterWindowDimensions => WindowDimensions.Inflated(8, 8);

	public Rectangle TitleDimensions => new(WindowDimensions.X, WindowDimensions.Y, WindowDimensions.Width, TitleHeight);

	/// <summary>
	/// Compared at the start of Render against the previous frame's size, so a drag or resize
	/// applied later in that Render is only reported on the next frame.
	/// </summary>
	public bool WindowSizeChanged;

	public static readonly Color SelectedWindowTitleColor = Color98.DarkBlue;

	public static readonly Color DeselectedWindowTitleColor = Color98.DarkGray;

	/// <summary>
	/// Gates border resizing and the maximize and minimize buttons, including whether those buttons
	/// are drawn.
	/// </summary>
	public bool CanResize = true;

	/// <summary>
	/// Becomes false only at the end of the frame in which Close ran.
	/// </summary>
	public bool appOpened;

	/// <summary>
	/// Cleared on every mouse press and set again only if that press lands on this window or its
	/// taskbar button. Buttons, scrolling and aim input all ignore an unselected window.
	/// </summary>
	public bool Selected = true;

	public bool MouseOnApp => this.lobby.Mouse.MouseOnApp(this.lobby.Apps, this);

	public Button CloseButton = null;
	public Button MaximizeButton = null;
	public Button MinimizeButton = null;

	/// <summary>
	/// The setter recomputes UpperMenuBarHeight as the sum, over rows, of the tallest component
	/// plus 2. Rows of heights 16 and 14 give 18 + 16 = 34. Changing the arrays in place does not
	/// update the height; the property must be reassigned.
	/// </summary>
	public AppComponent[][] UpperMenuBar
	{
		get => _UpperMenuBar;
		set
		{
			_UpperMenuBar = value;
			int h = 0;
			foreach (AppComponent[] ac in _UpperMenuBar)
			{
				int height = 0;
				foreach (AppComponent a in ac)
					height = Math.Max(a.Height, height);
				h += height + 2;
			}
			UpperMenuBarHeight = h;
		}
	}
	/// <summary>
	/// Starts empty so that Render and InnerDimensions work when there is no menu.
	/// </summary>
	private AppComponent[][] _UpperMenuBar = [];

	public int UpperMenuBarHeight
	{ get; private set; }

	/// <summary>
	/// Each button is 16 pixels high and 8 pixels wider than its text. The menu row offset in
	/// Render adds TitleHeight twice, so the Y of -18 cancels one of them and places the row 2
	/// pixels below the title bar. X stays 0 because Render advances each component's offset along
	/// the row.
	/// </summary>
	public Button[] CreateButtonRow(params string[] names)
	{
		Button[] buttons = new Button[names.Length];
		for (var i = 0; i < names.Length; i++)
		{
			buttons[i] = new(this, new Rectangle(0, -18, Font2.MeasureWidth(names[i]) + 8, 16), names[i]);
		}
		return buttons;
	}

    /// <summary>
    /// Defaults to a 300x200 window at (50,50). oldWindowSize is seeded so the first Render does
    /// not report a size change. The mouse subscriptions made here are removed again by Close.
    /// </summary>
    public LobbyApp(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby)
	{
		WindowDimensions = windowDimensions ?? new Rectangle(50, 50, 300, 200);
		oldWindowSize = new Point(WindowDimensions.Width, WindowDimensions.Height);

		this.lobby.Mouse.Pressed += onMousePressed;
		this.lobby.Mouse.Released += onMouseReleased;

		WindowTitle = "Window";

		MinimumSize = new Point(80, 50);
		MaximumSize = new Point(int.MaxValue, int.MaxValue);

		WindowIcon = Framework.GetTexture("icons/default");

		appOpened = true;

		CloseButton = new(this, new Rectangle(-1, 2, 16, 14), "", Framework.GetTexture("icons/close"));
		CloseButton.OnReleased += () => Close();
		MaximizeButton = new(this, new Rectangle(-21, 2, 16, 14), "", Framework.GetTexture("icons/maximize"));
		MinimizeButton = new(this, new Rectangle(-41, 2, 16, 14), "", Framework.GetTexture("icons/minimize"));
		// Snaps to a fixed 532x369 rectangle at (4,4). The previous size is not kept, so pressing
		// this again does not restore it.
		MaximizeButton.OnReleased += () =>
		{
			if (CanResize)
			{
				WindowDimensions.X = 4;
				WindowDimensions.Y = 4;
				WindowDimensions.Width = 532;
				WindowDimensions.Height = 369;
			}
		};

        // Shrinks to MinimumSize and leaves the top-left position unchanged.
        MinimizeButton.OnReleased += () =>
        {
            if (CanResize)
            {
                WindowDimensions.Width = MinimumSize.X;
                WindowDimensions.Height = MinimumSize.Y;
            }
        };
    }

	// Directionalize.
	public static Point GetCursorSideOfWindow(Rectangle window, Point position)
		=> position.X < window.Left
		? position.Y < window.Top
			? new(-1, -1)
			: position.Y > window.Bottom
				? new(-1, 1)
				: new(-1, 0)
		: position.X > window.Right
			? position.Y < window.Top
				? new(1, -1)
				: position.Y > window.Bottom
					? new(1, 1)
					: new(1, 0)
			: position.Y < window.Top
				? position.X < window.Left
					? new(-1, -1)
					: position.X > window.Right
						? new(1, -1)
						: new(0, -1)
				: position.Y > window.Bottom
					? position.X < window.Left
						? new(-1, 1)
						: position.X > window.Right
							? new(1, 1)
							: new(0, 1)
					: Point.Zero;

	/// <summary>
	/// Unsubscribes the window's own mouse handlers immediately. Removal from lobby.Apps and
	/// clearing appOpened are deferred to the scene's end of frame.
	/// </summary>
	public virtual void Close()
	{
		lobby.Mouse.Pressed -= onMousePressed;
		lobby.Mouse.Released -= onMouseReleased;
		lobby.Scene.OnEndOfFrame += () =>
		{
			lobby.Apps.Remove(this);
			appOpened = false;
		};
	}

	/// <summary>
	/// Cursor offset from the window's top-left corner when the title was grabbed. While it is
	/// non-null, the window follows the mouse.
	/// </summary>
	private Point? windowDragStartPos;
	/// <summary>
	/// Direction from GetCursorSideOfWindow, such as (-1,0) for the left border. While it is
	/// non-null, Render resizes the window along that direction.
	/// </summary>
	private Point? windowResizeSide;
	private void onMousePressed()
	{
		// Prevents selecting multiple windows with one click.
		Selected = false;

		int taskbarIndex = lobby.Apps.FindIndex(app => app == this);
		// Taskbar slots are 40 pixels apart, starting at x=66. Index 2 gives (146,381,35,22). A
		// press there selects the window without starting a drag.
		Rectangle taskbarButton = new(66 + (40 * taskbarIndex), 381, 35, 22);

		if (taskbarButton.Contains(lobby.Mouse.X, lobby.Mouse.Y))
		{
			Selected = true;
			return;
		}

		// The title bar takes precedence over resizing. A press in the client area only selects
		// the window.
		if (OuterWindowDimensions.Contains(lobby.Mouse.Position) && MouseOnApp)
		{
			Selected = true;
			if (TitleDimensions.Contains(lobby.Mouse.Position))
				windowDragStartPos = lobby.Mouse.Position - WindowDimensions.Location;
			else if (!WindowDimensions.Contains(lobby.Mouse.Position) && CanResize)
				windowResizeSide = GetCursorSideOfWindow(WindowDimensions, lobby.Mouse.Position);
		}
    }
    /// <summary>
    /// Ends any drag or resize, wherever the mouse is released.
    /// </summary>
    private void onMouseReleased()
	{
		windowDragStartPos = null;
		windowResizeSide = null;
	}

	private Point oldWindowSize;
	/// <summary>
	/// Processes input as well as drawing: the drag and resize are applied here each frame before
	/// anything is drawn. Dragging is suppressed while the close button is held.
	/// </summary>
	public override void Render()
	{
		WindowSizeChanged = oldWindowSize != new Point(WindowDimensions.Width, WindowDimensions.Height);
		oldWindowSize = new Point(WindowDimensions.Width, WindowDimensions.Height);
		// Window dragging
		if (windowDragStartPos is Point sp && !CloseButton.Pressed)
			WindowDimensions.Location = lobby.Mouse.Position - sp;

		// Window resizing
		if (windowResizeSide is Point side)
		{
			if (side.X > 0)
				WindowDimensions.Width = lobby.Mouse.X - WindowDimensions.Left;
			// Keeps the right edge fixed. With X=50 and width 300 (right edge 350), a mouse at
			// x=40 gives width 310 and X=40.
			if (side.X < 0)
			{
				int right = WindowDimensions.Right;
				WindowDimensions.Width = WindowDimensions.Right - lobby.Mouse.X;
				WindowDimensions.X = right - WindowDimensions.Width;
			}
			if (side.Y > 0)
				WindowDimensions.Height = lobby.Mouse.Y - WindowDimensions.Top;
			if (side.Y < 0)
			{
				int bottom = WindowDimensions.Bottom;
				WindowDimensions.Height = WindowDimensions.Bottom - lobby.Mouse.Y;
				WindowDimensions.Y = bottom - WindowDimensions.Height;
			}

			// For left and top resizes, the window is shifted back before the size is clamped so
			// the opposite edge stays put. With the right edge at 350 and the mouse at 300, width
			// 50 becomes X=270 and width 80, so the right edge is still 350.
			if (side.X < 0 && WindowDimensions.Width < MinimumSize.X)
				WindowDimensions.X += WindowDimensions.Width - MinimumSize.X;
			if (side.Y < 0 && WindowDimensions.Height < MinimumSize.Y)
				WindowDimensions.Y += WindowDimensions.Height - MinimumSize.Y;

			if (WindowDimensions.Width < MinimumSize.X)
				WindowDimensions.Width = MinimumSize.X;
			if (WindowDimensions.Height < MinimumSize.Y)
				WindowDimensions.Height = MinimumSize.Y;

			if (MaximumSize.X < int.MaxValue)
			{
				if (side.X < 0 && WindowDimensions.Width > MaximumSize.X)
					WindowDimensions.X += WindowDimensions.Width - MaximumSize.X;

				if (WindowDimensions.Width > MaximumSize.X)
					WindowDimensions.Width = MaximumSize.X;
			}

			if (MaximumSize.Y < int.MaxValue)
			{
				if (side.Y < 0 && WindowDimensions.Height > MaximumSize.Y)
					WindowDimensions.Y += WindowDimensions.Height - MaximumSize.Y;

				if (WindowDimensions.Height > MaximumSize.Y)
					WindowDimensions.Height = MaximumSize.Y;
			}
		}

		// Outer border
		Draw.Rect(OuterWindowDimensions, Color98.LightGray);

		// Window border
		Framework.DrawLitRect(OuterWindowDimensions, new RectColors(Color98.LightGray, Color98.Black, Color98.White, Color98.DarkGray));

		// Title bar
		DrawTitle();

		// Upper menu
		int r = 0;
		// Rows are stacked 2 pixels apart, and components within a row are placed 2 pixels apart,
		// matching the height computed in the UpperMenuBar setter.
		foreach (AppComponent[] row in UpperMenuBar)
		{
			int c = 0;
			int height = 0;
			foreach (AppComponent app in row)
			{
				app.Render(new(WindowDimensions.X + c, WindowDimensions.Y + 2 + TitleHeight + TitleHeight + r));
				c += app.Width + 2;
				height = Math.Max(app.Height, height);
			}
			r += height + 2;
		}

		// Content is drawn last so it appears over the frame and menu.
		InnerRender(InnerDimensions);
    }

    public void DrawTitle()
	{
		// Title bar
		Draw.Rect(TitleDimensions, Selected ? SelectedWindowTitleColor : DeselectedWindowTitleColor);
		// Window icon
		WindowIcon.Draw(WindowDimensions.Location.ToVector2() + new Vector2(2, 1));
		// Title text
		Font3.Draw(PixelFont.Cleanup(Font3, WindowTitle, WindowDimensions.Width - 36), WindowDimensions.Location + new Point(21, 4), Color98.White, clip: TitleDimensions);
		// The close button is drawn even when CanResize is false.
		if (CanResize)
		{
			MinimizeButton.Render(WindowDimensions, Side.TopRight);
			MaximizeButton.Render(WindowDimensions, Side.TopRight);
		}
		CloseButton.Render(WindowDimensions, Side.TopRight);
	}

	/// <summary>
	/// The client area below the title and menu, each followed by a 2-pixel gap. A 300x200 window
	/// with no menu gives Y+20 and height 180.
	/// </summary>
	public Rectangle InnerDimensions => new(WindowDimensions.X, WindowDimensions.Y + TitleHeight + 2 + UpperMenuBarHeight + 2, WindowDimensions.Width, WindowDimensions.Height - TitleHeight - 2 - UpperMenuBarHeight - 2);

	/// <summary>
	/// The default draws an empty indented panel. Subclasses override this to draw their content.
	/// </summary>
	public virtual void InnerRender(Rectangle innerDimensions) => Framework.DrawLitRect(innerDimensions, RectColors.Indent);
    public virtual void OnSceneEnd()
	{

	}
    /// <summary>
    /// scrollAmount ranges from -(contentHeight - viewport) to 0 and is meant as an offset added to
    /// content positions. In horizontal mode, contentHeight is used as the content width.
    /// </summary>
    public class ScrollBar : AppComponent
	{
		public float scrollAmount;

		public ScrollBar(LobbyApp app, int contentHeight, bool horizontal = false)
		{
			this.app = app;
			// Adds 16 pixels of padding to the content size.
			this.contentHeight = contentHeight + 16;
			this.isHorizontal = horizontal;

			scrollUpButton = new(app, new Rectangle(14, 2, 16, 16), "", Framework.GetTexture("icons/arrowUp"));
			scrollDownButton = new(app, new Rectangle(14, -18, 16, 16), "", Framework.GetTexture("icons/arrowDown"));

			scrollLeftButton = new(app, new Rectangle(2, 14, 16, 16), "", Framework.GetTexture("icons/arrowLeft"));
			scrollRightButton = new(app, new Rectangle(-18, 14, 16, 16), "", Framework.GetTexture("icons/arrowRight"));

			horizontalScrollDragButton = new(app, new Rectangle(16, 14, 16, 16), "",
				null,
				new Button.Colors() { RectColors = new RectColors(Color98.LightGray, Color98.Black, Color98.White, Color98.DarkGray) },
				new Button.Colors() { RectColors = new RectColors(Color98.LightGray, Color98.Black, Color98.White, Color98.DarkGray) });
			verticalScrollDragButton = new(app, new Rectangle(14, TitleHeight, 16, 16), "", null,
				new Button.Colors() { RectColors = new RectColors(Color98.LightGray, Color98.Black, Color98.White, Color98.DarkGray) },
				new Button.Colors() { RectColors = new RectColors(Color98.LightGray, Color98.Black, Color98.White, Color98.DarkGray) });
			horizontalScrollDragButton.OnPressed += () => { scrollDragStartPos = this.app.lobby.Mouse.VecPos.X - horizontalScrollDragButton.Dimensions.X; };
			horizontalScrollDragButton.OnReleased += () => { scrollDragStartPos = null; };
			verticalScrollDragButton.OnPressed += () => { scrollDragStartPos = this.app.lobby.Mouse.VecPos.Y - verticalScrollDragButton.Dimensions.Y; };
			verticalScrollDragButton.OnReleased += () => { scrollDragStartPos = null; };
			// The drag button's OnReleased fires only if the mouse is released over it, so this
			// lobby-wide handler ends a drag released anywhere else.
			this.app.lobby.Mouse.Released += () =>
			{
				if (scrollDragStartPos is not null)
					scrollDragStartPos = null;
			};
		}

		public int contentHeight;
		// Drag button is 16x16
		public bool isHorizontal;

		private Button scrollDownButton;
		private Button scrollUpButton;

		private Button scrollLeftButton;
		private Button scrollRightButton;

		private Button horizontalScrollDragButton;
		private Button verticalScrollDragButton;

		private float? scrollDragStartPos;

		private LobbyApp app;

		public void Render(Rectangle innerDimensions)
		{
			if (isHorizontal)
			{
				// Arrow buttons move the content 2 pixels per frame for as long as they are held.
				if (scrollLeftButton.Pressed)
					scrollAmount = Calc.Clamp(scrollAmount + 2, -contentHeight + innerDimensions.Width, 0);
				if (scrollRightButton.Pressed)
					scrollAmount = Calc.Clamp(scrollAmount - 2, -contentHeight + innerDimensions.Width, 0);
				scrollLeftButton.Render(innerDimensions, Side.BottomLeft);
				scrollRightButton.Render(innerDimensions, Side.BottomRight);
				// The thumb is proportional to the visible fraction of the content. A viewport of
				// 200 and content of 400 give 0.5 * 164 = 82, clamped between 5 and width - 52.
				horizontalScrollDragButton.Dimensions.Width = (int)Calc.Clamp((float)innerDimensions.Width / contentHeight * (innerDimensions.Width - 36), 5, innerDimensions.Width - 52);
				int availableDragArea = innerDimensions.Width - 36 - horizontalScrollDragButton.Dimensions.Width;
				if (scrollDragStartPos is float sdp)
				{
					horizontalScrollDragButton.Dimensions.X = (int)Calc.Clamp(app.lobby.Mouse.VecPos.X - sdp, 18, innerDimensions.Width - 18 - horizontalScrollDragButton.Dimensions.Width);
					// Maps the thumb position in the track back to a scroll offset. With the thumb
					// at the far right end, the result reaches the minimum, -(content - viewport).
					scrollAmount = Calc.Clamp(-((float)(horizontalScrollDragButton.Dimensions.X - LobbyApp.TitleHeight) / availableDragArea) * (contentHeight - innerDimensions.Width), -contentHeight + innerDimensions.Width, 0);
				}
				else if (app.Selected && Input.Aim.Value.X != 0)
					scrollAmount = Calc.Clamp(scrollAmount - (10 * Input.Aim.Value.X), -contentHeight + innerDimensions.Width, 0);
				// When not dragging, the thumb follows scrollAmount, so the arrows, aim input and
				// wheel all move it.
				if (scrollDragStartPos is null)
					horizontalScrollDragButton.Dimensions.X = (int)Calc.Clamp(18 + (-scrollAmount / (contentHeight - innerDimensions.Width) * availableDragArea), 18, innerDimensions.Width - 18 - horizontalScrollDragButton.Dimensions.Width);

				horizontalScrollDragButton.Render(innerDimensions, Side.BottomLeft);
			}
			else
			{
				if (scrollUpButton.Pressed)
					scrollAmount = Calc.Clamp(scrollAmount + 2, -contentHeight + innerDimensions.Height, 0);
				if (scrollDownButton.Pressed)
					scrollAmount = Calc.Clamp(scrollAmount - 2, -contentHeight + innerDimensions.Height, 0);
				scrollUpButton.Render(innerDimensions, Side.TopRight);
				scrollDownButton.Render(innerDimensions, Side.BottomRight);
				// Scrolling mouse wheel
				if (app.Selected)
					scrollAmount = Calc.Clamp(scrollAmount + ((MInput.Mouse.WheelDelta / 120) * Font1.FontCharacterHeight), -contentHeight + innerDimensions.Height, 0);
				// The track length excludes the top offset and the arrow buttons.
				int totalDragArea = innerDimensions.Height - LobbyApp.TitleHeight - 34;
				verticalScrollDragButton.Dimensions.Height = (int)Calc.Clamp((float)innerDimensions.Height / contentHeight * totalDragArea, 5, totalDragArea - 16);
				int availableDragArea = totalDragArea - verticalScrollDragButton.Dimensions.Height;
				if (scrollDragStartPos is float sdp)
				{
					int sds = (int)Calc.Clamp(app.lobby.Mouse.VecPos.Y - sdp, 18, LobbyApp.TitleHeight + availableDragArea);
					verticalScrollDragButton.Dimensions.Y = sds;
					// sds is already clamped to the track, so the mapped offset stays within
					// range.
					scrollAmount = Calc.Clamp(-((float)(sds - LobbyApp.TitleHeight) / availableDragArea) * (contentHeight - innerDimensions.Height), -contentHeight + innerDimensions.Height, 0);
				}
				else if (app.Selected && Input.Aim.Value.Y != 0)
					scrollAmount = Calc.Clamp(scrollAmount - (10 * Input.Aim.Value.Y), -contentHeight + innerDimensions.Height, 0);
				if (scrollDragStartPos is null)
				{
					verticalScrollDragButton.Dimensions.Y = (int)Calc.Clamp(18 + (-scrollAmount / (contentHeight - innerDimensions.Height) * availableDragArea), 18, LobbyApp.TitleHeight + availableDragArea);
				}

				verticalScrollDragButton.Render(innerDimensions, Side.TopRight);
			}
		}
	}

	/// <summary>
	/// OnPressed is an event, but OnReleased is a plain delegate field, so assigning it replaces
	/// any earlier handler. Each button subscribes to the lobby mouse for its whole lifetime.
	/// </summary>
	public class Button : AppComponent
	{
		public event Action OnPressed;
		public Action OnReleased;

		public string Text;
		public Colors UnpressedColors;
		public Colors PressedColors;
		public Colors DisabledColors;
		public MTexture Icon;

		public bool Disabled; // Will be rendered with DisabledColors if disabled.
		public bool Selected; // Has a cyan outline if selected.
		public bool RenderEvenIfDisabled;
		public bool Pressed;
		public bool renderOnlyIcon = false;

		private Lobby lobby;

		private void construct(Lobby lobby, Rectangle dimensions, string text = "", MTexture icon = null, Colors? colors = null, Colors? pressedColors = null, Colors? disabledColors = null)
		{
			UnpressedColors = colors ?? Colors.DefaultUnpressed;
			PressedColors = pressedColors ?? Colors.DefaultPressed;
			DisabledColors = disabledColors ?? Colors.DefaultDisabled;
			Icon = icon;
			Dimensions = dimensions;
			Text = text;
			this.lobby = lobby;
		}

		public Button(LobbyApp app, Rectangle dimensions, string text = "", MTexture icon = null, Colors? colors = null, Colors? pressedColors = null, Colors? disabledColors = null)
		{
			construct(app.lobby, dimensions, text, icon, colors, pressedColors, disabledColors);
			// A press registers only on an enabled button inside its last rendered
			// AbsoluteDimensions, with the window selected and MouseOnApp true. Multicast handlers
			// run in subscription order, and the window's constructor subscribes onMousePressed
			// before creating its title buttons, so Selected is already updated when those buttons
			// check it.
			lobby.Mouse.Pressed += () =>
			{
				if (!Disabled && app.MouseOnApp)
				{
					if (AbsoluteDimensions.Contains(lobby.Mouse.Position) && app.Selected)
					{
						Pressed = true;
						OnPressed?.Invoke();
					}
				}
			};
            lobby.Mouse.Released += () =>
            {
                // Pressed is cleared even if the release happens off the button, but OnReleased
                // fires only when the release is over it.
                if (!Disabled && Pressed && app.Selected)
                {
                    Pressed = false;
                    if (AbsoluteDimensions.Contains(lobby.Mouse.Position))
                        OnReleased?.Invoke();
                }
            };
        }

		public Vector2 IconOffset = Vector2.Zero;

		/// <summary>
		/// Fires OnReleased whether or not the button was pressed and whether or not its window is
		/// selected.
		/// </summary>
		public void SimulateRelease()
		{
			if (!Disabled)
			{
				Pressed = false;
                OnReleased?.Invoke();
			}
		}

		public override void Render(Point offset)
		{
			void drawButton(Colors colors)
			{
				Draw.Rect(AbsoluteDimensions, colors.FillColor);
				Framework.DrawLitRect(AbsoluteDimensions, colors.RectColors);
				Font2.Draw(Text, AbsoluteDimensions.Center, colors.TextColor, justify: new(0.5f, 0.5f));
			}

			// Must run first, because drawing and the mouse hit tests both read the
			// AbsoluteDimensions it stores.
			base.Render(offset);

			if (renderOnlyIcon)
			{
				Icon?.DrawCentered(AbsoluteDimensions.Center.ToVector2() + IconOffset);
				return;
			}

			// The cyan rectangle is drawn first and then covered by the button, leaving a 2-pixel
			// ring.
			if (Selected)
				Draw.Rect(AbsoluteDimensions.Inflated(2, 2), Color98.Cyan);
			if (Disabled)
				drawButton(DisabledColors);
			else if (Pressed)
				drawButton(PressedColors);
			else
				drawButton(UnpressedColors);

			Icon?.DrawCentered(AbsoluteDimensions.Center.ToVector2() + IconOffset);
		}

		public struct Colors
		{
			public RectColors RectColors;
			public Color FillColor;
			public Color TextColor;
			/// <summary>
			/// Object initializers written as new() run this constructor, but default(Colors) does
			/// not, which leaves every field zeroed.
			/// </summary>
			public Colors()
			{
				RectColors = RectColors.Button;
				FillColor = Color98.LightGray;
				TextColor = Color98.Black;
			}
			public static Colors DefaultUnpressed => new() { RectColors = RectColors.Button, FillColor = Color98.LightGray, TextColor = Color98.Black };
			public static Colors DefaultPressed => new() { RectColors = RectColors.ButtonPressed, FillColor = Color98.LightGray, TextColor = Color98.Black };
			public static Colors DefaultDisabled => new() { RectColors = RectColors.ButtonPressed, FillColor = Color98.DarkGray, TextColor = Color98.Black };
		}
	}

	public abstract class AppComponent
	{
		public Rectangle Dimensions;

		private Rectangle? _AbsoluteDimensions;
		/// <summary>
		/// Falls back to Dimensions until the first render stores a computed rectangle.
		/// </summary>
		public Rectangle AbsoluteDimensions { get => _AbsoluteDimensions ?? Dimensions; set => _AbsoluteDimensions = value; }

		public int Width { get => Dimensions.Width; set => Dimensions.Width = value; }
		public int Height { get => Dimensions.Height; set => Dimensions.Height = value; }
		public int X { get => Dimensions.X; set => Dimensions.X = value; }
		public int Y { get => Dimensions.Y; set => Dimensions.Y = value; }

		public void Render() => Render(Point.Zero);
		public void Render(Rectangle outerRectangle, Side anchor = Side.TopLeft) => Render(RectPositionToAbsoluteOffset(Dimensions, outerRectangle, anchor));
		public virtual void Render(Point offset)
		{
			// Stores Dimensions combined with the offset via AddPosition.
			AbsoluteDimensions = Dimensions.AddPosition(offset);
		}
	}
}
