/*
 * Builds the lobby's settings window: a column of seven top-level buttons, three of which open
 * dropdown lists of backgrounds, fonts and cursors, and four checkmark toggles backed by
 * PointsModule.SaveData. LoadButtons creates every button once, from the constructor, and press
 * handlers only flip the three dropdown flags or save-data booleans. Each InnerRender call then
 * reads those flags to refresh checkmarks, draw the open dropdown's frame and enable or disable
 * buttons, so only one dropdown takes input and the other headers and toggles are locked while it
 * is open. Background and cursor choices are gated by the point total, checked when the button is
 * built and again when it is released.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using MonoMod.Utils;
using Monocle;
using System.Collections.Generic;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps
{
    public class DesktopSettings : LobbyApp
    {
        /// <summary>
        /// Every button InnerRender draws, in draw order: the seven top-level buttons first, then
        /// the background, font and cursor items appended by LoadButtons.
        /// </summary>
        List<Button> buttons;

        Button buttonBackgrounds;
        /// <summary>
        /// Item lists are kept apart so InnerRender can size each dropdown frame by Count and
        /// enable a list's items only while its dropdown is open.
        /// </summary>
        List<Button> backgroundButtons;

        Button buttonFonts;
        List<Button> fontButtons;

        Button buttonCursor;
        List<Button> cursorButtons;

        Button buttonSkipIntro;
        Button buttonSounds;
        Button buttonScore;
        Button buttonMindash;


        /// <summary>
        /// At most one of these is true, because each header's press handler clears the other two
        /// and every other handler clears its own flag or all three.
        /// </summary>
        bool backgroundDropdownOpen = false;
        bool fontDropdownOpen = false;
        bool cursorDropdownOpen = false;

        /// <summary>
        /// Window-local layout in pixels: row n of the column starts at n * 26 + 2, so the "Cursor
        /// type" header in row 2 starts at y = 54.
        /// </summary>
        const int ButtonHeight = 26;
        const int ButtonWidth = 84;
        const int ButtonXOffset = 2;
        const int ButtonYOffset = 2;

        /// <summary>
        /// LoadButtons has to run before the RenderEvenIfDisabled assignments below, because it is
        /// what creates those button fields.
        /// </summary>
        public DesktopSettings(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions)
        {
            CanResize = false;
            LoadButtons();
            WindowTitle = "Settings";
            MinimumSize = new Point(301, 200);
            WindowIcon = GetTexture("icons/settings");
            // Default window is 88 wide (84-pixel buttons plus two 2-pixel margins) and 8 * 26 =
            // 208 tall, which fits the seven rows ending at 2 + 7 * 26 = 184.
            WindowDimensions = windowDimensions ?? new Rectangle(ButtonXOffset * 2, ButtonYOffset * 2, 88, ButtonHeight * 8);

            // The seven top-level buttons stay drawn while an open dropdown disables them, so the
            // column does not vanish when a list is expanded.
            buttonBackgrounds.RenderEvenIfDisabled = true;
            buttonFonts.RenderEvenIfDisabled = true;
            buttonCursor.RenderEvenIfDisabled = true;
            buttonSkipIntro.RenderEvenIfDisabled = true;
            buttonSounds.RenderEvenIfDisabled = true;
            buttonScore.RenderEvenIfDisabled = true;
            buttonMindash.RenderEvenIfDisabled = true;
        }

        /// <summary>
        /// Buttons are drawn using the Disabled states from the previous call, then the open
        /// dropdown frame is drawn after them, and only afterwards are the Disabled states
        /// recomputed from the dropdown flags.
        /// </summary>
        public override void InnerRender(Rectangle innerDimensions)
        {
            Draw.Rect(innerDimensions, Color98.LightGray);

            // Losing focus collapses every dropdown, so the window never keeps a list open while
            // another app is selected.
            if (!Selected)
            {
                backgroundDropdownOpen = false;
                fontDropdownOpen = false;
                cursorDropdownOpen = false;
            }

            // Checkmark icons are reassigned on every call from save data, so a toggle's icon
            // follows its saved flag without rebuilding the button.
            foreach (Button button in buttons)
            {
                if (button == buttonSkipIntro)
                {
                    button.Icon = PointsModule.SaveData.Settings_SkipIntro
                        ? DesktopSettings.GetTexture("icons/checkmark")
                        : null;
                }
                else if (button == buttonSounds)
                {
                    button.Icon = PointsModule.SaveData.Settings_Sounds
                        ? DesktopSettings.GetTexture("icons/checkmark")
                        : null;
                }
                else if (button == buttonScore)
                {
                    button.Icon = PointsModule.SaveData.Settings_Score
                        ? DesktopSettings.GetTexture("icons/checkmark")
                        : null;
                }
                else if (button == buttonMindash)
                {
                    button.Icon = PointsModule.SaveData.Settings_MinDash
                        ? DesktopSettings.GetTexture("icons/checkmark")
                        : null;
                }

                // Disabled buttons are skipped unless flagged to render anyway.
                if (!button.Disabled || button.RenderEvenIfDisabled)
                    button.Render(innerDimensions, Side.TopLeft);
            }

            if (backgroundDropdownOpen)
            {
                // The frame starts one row below the header: innerY + 26 + 2 = innerY + 28,
                // matching the first background item, and is 26 * 5 = 130 tall for the five
                // backgrounds.
                Rectangle rect = new Rectangle(innerDimensions.X + ButtonXOffset, innerDimensions.Y + ButtonHeight + ButtonYOffset, ButtonWidth, ButtonHeight * backgroundButtons.Count);
                DrawLitRect(rect, new RectColors(Color98.DarkGray, Color98.Black, Color98.Black, Color98.DarkGray));
            }

            if (fontDropdownOpen)
            {
                // Font frame starts two rows down at innerY + 54 and is 26 * 2 = 52 tall for the
                // two fonts.
                Rectangle rect = new Rectangle(innerDimensions.X + ButtonXOffset, innerDimensions.Y + ButtonHeight * 2 + ButtonYOffset, ButtonWidth, ButtonHeight * fontButtons.Count);
                DrawLitRect(rect, new RectColors(Color98.DarkGray, Color98.Black, Color98.Black, Color98.DarkGray));
            }

            if (cursorDropdownOpen)
            {
                // Cursor frame starts three rows down at innerY + 80 and is 26 * 4 = 104 tall for
                // the four cursors.
                Rectangle rect = new Rectangle(innerDimensions.X + ButtonXOffset, innerDimensions.Y + ButtonHeight * 3 + ButtonYOffset, ButtonWidth, ButtonHeight * cursorButtons.Count);
                DrawLitRect(rect, new RectColors(Color98.DarkGray, Color98.Black, Color98.Black, Color98.DarkGray));
            }

            // This overwrites the Disabled = !isUnlocked set at creation, so while the list is
            // open even locked items are enabled; their release handlers therefore recheck the
            // point total.
            foreach (Button button in backgroundButtons)
            {
                button.Disabled = !backgroundDropdownOpen;
            }

            foreach (Button button in fontButtons)
            {
                button.Disabled = !fontDropdownOpen;
            }

            foreach (Button button in cursorButtons)
            {
                button.Disabled = !cursorDropdownOpen;
            }

            // A header stays enabled while its own dropdown is open, so pressing it again closes
            // the list; the other two headers are locked meanwhile.
            buttonBackgrounds.Disabled = fontDropdownOpen || cursorDropdownOpen;
            buttonFonts.Disabled = backgroundDropdownOpen || cursorDropdownOpen;
            buttonCursor.Disabled = backgroundDropdownOpen || fontDropdownOpen;

            // All four toggles are locked whenever any dropdown is open.
            buttonSkipIntro.Disabled = backgroundDropdownOpen || fontDropdownOpen || cursorDropdownOpen;
            buttonSounds.Disabled = backgroundDropdownOpen || fontDropdownOpen || cursorDropdownOpen;
            buttonScore.Disabled = backgroundDropdownOpen || fontDropdownOpen || cursorDropdownOpen;
            buttonMindash.Disabled = backgroundDropdownOpen || fontDropdownOpen || cursorDropdownOpen;
            base.InnerRender(innerDimensions);
        }

        /// <summary>
        /// Creates every button once; ButtonY advances by one row per top-level button, and each
        /// dropdown item is also appended to buttons so InnerRender draws and updates it.
        /// </summary>
        void LoadButtons()
        {
            buttons = new List<Button>();
            backgroundButtons = new List<Button>();
            fontButtons = new List<Button>();
            cursorButtons = new List<Button>();

            // BACKGROUND
            int ButtonY = 0;
            // First row sits at y = 0 + 2 = 2.
            buttonBackgrounds = CreateButton("Background", new Rectangle(ButtonXOffset, ButtonY + ButtonYOffset, ButtonWidth, ButtonHeight));
            // Pressing a header toggles its own list and closes the other two, keeping at most one
            // open.
            buttonBackgrounds.OnPressed += delegate
            {
                backgroundDropdownOpen = !backgroundDropdownOpen;
                fontDropdownOpen = false;
                cursorDropdownOpen = false;
            };
            buttons.Add(buttonBackgrounds);
            ButtonY += ButtonHeight;

            // FONT TYPE
            buttonFonts = CreateButton("Font type", new Rectangle(ButtonXOffset, ButtonY + ButtonYOffset, ButtonWidth, ButtonHeight));
            buttonFonts.OnPressed += delegate
            {
                fontDropdownOpen = !fontDropdownOpen;
                backgroundDropdownOpen = false;
                cursorDropdownOpen = false;
            };
            buttons.Add(buttonFonts);
            ButtonY += ButtonHeight;

            // CURSOR TYPE
            buttonCursor = CreateButton("Cursor type", new Rectangle(ButtonXOffset, ButtonY + ButtonYOffset, ButtonWidth, ButtonHeight));
            buttonCursor.OnPressed += delegate
            {
                cursorDropdownOpen = !cursorDropdownOpen;
                backgroundDropdownOpen = false;
                fontDropdownOpen = false;
            };
            buttons.Add(buttonCursor);
            ButtonY += ButtonHeight;

            // SKIP INTRO
            buttonSkipIntro = CreateButton("Quick Start", new Rectangle(ButtonXOffset, ButtonY + ButtonYOffset, ButtonWidth, ButtonHeight), DesktopSettings.GetTexture("icons/checkmark"));
            // The icon is given at creation and shifted right by a per-label amount; InnerRender
            // then swaps it for the checkmark or null each frame.
            buttonSkipIntro.IconOffset = new Vector2(32, 0);
            // Each toggle also closes any open dropdown before flipping its saved flag.
            buttonSkipIntro.OnPressed += delegate
            {
                backgroundDropdownOpen = false;
                fontDropdownOpen = false;
                cursorDropdownOpen = false;
                PointsModule.SaveData.Settings_SkipIntro = !PointsModule.SaveData.Settings_SkipIntro;
            };
            buttons.Add(buttonSkipIntro);
            ButtonY += ButtonHeight;

            // SOUNDS
            buttonSounds = CreateButton("Sounds", new Rectangle(ButtonXOffset, ButtonY + ButtonYOffset, ButtonWidth, ButtonHeight), DesktopSettings.GetTexture("icons/checkmark"));
            buttonSounds.IconOffset = new Vector2(24, 0);
            buttonSounds.OnPressed += delegate
            {
                backgroundDropdownOpen = false;
                fontDropdownOpen = false;
                cursorDropdownOpen = false;
                PointsModule.SaveData.Settings_Sounds = !PointsModule.SaveData.Settings_Sounds;
                // Notifies the lobby after the flag changes so it can apply the new setting.
                lobby.UpdateSettings();
            };
            buttons.Add(buttonSounds);
            ButtonY += ButtonHeight;

            // SCORE
            buttonScore = CreateButton("Show Score", new Rectangle(ButtonXOffset, ButtonY + ButtonYOffset, ButtonWidth, ButtonHeight), DesktopSettings.GetTexture("icons/checkmark"));
            buttonScore.IconOffset = new Vector2(34, 0);
            // Turning the score on adds a new PointDisplay app to the lobby; turning it off closes
            // every PointDisplay found in the lobby's app list.
            buttonScore.OnPressed += delegate
            {
                backgroundDropdownOpen = false;
                fontDropdownOpen = false;
                cursorDropdownOpen = false;
                PointsModule.SaveData.Settings_Score = !PointsModule.SaveData.Settings_Score;
                // toggle point app display
                if (PointsModule.SaveData.Settings_Score)
                {
                    var pointsApp = new PointDisplay(lobby);
                    lobby.Apps.Add(pointsApp);
                    // The new display is added without being selected.
                    pointsApp.Selected = false;
                }
                else
                {
                    lobby.Apps.ForEach(a =>
                    {
                        if (a is PointDisplay)
                        {
                            a.Close();
                        }
                    });
                }
                // Runs in both branches, after the display has been added or closed.
                lobby.UpdateSettings();
            };
            buttons.Add(buttonScore);
            ButtonY += ButtonHeight;

            // MINDASH STATS
            buttonMindash = CreateButton("MinDash Stats ", new Rectangle(ButtonXOffset, ButtonY + ButtonYOffset, ButtonWidth, ButtonHeight), DesktopSettings.GetTexture("icons/checkmark"));
            buttonMindash.IconOffset = new Vector2(36, 0);
            buttonMindash.OnPressed += delegate
            {
                backgroundDropdownOpen = false;
                fontDropdownOpen = false;
                cursorDropdownOpen = false;
                PointsModule.SaveData.Settings_MinDash = !PointsModule.SaveData.Settings_MinDash;
                lobby.UpdateSettings();
            };
            buttons.Add(buttonMindash);
            ButtonY += ButtonHeight;


            // BACKGROUND DROPDOWN
            int BackgroundButtonY = ButtonHeight + ButtonYOffset; // initial offset

            // basic teal
            backgroundButtons.Add(CreateBackgroundButton("Basic Teal", "BackgroundBasic", BackgroundButtonY));
            BackgroundButtonY += ButtonHeight;

            // basic black
            backgroundButtons.Add(CreateBackgroundButton("Basic Black", "BackgroundBlack", BackgroundButtonY, 200));
            BackgroundButtonY += ButtonHeight;

            // berry os
            backgroundButtons.Add(CreateBackgroundButton("BerryOS", "BackgroundBerryOS", BackgroundButtonY, 400));
            BackgroundButtonY += ButtonHeight;

            // translucent
            backgroundButtons.Add(CreateBackgroundButton("Modern", "BackgroundModern", BackgroundButtonY, 600));
            BackgroundButtonY += ButtonHeight;

            // spacey
            backgroundButtons.Add(CreateBackgroundButton("Galactic", "BackgroundGalactic", BackgroundButtonY, 800));

            // Items start disabled; InnerRender enables them only while the background list is
            // open.
            foreach (Button button in backgroundButtons)
            {
                button.Disabled = true;
                buttons.Add(button);
            }


            // FONT TYPE DROPDOWN
            int fontButtonY = ButtonHeight * 2 + ButtonYOffset;

            // alternative font
            fontButtons.Add(CreateFontButton("Font2", "Font2", fontButtonY));
            fontButtonY += ButtonHeight;

            // better alternative font
            fontButtons.Add(CreateFontButton("Font3", "Font3", fontButtonY));

            foreach (Button button in fontButtons)
            {
                button.Disabled = true;
                buttons.Add(button);
            }

            // CURSOR TYPE DROPDOWN
            int cursorButtonY = ButtonHeight * 3 + ButtonYOffset;

            // bird
            cursorButtons.Add(CreateCursorButton("Bird", "CursorBird", cursorButtonY));
            cursorButtonY += ButtonHeight;

            // small dot
            cursorButtons.Add(CreateCursorButton("Dot", "CursorDot", cursorButtonY, 100));
            cursorButtonY += ButtonHeight;

            // hand
            cursorButtons.Add(CreateCursorButton("Interact", "CursorInteract", cursorButtonY, 200));
            cursorButtonY += ButtonHeight;

            // strawberry
            cursorButtons.Add(CreateCursorButton("Berry", "CursorBerry", cursorButtonY, 300));

            foreach (Button button in cursorButtons)
            {
                button.Disabled = true;
                buttons.Add(button);
            }
        }

        /// <summary>
        /// Passes two colour sets to Button: white fill with black text, and dark-blue fill with
        /// white text.
        /// </summary>
        Button CreateButton(string text, Rectangle rect, MTexture icon = null)
        {
            return new Button(this, rect, text, icon, new Button.Colors()
            {
                RectColors = new RectColors(Color98.White, Color98.Black, Color98.Black, Color98.DarkGray),
                FillColor = Color98.White,
                TextColor = Color98.Black
            }, new Button.Colors()
            {
                RectColors = new RectColors(Color98.DarkBlue, Color98.Black, Color98.Black, Color98.DarkGray),
                FillColor = Color98.DarkBlue,
                TextColor = Color98.White
            });
        }

        /// <summary>
        /// The lock is decided once, from the point total when the window is built, so the label
        /// and colours stay as built for this window's lifetime.
        /// </summary>
        Button CreateBackgroundButton(string label, string backgroundKey, int posY, int pointsRequired = 0)
        {
            // With 350 points, "Basic Black" (200) is unlocked while "BerryOS" (400) shows "
            // Locked (400)" in grey.
            bool isUnlocked = PointsModule.SaveData.GetPoints() >= pointsRequired;

            Button button = new Button(this, new Rectangle(ButtonXOffset, posY, ButtonWidth, ButtonHeight),
                isUnlocked ? label : $" Locked ({pointsRequired})", null,
                new Button.Colors
                {
                    RectColors = new RectColors(isUnlocked ? Color98.White : Color98.DarkGray, isUnlocked ? Color98.White : Color98.DarkGray, isUnlocked ? Color98.White : Color98.DarkGray, isUnlocked ? Color98.White : Color98.DarkGray),
                    FillColor = isUnlocked ? Color98.White : Color98.LightGray,
                    TextColor = isUnlocked ? Color98.Black : Color98.DarkGray
                }, new Button.Colors
                {
                    RectColors = new RectColors(isUnlocked ? Color98.DarkBlue : Color98.DarkGray, isUnlocked ? Color98.DarkBlue : Color98.DarkGray, isUnlocked ? Color98.DarkBlue : Color98.DarkGray, isUnlocked ? Color98.DarkBlue : Color98.DarkGray),
                    FillColor = isUnlocked ? Color98.DarkBlue : Color98.LightGray,
                    TextColor = isUnlocked ? Color98.White : Color98.DarkGray
                }
                );
            button.Disabled = !isUnlocked;
            button.OnReleased += delegate
            {
                if (!button.Disabled)
                {
                    // Recheck needed because InnerRender enables every item while the list is
                    // open; a short total plays the error sound only when sounds are on, and the
                    // choice is left unchanged.
                    if (PointsModule.SaveData.GetPoints() < pointsRequired)
                    {
                        if (PointsModule.SaveData.Settings_Sounds)
                        {
                            Audio.Play("event:/CC/CC_Lobby/CC_error");
                        }
                        return;
                    }

                    // Removing every entry containing "Background" before adding keeps a single
                    // background key in the set while leaving unrelated entries.
                    PointsModule.SaveData.Settings_Background.RemoveWhere(bg => bg.Contains("Background"));
                    PointsModule.SaveData.Settings_Background.Add(backgroundKey);
                    // A successful pick collapses the list; a rejected one leaves it open.
                    backgroundDropdownOpen = false;
                }
            };
            return button;
        }
        /// <summary>
        /// Fonts have no point lock, so whether the button is enabled is decided only by
        /// InnerRender from the font dropdown flag.
        /// </summary>
        Button CreateFontButton(string label, string fontKey, int posY)
        {
            Button button = new Button(this, new Rectangle(ButtonXOffset, posY, ButtonWidth, ButtonHeight), label, null,
                new Button.Colors
                {
                    RectColors = new RectColors(Color98.White, Color98.White, Color98.White, Color98.White),
                    FillColor = Color98.White,
                    TextColor = Color98.Black
                }, new Button.Colors
                {
                    RectColors = new RectColors(Color98.DarkBlue, Color98.DarkBlue, Color98.DarkBlue, Color98.DarkBlue),
                    FillColor = Color98.DarkBlue,
                    TextColor = Color98.White
            });
            button.OnReleased += delegate
            {
                if (!button.Disabled)
                {
                    // Same replace pattern as backgrounds: entries containing "Font" are removed
                    // so only the new font key remains among them.
                    PointsModule.SaveData.Settings_Font.RemoveWhere(font => font.Contains("Font"));
                    PointsModule.SaveData.Settings_Font.Add(fontKey);
                    fontDropdownOpen = false;
                }
            };
            return button;
        }
        Button CreateCursorButton(string label, string cursorKey, int posY, int pointsRequired = 0)
        {
            // Same creation-time lock as backgrounds, e.g. with 150 points "Dot" (100) is usable
            // and "Interact" (200) shows " Locked (200)".
            bool isUnlocked = PointsModule.SaveData.GetPoints() >= pointsRequired;

            Button button = new Button(this, new Rectangle(ButtonXOffset, posY, ButtonWidth, ButtonHeight),
                isUnlocked ? label : $" Locked ({pointsRequired})", null,
                new Button.Colors
                {
                    RectColors = new RectColors(isUnlocked ? Color98.White : Color98.DarkGray, isUnlocked ? Color98.White : Color98.DarkGray, isUnlocked ? Color98.White : Color98.DarkGray, isUnlocked ? Color98.White : Color98.DarkGray),
                    FillColor = isUnlocked ? Color98.White : Color98.LightGray,
                    TextColor = isUnlocked ? Color98.Black : Color98.DarkGray
                }, new Button.Colors
                {
                    RectColors = new RectColors(isUnlocked ? Color98.DarkBlue : Color98.DarkGray, isUnlocked ? Color98.DarkBlue : Color98.DarkGray, isUnlocked ? Color98.DarkBlue : Color98.DarkGray, isUnlocked ? Color98.DarkBlue : Color98.DarkGray),
                    FillColor = isUnlocked ? Color98.DarkBlue : Color98.LightGray,
                    TextColor = isUnlocked ? Color98.White : Color98.DarkGray
                }
                );
            button.Disabled = !isUnlocked;
            button.OnReleased += delegate
            {
                if (!button.Disabled)
                {
                    // Rechecks the total for the same reason as backgrounds, since locked items
                    // are enabled while the list is open.
                    if (PointsModule.SaveData.GetPoints() < pointsRequired)
                    {
                        if (PointsModule.SaveData.Settings_Sounds)
                        {
                            Audio.Play("event:/CC/CC_Lobby/CC_error");
                        }
                        return;
                    }

                    // Clears every entry containing "Cursor" so the new key is the only cursor
                    // entry, then notifies the lobby.
                    PointsModule.SaveData.Settings_Cursor.RemoveWhere(cursor => cursor.Contains("Cursor"));
                    PointsModule.SaveData.Settings_Cursor.Add(cursorKey);
                    lobby.UpdateSettings();
                    cursorDropdownOpen = false;
                }
            };
            return button;
        }
    }
}
