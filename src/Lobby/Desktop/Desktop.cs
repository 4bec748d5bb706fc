/*
 * Runs the lobby's desktop screen: a grid of icons that can be focused with directional buttons,
 * box-selected by dragging the mouse, opened with confirm or a click on an already selected icon,
 * and a bottom-left button that shuts the computer off. The constructor subscribes the handlers to
 * the lobby's mouse and button events. A press away from app windows sets selectionStartPos, and a
 * release clears it. While it is set, currentSelection spans from that point to the mouse, and
 * each Render writes every icon's iconSelected from it. Focus (focusedIcon with its grid cell) is
 * kept apart from selection and drives keyboard movement.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Code.lobby;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;
using Celeste.Mod.DoonvHelper.Utils;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;
using static Celeste.Mod.CrossoverCollab.Lobby.Framework;

namespace Celeste.Mod.CrossoverCollab.Lobby;

public class Desktop : Lobby.Component
{
    /// <summary>
    /// An icon's texture is looked up once, at construction, under "desktopicons/". A null App
    /// makes opening the icon do nothing.
    /// </summary>
    public class Icon(string textureID, string name, Action app = null)
    {
        public bool iconSelected = false;
        public MTexture Texture = GetTexture("desktopicons/" + textureID);
        public string Name = name;
        public Action App = app;
    }
    /// <summary>
    /// Holds icons in an array indexed [column, row], 10 by 10 by default, so Width counts columns
    /// and Height counts rows.
    /// </summary>
    public class IconLayout(Desktop desktop, int columns = 10, int rows = 10)
    {
        private readonly Desktop desktop = desktop;
        public readonly Icon[,] Icons = new Icon[columns, rows];
        public int Width => Icons.GetLength(0);
        public int Height => Icons.GetLength(1);
        /// <summary>
        /// Returns true for any in-range cell, even an empty one with a null icon, so callers must
        /// also check the icon for null.
        /// </summary>
        public bool TryGetIcon(int x, int y, out Icon icon)
        {
            icon = null;
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                return false;
            icon = Icons[x, y];
            return true;
        }
        public Point GetIconPosition(int x, int y, MTexture texture)
        {
            // Cells are 60 px apart, offset by (16, 8), plus about half of a 36 px icon width. For
            // cell (2, 1) that gives roughly (154, 68). The point is the icon's top centre, which
            // matches the (Width/2, 0) draw origin used in Render.
            return new Point(x * 60, y * 60) + new Point(16, 8) + new Point((int)(texture.Width * (36 / (float)texture.Width)) / 2, 0);
        }
        public Rectangle GetIconSelectionHitbox(Point drawPos)
        {
            // A 36 by 36 box centred horizontally on the top-centre position from GetIconPosition.
            return new Rectangle(drawPos.X - 18, drawPos.Y, 36, 36);
        }
        public void ForEachIcon(Action<IconInfo> action, bool includeNull = false, bool onlySelected = false)
        {
            if (action == null) return;
            // Empty cells are dropped when filtering by selection, so the iconSelected fallback
            // below never reads a null icon.
            includeNull &= !onlySelected;
            // Walks column by column (x outer), so ties in later searches resolve toward lower
            // columns first.
            for (int x = 0; x < Icons.GetLength(0); x++)
                for (int y = 0; y < Icons.GetLength(1); y++)
                {
                    Icon icon = Icons[x, y];
                    if (icon != null || includeNull)
                    {
                        Point drawPos = (icon == null) ? Point.Zero : GetIconPosition(x, y, icon.Texture);
                        Rectangle selectionHitbox = (icon == null) ? Rectangle.Empty : GetIconSelectionHitbox(drawPos);
                        // While a drag is active, an icon passes only if its hitbox meets the drag
                        // rectangle. Otherwise its stored iconSelected flag decides.
                        if (onlySelected && !(desktop.currentSelection?.Intersects(selectionHitbox) ?? icon.iconSelected)) continue;
                        action.Invoke(new IconInfo(icon, x, y, drawPos, selectionHitbox));
                    }
                }
        }
        /// <summary>
        /// Same walk and filter as ForEachIcon, but yielded lazily.
        /// </summary>
        public IEnumerable<IconInfo> AllIcons(bool includeNull = false, bool onlySelected = false)
        {
            includeNull &= !onlySelected;
            for (int x = 0; x < Icons.GetLength(0); x++)
                for (int y = 0; y < Icons.GetLength(1); y++)
                {
                    Icon icon = Icons[x, y];
                    if (icon != null || includeNull)
                    {
                        Point drawPos = (icon == null) ? Point.Zero : GetIconPosition(x, y, icon.Texture);
                        Rectangle selectionHitbox = (icon == null) ? Rectangle.Empty : GetIconSelectionHitbox(drawPos);
                        if (onlySelected && !(desktop.currentSelection?.Intersects(selectionHitbox) ?? icon.iconSelected)) continue;
                        yield return new IconInfo(icon, x, y, drawPos, selectionHitbox);
                    }
                }
        }
        #region Record Structs
        /// <summary>
        /// Handlers deconstruct this positionally as (Icon, X, Y, Position, Hitbox).
        /// </summary>
        public record struct IconInfo(Icon Icon, int X, int Y, Point Position, Rectangle Hitbox)
        {
            public Icon Icon { get; set; } = Icon;
            public int X { get; set; } = X;
            public int Y { get; set; } = Y;
            public Point Position { get; set; } = Position;
            public Rectangle Hitbox { get; set; } = Hitbox;
        }
        #endregion
    }

    /// <summary>
    /// Full-screen rectangle used as the reference area when placing the power-off button.
    /// </summary>
    public static readonly Rectangle ScreenDimensions = new(0, 0, ScreenWidth, ScreenHeight);
    public static readonly Color Color = Calc.HexToColor("0078D7");
    public readonly IconLayout Icons;
    public string wallpaper;
    public string fontType;
    public Point? selectionStartPos = null;
    /// <summary>
    /// Normalised so dragging up or left still gives a positive size. Start (100, 50) with the
    /// mouse at (40, 80) gives (40, 50, 60, 30). A press without movement gives a zero-size
    /// rectangle at the mouse.
    /// </summary>
    public Rectangle? currentSelection => selectionStartPos.HasValue ?
        new(Math.Min(selectionStartPos.Value.X, lobby.Mouse.X), Math.Min(selectionStartPos.Value.Y, lobby.Mouse.Y),
        Math.Abs(lobby.Mouse.X - selectionStartPos.Value.X), Math.Abs(lobby.Mouse.Y - selectionStartPos.Value.Y)) : null;
    private Icon focusedIcon = null;
    /// <summary>
    /// Grid cell of the focused icon and the starting point of directional searches. It keeps its
    /// old value when no new icon is found.
    /// </summary>
    private int focusedX = 0;
    private int focusedY = 0;
    public const int ScreenWidth = 540;
    public const int ScreenHeight = 405;

    public Desktop(Lobby lobby) : base(lobby)
    {
        Icons = new IconLayout(this);
        // The points display is added as an app only when the score setting is on, and it starts
        // unselected.
        if (PointsModule.SaveData.Settings_Score) { PointDisplay pointsDisplay = new(lobby); lobby.Apps.Add(pointsDisplay); pointsDisplay.Selected = false; }
        lobby.Mouse.Pressed += OnMousePressed;
        lobby.Mouse.Released += OnMouseReleased;
        lobby.Buttons.PressedConfirm += OnConfirmPressed;
        lobby.Buttons.PressedCancel += OnCancelPressed;
        lobby.Buttons.PressedDirection += OnDirectionPressed;
    }
    private void OnDirectionPressed(Vector2 direction, bool repeating)
    {
        int dirX = Math.Sign(direction.X);
        int dirY = Math.Sign(direction.Y);

        /*
        - X movement takes priority over Y movement

        - If no icon is focused, the first icon in the grid is focused

        - Icons are searched in the pressed direction, column by column (or row by row),
        checking the same row (or column) first and then spreading outwards on both sides

        * Finally, if no icon was found, the previously focused icon stays focused.
        */
        if (focusedIcon == null)
        {
            // Only cell (0, 0) is tried. If it holds an icon, that icon gets focus and the
            // direction is zeroed, so this press does not also move it.
            if (Icons.TryGetIcon(0, 0, out Icon icon) && icon != null)
            {
                focusedIcon = icon;
                focusedX = 0;
                focusedY = 0;
                dirX = dirY = 0; // this press only focuses it
            }
        }
        Icon prevIcon = focusedIcon;
        // Cleared so the searches can signal a hit by leaving it non-null.
        focusedIcon = null;

        if (dirX != 0)
        {
            int iconSearchX = focusedX + dirX;
            int iconSearchXLimit = dirX < 0 ? -1 : Icons.Width;
            // Offsets 0 to ceil(Height/2)-1 (0 to 4 for 10 rows). Each offset scans every column
            // to the edge before widening, so a far icon in the same row beats a near one a row
            // away. From (3, 5) pressing right, the checks go (4,5)…(9,5), then (4,6), (4,4),
            // (5,6), and so on.
            for (int i = 0; i < Math.Ceiling(Icons.Height / 2f); i++)
            {
                for (int x = iconSearchX; x != iconSearchXLimit; x += dirX)
                {
                    int yabove = focusedY + i;
                    int ybelow = focusedY - i;
                    if (Icons.TryGetIcon(x, yabove, out Icon icon) && icon != null)
                    {
                        focusedIcon = icon;
                        focusedX = x;
                        focusedY = yabove;
                        break;
                    }
                    // At offset 0 both rows are the same, so the cell is checked only once.
                    if (yabove != ybelow)
                    {
                        if (Icons.TryGetIcon(x, ybelow, out icon) && icon != null)
                        {
                            focusedIcon = icon;
                            focusedX = x;
                            focusedY = ybelow;
                            break;
                        }
                    }
                }
                if (focusedIcon != null) break;
            }
        }
        else if (dirY != 0)
        {
            int iconSearchY = focusedY + dirY;
            int iconSearchYLimit = dirY < 0 ? -1 : Icons.Height;
            // The vertical case mirrors the horizontal one, spreading over columns instead of
            // rows.
            for (int i = 0; i < Math.Ceiling(Icons.Width / 2f); i++)
            {
                for (int y = iconSearchY; y != iconSearchYLimit; y += dirY)
                {
                    int xright = focusedX + i;
                    int xleft = focusedX - i;
                    if (Icons.TryGetIcon(xright, y, out Icon icon) && icon != null)
                    {
                        focusedIcon = icon;
                        focusedX = xright;
                        focusedY = y;
                        break;
                    }
                    if (xright != xleft)
                    {
                        if (Icons.TryGetIcon(xleft, y, out icon) && icon != null)
                        {
                            focusedIcon = icon;
                            focusedX = xleft;
                            focusedY = y;
                            break;
                        }
                    }
                }
                if (focusedIcon != null) break;
            }
        }
        // No icon in that direction, so focus stays where it was.
        if (focusedIcon == null)
        {
            focusedIcon = prevIcon;
        }

        // Keyboard focus replaces any mouse selection: only the focused icon stays selected.
        Icons.ForEachIcon(info => { info.Icon.iconSelected = info.Icon == focusedIcon; });
    }
    private void OnConfirmPressed()
    {
        if (focusedIcon != null) InvokeIcon(focusedIcon);
    }
    private void OnCancelPressed()
    {
        // Clears selection but leaves focusedIcon, so the focus frame is still drawn.
        Icons.ForEachIcon(info => { info.Icon.iconSelected = false; });
    }
    private void OnMousePressed()
    {
        if (PointsModule.SaveData.Settings_Sounds == true) { Audio.Play("event:/CC/CC_Lobby/CC_click_down"); }
        
        //Turns off the computer
        if(RectPositionToAbsolute(new Rectangle(2, -2, 54, 22), ScreenDimensions, Side.BottomLeft).Contains(lobby.Mouse.X, lobby.Mouse.Y) && lobby.RenderMainDesktop == true) 
        {
            // Shutting down restores the game. It releases the computer audio snapshot, unlocks
            // the player into the normal state, clears the session flag, nudges the player down 14
            // units, removes the lobby and allows retry again.
            Audio.ReleaseSnapshot(lobby.Scene.Tracker.GetEntity<LobbyEntity>().computerSnapshot);
            if (PointsModule.SaveData.Settings_Sounds == true) { Audio.Play("event:/CC/CC_Lobby/CC_ShuttingDown_Chime"); }
            lobby.Scene.Tracker.GetEntity<Player>().StateMachine.Locked = false;
            lobby.Scene.Tracker.GetEntity<Player>().StateMachine.State = Player.StNormal;
            CrossoverCollabModule.Session.IsUsingComputer = false;
            lobby.Scene.Tracker.GetEntity<Player>().Position.Y += 14f;
            lobby.RemoveSelf();
            lobby.SceneAs<Level>().CanRetry = true;
        }
        

        bool onApp = lobby.Mouse.MouseOnApp(lobby.Apps);
        // A box selection starts only when the click misses every open app window.
        if (!onApp) selectionStartPos = lobby.Mouse.Position;
        
        Icons.ForEachIcon(info =>
        {
            var (Icon, _, _, _, Hitbox) = info;
            // The zero-size selection from this press meets only the hitbox under the cursor.
            // Others are deselected, and an icon already selected and under the cursor is opened,
            // so the first click selects and the second opens.
            if (onApp) Icon.iconSelected = false;
            else if (!Hitbox.Intersects(currentSelection ?? Rectangle.Empty)) Icon.iconSelected = false;
            else if (Icon.iconSelected && Hitbox.Contains(lobby.Mouse.Position))
                InvokeIcon(Icon);
        });
    }
    private void OnMouseReleased()
    {
        if (PointsModule.SaveData.Settings_Sounds == true) { Audio.Play("event:/CC/CC_Lobby/CC_click_down"); }
        
        // Ends a drag by giving keyboard focus to the selected icon nearest the mouse, measured to
        // its top-centre position. Squared lengths avoid a square root. The strict comparison
        // keeps the first icon found on ties. If nothing is selected, focus is unchanged.
        if (selectionStartPos != null)
        {
            Point mousePos = lobby.Mouse.Position;
            float shortestDistanceSquared = float.MaxValue;
            Icons.ForEachIcon(info =>
            {
                var (Icon, X, Y, Position, _) = info;
                if (Icon.iconSelected)
                {
                    float lengthSquared = (mousePos - Position).ToVector2().LengthSquared();
                    if (lengthSquared < shortestDistanceSquared)
                    {
                        shortestDistanceSquared = lengthSquared;
                        focusedIcon = Icon;
                        focusedX = X;
                        focusedY = Y;
                    }
                }
            }, onlySelected: true);
            // Cleared last, because the onlySelected filter above still reads currentSelection.
            selectionStartPos = null;
        }
    }
    public void InvokeIcon(Icon icon)
    {
        //Shows an error instead of opening another app once too many apps are open
        if (lobby.Apps.Count <= 5)
        {   
            icon.App?.Invoke();
        }

        else
        {
            // Skips adding the error when one with the same text is already open, so repeated
            // attempts do not stack error boxes.
            if (!lobby.Apps.Any((LobbyApp app) => (app.GetType() == typeof(InfoMessage)) && ((app as InfoMessage).message == Dialog.Clean($"CC_Lobby_Intro_Error_Ram"))))
            {
                lobby.Apps.Add(new InfoMessage(lobby, null, InfoMessage.MessageType.Error, 
                Dialog.Clean($"CC_Lobby_Intro_Error_Ram"), "Setup Initialization Error"));
                lobby.SelectNewApp();
            }
        }
    }

    public override void Render()
    {
        //Changes the Desktop Background depending on different Save Data
        if (PointsModule.SaveData.Settings_Background.FirstOrDefault((s) => s.Contains("Background")) != null) 
        { 
            wallpaper = PointsModule.SaveData.Settings_Background.FirstOrDefault((s) => s.Contains("Background")); 
        }

        else
        {
            wallpaper = "BackgroundBasic";
        }
        
        GFX.Game[$"objects/CC/Lobby/Backgrounds/{wallpaper}"].Draw(new(0, 0));

        Icons.ForEachIcon(info =>
        {
            var (Icon, _, _, Position, texRect) = info;
            // Scales the icon to 32 px tall, whatever its source size.
            float scaleFactor = 32 / (float)Icon.Texture.Height;
            // Drag selection is stored here: while dragging, each icon's flag follows the
            // rectangle, and otherwise it keeps its last value.
            Icon.iconSelected = (currentSelection?.Intersects(texRect)) ?? Icon.iconSelected;
            bool keyFocused = Icon == focusedIcon;

            if ((Icon.iconSelected) || (keyFocused))
            {
                // The frame is the hitbox grown by 4 px on each side. A selected icon gets a cyan
                // dithered fill and outline, and a focused one gets a white dithered outline. Both
                // can show at once.
                Rectangle rect = texRect.Inflated(4, 4);
                if (Icon.iconSelected)
                {
                    DrawDitheredRect(rect, null, Framework.Color98.Cyan);
                    Draw.HollowRect(rect, Framework.Color98.Cyan);
                }
                if (keyFocused)
                {
                    DrawDitheredHollowRect(rect, Color.White, null);
                }
            }

            //Changes the Desktop Font depending on Save Data
            if (PointsModule.SaveData.Settings_Font.FirstOrDefault((s) => s.Contains("Font")) != null) 
            { 
                fontType = PointsModule.SaveData.Settings_Font.FirstOrDefault((s) => s.Contains("Font"));
            }

            else
            {
                fontType = "Font2";
            }
            
            Icon.Texture.Draw(Position.ToVector2(), new(Icon.Texture.Width / 2f, 0), Color.White, scaleFactor);

            // Any font setting other than "Font3", including the default "Font2", draws labels
            // with Font2.
            if(fontType != "Font3")
            {
                // The label is passed through PixelFont.Cleanup with 64, then drawn 32 px below
                // the icon's top, centred horizontally on it.
                Font2.Draw(PixelFont.Cleanup(Font2, Icon.Name, 64), Position + new Point(0, 32), Color.White, null, new(0.5f, 0));
            }
            
            else
            {
                Font3.Draw(PixelFont.Cleanup(Font3, Icon.Name, 64), Position + new Point(0, 32), Color.White, null, new(0.5f, 0));
            }

        });
        if (selectionStartPos != null)
        {
            var current = currentSelection;
            if (current != null)
            {
                Rectangle curr = (Rectangle)current;
                // The colour argument moves between the two slots based on the parity of the
                // rectangle's corner, so it changes whenever the corner moves one pixel on a
                // single axis. Corner (10, 7) takes the first branch.
                if ((curr.X % 2 == 0) ^ (curr.Y % 2 == 0))
                    DrawDitheredRect(curr, null, Color);
                else
                    DrawDitheredRect(curr, Color, null);
                Draw.HollowRect(curr, Color);
            }
        }
    }
}
