/*
 * Holds the grid and rules of one Minesweeper game and draws it. Restart builds a fresh array of
 * MinesweeperCell structs, scatters bombs and raises each neighbour's value. MousePressed maps a
 * window position to a cell and opens, flood-fills or flags it, moving a bomb away from the first
 * left-clicked cell. OpenCell counts down the free cells and, on the last one, stores the elapsed
 * seconds in a record slot chosen by width. Render advances the timer, shows elapsed time and
 * remaining flag count in three-digit counters, and picks a sprite for every cell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps {
    public partial class Minesweeper : LobbyApp {

        public class MinesweeperField {
            private Random rand;

            // cells
            public MinesweeperCell[,] mass_cells;

            // params
            public int w;
            /// <summary>
            /// w also selects the record slot, so only widths 9, 16 and 30 are handled.
            /// </summary>
            public int h;
            /// <summary>
            /// bombs is the configured total; count_bombs starts equal to it and is what the
            /// right-hand counter shows, dropping by one per placed flag and never going below
            /// zero.
            /// </summary>
            public int bombs;
            public int count_bombs;
            /// <summary>
            /// Non-bomb cells still closed; reaching zero is the win.
            /// </summary>
            public int count_free_cells;
            /// <summary>
            /// Either flag ends input: MousePressed returns at once and Render stops the timer.
            /// </summary>
            public bool is_gameover;
            public bool is_win;

            /// <summary>
            /// Elapsed seconds, advanced in Render; its integer part is both the displayed time and
            /// the stored record.
            /// </summary>
            private float timer;

            // random generation
            private bool is_first_click;

            /// <summary>
            /// Stores the size and bomb count, then builds the first board; Restart reuses these
            /// values to regenerate.
            /// </summary>
            public MinesweeperField(int width, int height, int count_bombs) {
                w = width;
                h = height;
                bombs = count_bombs;
                rand = new Random();

                Restart();
            }

            public void Restart() {
                timer = 0f;

                // init
                count_bombs = bombs;
                // For 9×9 with 10 bombs this is 81 - 10 = 71 cells to open.
                count_free_cells = w * h - count_bombs;
                
                is_first_click = false;
                is_gameover = false;
                is_win = false;

                // generate field
                is_first_click = true;

                // init cells of field
                mass_cells = new MinesweeperCell[w, h];
                for (int i = 0; i < w; i++) {
                    for (int j = 0; j < h; j++) {
                        mass_cells[i, j] = new MinesweeperCell();
                    }
                }

                // Each round allows up to ten random picks to find a non-bomb cell; if all ten hit
                // bombs, deadtimer ends at 0, the round is discarded without decrementing count
                // and the outer loop tries again.
                int x, y, deadtimer, count = count_bombs;
                while (count > 0) {
                    // placing bombs
                    deadtimer = 10;
                    do {
                        x = rand.Next(0, w);
                        y = rand.Next(0, h);
                    } while (mass_cells[x, y].is_bomb && --deadtimer > 0);

                    // checking error spawns
                    if (deadtimer > 0) {
                        // count drops only when a bomb was really placed on a free cell, so
                        // exactly count_bombs bombs end up on the board.
                        count--;

                        mass_cells[x, y].is_bomb = true;

                        // update all cells around bomb
                        for (int dx = -1; dx <= 1; dx++) {
                            // Every in-bounds neighbour, bombs included, gains one to its value;
                            // the cell itself is skipped.
                            for (int dy = -1; dy <= 1; dy++) {
                                if (isInsideField(x + dx, y + dy))
                                    if (dx != 0 || dy != 0)
                                        mass_cells[x + dx, y + dy].value++;
                            }
                        }
                    }
                }
            }


            // Mouse events
            // mousepressed
            public void MousePressed(Rectangle innerDimensions, Point mouse, bool is_left_button) {
                // Input is ignored once the game is won or lost, until Restart.
                if (is_gameover || is_win)
                    return;

                // click coords in window
                int mouse_x = mouse.X - innerDimensions.Left - FIELD_LEFT;
                int mouse_y = mouse.Y - innerDimensions.Top - FIELD_TOP;

                // click coords in field
                int x = mouse_x / CELL_SIZE - (mouse_x < 0 ? 1 : 0);
                // Floor division: C# division truncates toward zero, so a position 5 pixels left
                // of the field gives -5/16 = 0, and the extra -1 turns it into -1, outside the
                // grid instead of column 0.
                int y = mouse_y / CELL_SIZE - (mouse_y < 0 ? 1 : 0);

                // check in field
                if (x >= 0 && x < w && y >= 0 && y < h) {
                    // MinesweeperCell is a struct, so cell is a copy taken before this click;
                    // every change below writes through mass_cells[x, y].
                    MinesweeperCell cell = mass_cells[x, y];

                    // left button
                    if (is_left_button) {
                        // Left clicks on a flagged cell do nothing.
                        if (cell.is_flag)
                            return;

                        // move the bomb away from the first click
                        if (is_first_click && cell.is_bomb) {
                            // The new bomb is placed while the clicked cell is still a bomb, so it
                            // cannot land there; removing afterwards keeps the total and the
                            // neighbour values consistent.
                            AddBombAtRandom();
                            RemoveBomb(x, y);
                        }

                        // open cell
                        is_first_click = false;
                        // is_clicked marks the cell the player opened, which lets Render draw that
                        // bomb as the exploded one.
                        mass_cells[x, y].is_clicked = true;

                        // open cell event
                        if (mass_cells[x, y].is_bomb) {
                            // Bombs are revealed by setting is_opened directly rather than through
                            // OpenCell, so count_free_cells and the win check are untouched.
                            is_gameover = true;

                            if (PointsModule.SaveData.Settings_Sounds == true)
                                Audio.Play("event:/new_content/game/10_farewell/puffer_splode");

                            // explode all bombs
                            for (int i = 0; i < w; i++) {
                                for (int j = 0; j < h; j++) {
                                    if (mass_cells[i, j].is_bomb) {
                                        mass_cells[i, j].is_opened = true;
                                    }
                                }
                            }
                            return;
                        }

                        // Clicking a cell that is already open changes nothing; a zero cell floods
                        // outward and any other cell opens alone.
                        if (!cell.is_opened) {
                            if (mass_cells[x, y].value == 0)
                                RecursiveOpenCells(x, y);
                            else
                                OpenCell(x, y);
                        }
                    }
                    // right button
                    else {
                        if (!mass_cells[x, y].is_opened) {
                            // db is +1 when removing a flag and -1 when placing one; a placement
                            // is refused when count_bombs is 0, so flags never outnumber the bomb
                            // count.
                            int db = mass_cells[x, y].is_flag ? 1 : -1;

                            if (count_bombs + db >= 0) {
                                mass_cells[x, y].is_flag = !mass_cells[x, y].is_flag;
                                count_bombs += db;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Puts one extra bomb on a non-bomb cell. It makes up to ten random picks, then scans
            /// row-wise from a random start, wrapping from the last column to the next row and from
            /// the last row back to row 0.
            /// </summary>
            private void AddBombAtRandom() {
                int x, y;

                // placing bombs
                int deadtimer = 10;
                do {
                    x = rand.Next(0, w);
                    y = rand.Next(0, h);
                } while (mass_cells[x, y].is_bomb && --deadtimer > 0);

                // check error spawn
                if (deadtimer <= 0) {
                    x = rand.Next(0, w);
                    y = rand.Next(0, h);

                    while (mass_cells[x, y].is_bomb) {
                        if (++x >= w) {
                            x = 0;

                            if (++y >= h)
                                y = 0;
                        }
                    }
                }

                // Neighbour values rise by one, just as in Restart.
                mass_cells[x, y].is_bomb = true;

                // update all cells around bomb
                for (int dx = -1; dx <= 1; dx++) {
                    for (int dy = -1; dy <= 1; dy++) {
                        if (isInsideField(x + dx, y + dy))
                            if (dx != 0 || dy != 0)
                                mass_cells[x + dx, y + dy].value++;
                    }
                }
            }
            /// <summary>
            /// Clears the bomb at (x, y) and lowers each neighbour's value; does nothing on a
            /// non-bomb cell.
            /// </summary>
            private void RemoveBomb(int x, int y) {
                if (mass_cells[x, y].is_bomb) {
                    mass_cells[x, y].is_bomb = false;

                    // update all cells around bomb
                    for (int dx = -1; dx <= 1; dx++) {
                        for (int dy = -1; dy <= 1; dy++) {
                            if (isInsideField(x + dx, y + dy))
                                if (dx != 0 || dy != 0)
                                    mass_cells[x + dx, y + dy].value--;
                        }
                    }
                }
            }

            /// <summary>
            /// Opens a cell only once; the is_opened guard keeps count_free_cells from being
            /// decremented twice for the same cell.
            /// </summary>
            private void OpenCell(int x, int y) {
                if (!mass_cells[x, y].is_opened) {
                    mass_cells[x, y].is_opened = true;

                    // clear flag
                    if (mass_cells[x, y].is_flag) {
                        // A flag on a cell opened by the flood fill is dropped and returned to the
                        // counter.
                        mass_cells[x, y].is_flag = false;
                        count_bombs++;
                    }

                    // check win
                    if (--count_free_cells <= 0) {
                        is_win = true;

                        // Same width-to-slot mapping as the window: 9 → 0, 16 → 1, 30 → 2.
                        int record_index;
                        switch (w) {
                            case 9: {
                                    record_index = 0;

                                    break;
                                }

                            case 16: {
                                    record_index = 1;

                                    break;
                                }

                            case 30: {
                                    record_index = 2;

                                    break;
                                }
                            default:
                                throw new NotImplementedException();
                        }

                        // A comparison with a null int? is false, so the null test comes first; a
                        // win at 42.7 s is saved as 42 when the slot is empty or holds more.
                        if (PointsModule.SaveData.MinesweeperRecords[record_index] == null || (int)timer < PointsModule.SaveData.MinesweeperRecords[record_index])
                            PointsModule.SaveData.MinesweeperRecords[record_index] = (int)timer;
                    }
                }
            }

            // open all free around cells
            private void RecursiveOpenCells(int x, int y) {
                // Flood fill: opens this cell and each closed neighbour, recursing only into
                // neighbours whose value is 0, so it stops at the numbered border. Skipping cells
                // already opened keeps the recursion from revisiting them.
                OpenCell(x, y);

                for (int dx = -1; dx <= 1; dx++) {
                    for (int dy = -1; dy <= 1; dy++) {
                        if (isInsideField(x + dx, y + dy))
                            if (dx != 0 || dy != 0)
                                if (!mass_cells[x + dx, y + dy].is_opened) {
                                    OpenCell(x + dx, y + dy);

                                    if (mass_cells[x + dx, y + dy].value == 0)
                                        RecursiveOpenCells(x + dx, y + dy);
                                }
                    }
                }
            }

            // bound check
            private bool isInsideField(int x, int y) {
                return x >= 0 && x < w && y >= 0 && y < h;
            }

            /// <summary>
            /// Describes the cell under the mouse, using the same coordinate mapping as
            /// MousePressed.
            /// </summary>
            public string GetDebugInfo(Rectangle innerDimensions, Point mouse) {
                // click coords in window
                int mouse_x = mouse.X - innerDimensions.Left - FIELD_LEFT;
                int mouse_y = mouse.Y - innerDimensions.Top - FIELD_TOP;

                // click coords in field
                int x = mouse_x / CELL_SIZE - (mouse_x < 0 ? 1 : 0);
                int y = mouse_y / CELL_SIZE - (mouse_y < 0 ? 1 : 0);

                string debugInfo = $"cx={x}; cy={y}; inside={isInsideField(x, y)}";
                if (isInsideField(x, y)) {
                    MinesweeperCell cell = mass_cells[x, y];

                    debugInfo += $"; val={cell.value}; {(cell.is_bomb ? ", bomb" : "")}{(cell.is_flag ? ", flag" : "")}{(cell.is_opened ? ", opened" : "")}";
                }

                return debugInfo;
            }


            // Rendering
            public void Render(Lobby lobby, Rectangle innerDimensions) {
                // The clock stops on win or loss and stops advancing once it reaches 999, keeping
                // the three-digit display in range.
                if (!is_gameover && !is_win && timer < 999)
                    timer += Engine.DeltaTime;

                // red numbers indent
                Framework.DrawLitRect(new Rectangle(innerDimensions.Left + 13, innerDimensions.Top + 31, 3 * 13 + 2, 25), Framework.RectColors.Indent);
                // The right box mirrors the left one, 13 pixels in from the right edge; each box
                // fits three 13-pixel digits plus 2 pixels.
                Framework.DrawLitRect(new Rectangle(innerDimensions.Left + innerDimensions.Width - 13 - (3 * 13 + 2), innerDimensions.Top + 31, 3 * 13 + 2, 25), Framework.RectColors.Indent);

                // Render numbers
                RenderNumbers(innerDimensions.Left + 14, innerDimensions.Top + 32, (int)timer);
                // The left counter shows elapsed whole seconds; the right one shows bombs minus
                // placed flags.
                RenderNumbers(innerDimensions.Left + innerDimensions.Width - 12 - (3 * 13 + 1), innerDimensions.Top + 32, count_bombs);

                // Draw status button
                string mood;

                // With isIsaacEmoji on, hovering a cell whose value is 8 shows the warning face;
                // the bounds test runs first, so mass_cells is never indexed outside the grid.
                if (Minesweeper.isIsaacEmoji) {
                    if (is_gameover)
                        mood = "iconIsaacGameover";
                    else {
                        int mouse_rx = lobby.Mouse.Position.X - innerDimensions.Left - FIELD_LEFT;
                        int mouse_ry = lobby.Mouse.Position.Y - innerDimensions.Top - FIELD_TOP;

                        int mx = mouse_rx / CELL_SIZE - (mouse_rx < 0 ? 1 : 0);
                        int my = mouse_ry / CELL_SIZE - (mouse_ry < 0 ? 1 : 0);

                        if (is_win)
                            mood = "iconIsaacWin";
                        else if (!isInsideField(mx, my) || mass_cells[mx, my].value != 8) // bounds check
                            mood ="iconIsaacHappy";
                        else mood = "iconIsaacWarning";
                    }
                }
                else mood = is_win ? "iconWin" : is_gameover ? "iconGameover" : "iconHappy"; // normal

                // The face is drawn at the window centre minus 13, the same spot as the restart
                // button.
                Framework.GetTexture("minesweeper/" + mood).Draw(new Vector2(innerDimensions.Left + innerDimensions.Width / 2 - 13, innerDimensions.Top + 31));

                // field background
                Monocle.Draw.Rect(new Rectangle(innerDimensions.Left + FIELD_LEFT, innerDimensions.Top + FIELD_TOP, CELL_SIZE * w, CELL_SIZE * h), Color.White);

                // cell render
                for (int i = 0; i < w; i++) {
                    for (int j = 0; j < h; j++) {
                        MinesweeperCell cell = mass_cells[i, j];

                        // Sprite priority: a flag on a non-bomb after a loss, the clicked bomb,
                        // any flag, a closed cell, a revealed bomb, then cell0 to cell8 by value.
                        string spr = (is_gameover && cell.is_flag && !cell.is_bomb ? "cellFlagError" :
                            (cell.is_bomb && cell.is_opened && cell.is_clicked ? "cellBombExplode" : (cell.is_flag ? "cellFlag" : (!cell.is_opened ? "cellEmpty" : (cell.is_bomb ? "cellBomb" : "cell" + cell.value)))));

                        Framework.GetTexture("minesweeper/" + spr).Draw(new Vector2(innerDimensions.Left + FIELD_LEFT + CELL_SIZE * i, innerDimensions.Top + FIELD_TOP + CELL_SIZE * j));
                    }
                }
            }

            /// <summary>
            /// Draws the lowest len digits of num right-aligned, 13 pixels apart: 42 gives 2 at
            /// x+26, 4 at x+13 and 0 at x, reading 042.
            /// </summary>
            private void RenderNumbers(int x, int y, int num, int len = 3) {
                for (int i = 0; i < len; i++) {
                    int d = num % 10;
                    Framework.GetTexture("minesweeper/num" + d).Draw(new Vector2(x + 13 * (len - i - 1), y));

                    num /= 10;
                }
            }
        }

        // params of cell
        public struct MinesweeperCell {
            /// <summary>
            /// Number of bombs among the eight neighbours; bomb cells get it too, though only
            /// non-bomb cells show it.
            /// </summary>
            public int value; // count bombs around bomb cells
            public bool is_bomb;
            /// <summary>
            /// is_opened is set for revealed cells and for every bomb after a loss, while
            /// is_clicked is set only by a direct left click.
            /// </summary>
            public bool is_opened;
            public bool is_clicked;
            public bool is_flag;
        }

    }
}
