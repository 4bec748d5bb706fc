/*
 * Runs a Minesweeper game inside a lobby window. The constructor hooks the lobby mouse events,
 * builds the top bar and the Game menu, then loads a 9×9 field with 10 bombs. Mouse presses are
 * filtered here and forwarded to the current MinesweeperField, which holds the grid, counters and
 * timer. Choosing a difficulty replaces that field and resizes the window. Each frame InnerRender
 * draws the panels, buttons, field, open menu, floating game-over messages and the stored best
 * time for the current width, and two static toggles are shared with the field's renderer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps {
    public partial class Minesweeper : LobbyApp {
        // cell size
        private const int CELL_SIZE = 16;

        // top and left offsets
        private const int FIELD_TOP = 66;
        private const int FIELD_LEFT = 8;

        // field logic
        private MinesweeperField field;

        /// <summary>
        /// Always-visible top-bar buttons, the restart face and the Game menu toggle, rendered
        /// every frame.
        /// </summary>
        private List<Button> buttons;
        /// <summary>
        /// Difficulty and option entries, drawn only while isMenuOpened is true; each handler also
        /// ignores presses while the menu is closed.
        /// </summary>
        private List<Button> buttonsMenuGame;
        /// <summary>
        /// Floating game-over texts; cleared on restart and on field reload, and pruned once they
        /// scroll past the left edge.
        /// </summary>
        private List<MinesweeperMessage> listMessages;

        private Button buttonRestart;
        private Button buttonIsaacEmoji;
        private Button buttonGameOver;

        /// <summary>
        /// Seconds since the last game-over message spawned; a new message is added each time it
        /// reaches 0.2.
        /// </summary>
        private float timerMessages;


        /// <summary>
        /// Shared by both mouse buttons, so a second press while one button is held is ignored
        /// until a release.
        /// </summary>
        private bool isMousePressed;
        private bool isMenuOpened;
        /// <summary>
        /// Static, so shared by every Minesweeper instance and read by MinesweeperField.Render to
        /// pick the face sprite; the constructor resets both toggles.
        /// </summary>
        public static bool isIsaacEmoji;
        public static bool isGameoverMessages;

        /// <summary>
        /// Outer window size computed by LoadField from the grid size and reapplied to
        /// WindowDimensions every frame.
        /// </summary>
        private int window_width;
        private int window_height;

        private static Color[] MESSAGES_COLORS = new Color[] {
            Color.Black,
            Color.White,
            Color.Red,
            Color.Blue,
            Color.Green,
        };

        /// <summary>
        /// Pool of texts picked at random for the game-over messages.
        /// </summary>
        private static string[] MESSAGES_GAMEOVER = new string[] {
            "SKILL ISSUE",
            "MAD ?!",
            "^^",
            "AAaaaaaarrrrggghh",
            "NNNNOOOOOOOO!!!!!",
            "SSSSSKKKIIIIIIIILLL IIIIIISSSUUE",
            "OMG",
            "OMFG",
            "OMG MINE!",
            "MIIIIIIINE!",
            "another mine enjoyer...",
            "bomb jumpscare",
            "based",
            "........",
            "argh!",
            "whyyyyyyyyy",
            "just why?",
        };

        /// <summary>
        /// LoadButtons must run before LoadField, because LoadField moves buttonRestart and would
        /// fail while that button is still null.
        /// </summary>
        public Minesweeper(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions) {
            WindowTitle = "Minesweeper";
            WindowIcon = Framework.GetTexture("icons/minesweeper");

            listMessages = new List<MinesweeperMessage>();

            isGameoverMessages = true;
            isIsaacEmoji = false;

            CanResize = false;

            // These handlers are removed again in Close, so a closed window stops reacting to
            // lobby mouse input.
            lobby.Mouse.Pressed += OnMousePressedLeft;
            lobby.Mouse.Released += OnMouseReleasedLeft;

            lobby.Mouse.PressedRight += OnMousePressedRight;
            lobby.Mouse.ReleasedRight += OnMouseReleasedRight;


            LoadButtons();
            // Starts on the beginner preset: 9 columns, 9 rows, 10 bombs.
            LoadField(9, 9, 10);
        }

        public override void Close() {
            lobby.Mouse.Pressed -= OnMousePressedLeft;
            lobby.Mouse.Released -= OnMouseReleasedLeft;

            lobby.Mouse.PressedRight -= OnMousePressedRight;
            lobby.Mouse.ReleasedRight -= OnMouseReleasedRight;

            base.Close();
        }

        private void LoadButtons() {
            buttons = new List<Button>();

            // window_width is still 0 here, so the first X is -13 until LoadField centres the
            // button; its 26-pixel width spans the spot where the field draws its face sprite.
            buttonRestart = new Button(this, new Rectangle(window_width/2 - 13, 31, 8 * 3 + 2, 26), "");
            // Restart regenerates bombs on the same field size and drops any floating messages.
            buttonRestart.OnPressed += () => {
                field.Restart();
                listMessages.Clear();
            };
            buttons.Add(buttonRestart);

            buttonsMenuGame = new List<Button>();

            // Menu rows are stacked 22 pixels apart below the 22-pixel top bar, each 130 pixels
            // wide.
            Button buttonGame_b = new Button(this, new Rectangle(0, 0 + 1 * 22, 8 * 16 + 2, 22), "Beginner");
            // Presets are width, height and bombs; widths must stay 9, 16 or 30, since the record
            // lookups throw for any other width.
            buttonGame_b.OnPressed += () => { 
                if (isMenuOpened) { 
                    LoadField(9, 9, 10); 
                }
            };
            buttonsMenuGame.Add(buttonGame_b);

            Button buttonGame_i = new Button(this, new Rectangle(0, 0 + 2 * 22, 8 * 16 + 2, 22), "Intermediate");
            buttonGame_i.OnPressed += () => { 
                if (isMenuOpened) { 
                    LoadField(16, 16, 40); 
                }
            };
            buttonsMenuGame.Add(buttonGame_i);

            Button buttonGame_e = new Button(this, new Rectangle(0, 0 + 3 * 22, 8 * 16 + 2, 22), "Expert");
            buttonGame_e.OnPressed += () => { 
                if (isMenuOpened) { 
                    LoadField(30, 16, 99); 
                }
            };
            buttonsMenuGame.Add(buttonGame_e);

            buttonIsaacEmoji = new Button(this, new Rectangle(0, 0 + 4 * 22, 8 * 16 + 2, 22), "Isaac Emoji: " + (isIsaacEmoji ? "on" : "off"));
            buttonIsaacEmoji.OnPressed += () => {
                if (isMenuOpened) { 
                    // The label is rebuilt after toggling so it tracks the static flag.
                    isIsaacEmoji = !isIsaacEmoji;
                    buttonIsaacEmoji.Text = "Isaac Emoji: " + (isIsaacEmoji ? "on" : "off");
                }
            };
            buttonsMenuGame.Add(buttonIsaacEmoji);

            buttonGameOver = new Button(this, new Rectangle(0, 0 + 5 * 22, 8 * 16 + 2, 22), "Gameover reactions: " + (isGameoverMessages ? "on" : "off"));
            buttonGameOver.OnPressed += () => {
                if (isMenuOpened) { 
                    isGameoverMessages = !isGameoverMessages;
                    buttonGameOver.Text = "Gameover reactions: " + (isGameoverMessages? "on" : "off");
                }
            };
            buttonsMenuGame.Add(buttonGameOver);


            // Toggles the menu; picking a preset closes it again through LoadField.
            Button buttonGame = new Button(this, new Rectangle(0, 0, 40, 22), "Game");
            buttonGame.OnPressed += () => {
                isMenuOpened = !isMenuOpened;
            };
            buttons.Add(buttonGame);
        }

        /// <summary>
        /// Rebuilds the game for a new size: for 9×9 the window becomes 16*9+16 = 160 by 66+144+29
        /// = 239 and the restart button moves to 160/2-13 = 67. The old field is discarded,
        /// messages are cleared and the menu closes.
        /// </summary>
        private void LoadField(int width, int height, int count_bombs) {
            // load new window dimensions
            window_width = CELL_SIZE * width + CELL_SIZE;
            window_height = FIELD_TOP + CELL_SIZE * height + 29;

            // move ui elements
            buttonRestart.X = window_width / 2 - 13;

            WindowDimensions.Width  = window_width;
            WindowDimensions.Height = window_height;

            // load field
            field = new MinesweeperField(width, height, count_bombs);

            // clear emojis
            listMessages.Clear();

            // close menu
            isMenuOpened = false;
        }


        // mouse events
        private void OnMousePressedLeft() {
            // Forwards a left click only when the mouse is over this app, no button is already
            // held, the menu is closed and this window is selected.
            if (lobby.Mouse.MouseOnApp(lobby.Apps) && !isMousePressed && !isMenuOpened && this.Selected)
                field.MousePressed(InnerDimensions, lobby.Mouse.Position, true);
            
            // Set even when the click was not forwarded, so a press that started elsewhere still
            // blocks until it is released.
            isMousePressed = true;
        }
        private void OnMousePressedRight() {
            if (lobby.Mouse.MouseOnApp(lobby.Apps) && !isMousePressed && !isMenuOpened && this.Selected)
                field.MousePressed(InnerDimensions, lobby.Mouse.Position, false);

            isMousePressed = true;
        }

        private void OnMouseReleasedLeft() {
            isMousePressed = false;
        }
        private void OnMouseReleasedRight() {
            isMousePressed = false;
        }

        // render
        public override void InnerRender(Rectangle innerDimensions) {
            // Reapplies the size from LoadField on every frame.
            WindowDimensions.Width  = window_width;
            WindowDimensions.Height = window_height;

            // backgrounds
            Framework.DrawLitRect(new Rectangle(innerDimensions.Left, innerDimensions.Top, innerDimensions.Width - 2, 22), Framework.RectColors.Button);

            // draw buttons
            foreach (Button button in buttons)
                button.Render(innerDimensions);
            
            // Sunken panel behind the counters and face; the next one frames the field area.
            Framework.DrawLitRect(new Rectangle(innerDimensions.Left + 6, innerDimensions.Top + 25, innerDimensions.Width - 12, 37), Framework.RectColors.Indent);
            
            Framework.DrawLitRect(new Rectangle(innerDimensions.Left + 6, innerDimensions.Top + FIELD_TOP - 2, innerDimensions.Width - 12, innerDimensions.Height - FIELD_TOP - 3), Framework.RectColors.Indent);


            // The field advances its own timer inside Render, so the clock runs only while this
            // window is drawn.
            field.Render(this.lobby, innerDimensions);
            
            // draw menuPage
            if (isMenuOpened) {

                foreach (Button button in buttonsMenuGame) {
                    button.Render(innerDimensions);
                }
            }


            // draw messages
            if (isGameoverMessages) {
                // While the game is lost, a message spawns every 0.2 s at the right edge (x =
                // window_width), at a random height in [10, window_height-20), moving left at 50
                // to 149 pixels per second.
                if (field.is_gameover) {
                    timerMessages += Engine.DeltaTime;

                    if (timerMessages >= 0.2f) {
                        timerMessages = 0f;

                        // add message
                        listMessages.Add(new MinesweeperMessage(
                            Calc.Random.NextDouble() < 0.5 ? Framework.Font1 : Framework.Font2,
                            Color.Black, 
                            window_width,
                            Calc.Random.Next(10, window_height - 20),
                            -Calc.Random.Next(50, 150),
                            MESSAGES_GAMEOVER[Calc.Random.Next(0, MESSAGES_GAMEOVER.Length)]));
                    }
                }

                // draw
                foreach (MinesweeperMessage msg in listMessages) {
                    msg.Draw(innerDimensions);
                }
                // Removal runs after drawing, using the positions each Draw call just updated.
                listMessages.RemoveAll((MinesweeperMessage t) => t.isDead);
            }

            // Maps field width to the save slot: 9 → 0, 16 → 1, 30 → 2; any other width throws.
            int record_index;
                switch (field.w) {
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

            // The best time is drawn only once a record exists for this difficulty.
            if (PointsModule.SaveData.MinesweeperRecords[record_index].HasValue)
                Framework.Font2.Draw("Best: " + PointsModule.SaveData.MinesweeperRecords[record_index].ToString(), new Point(innerDimensions.Left + 45, innerDimensions.Top + 5), Framework.Color98.Black);
            

            base.InnerRender(innerDimensions);
        }

        // floating gameover message
        public class MinesweeperMessage {
            private Framework.PixelFont font;
            private Color color;
            private float x;
            private float y;
            private float dx;
            private string message;
            /// <summary>
            /// Pixel width of the text, measured once so isDead can tell when the whole string has
            /// passed the left edge.
            /// </summary>
            private int length;

            public MinesweeperMessage(Framework.PixelFont font, Color color, float x, float y, float dx, string message) {
                this.x = x;
                this.y = y;
                this.dx = dx;
                this.message = message;
                this.font = font;
                length = font.MeasureWidth(message);
                this.color = color;
            }

            /// <summary>
            /// x moves by dx pixels per second of frame time; with dx = -100 a message starting at
            /// x = 160 reaches 0 after 1.6 s.
            /// </summary>
            public void Draw(Rectangle innerDimensions) {
                // move horizontally
                x += dx * Engine.DeltaTime;

                font.Draw(message, new Point(innerDimensions.Left + (int)x, innerDimensions.Top + (int)y), color, innerDimensions);
            }

            // message has left the window
            public bool isDead => x < -length;
        }
    }
}
