/*
 * Shows a launcher window for one collab map. The constructor turns a short map name into the full
 * SID and reads once whether a saved state exists. It then wires the Continue and New Game
 * buttons, which stop the lobby music, clear the computer-use flag and screen-wipe into the map
 * through the CollabUtils2 teleport import; the two calls differ only in their final bool
 * argument. Each frame, InnerRender reads the save's mode-0 area stats and draws the banner,
 * title, difficulty phrase, author and description on the right. Down the left sidebar it draws
 * deaths, best deaths or a medal, strawberries, times, an optional dash count, a Terraria
 * percentage and a moon-berry disk, and it draws the buttons last.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;
using System.Linq;
using MDraw = Monocle.Draw;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps {
    public class Map : LobbyApp {
        /// <summary>
        /// Each value other than None maps in InnerRender to an article, a word and a colour for
        /// the difficulty phrase; Celestial is shown with the word "astral". None suppresses the
        /// phrase entirely.
        /// </summary>
        private enum Difficulty {
            None,
            Beginner,
            Intermediate,
            Advanced,
            Expert,
            Grandmaster,
            Celestial
        }

        public string SID;
        /// <summary>
        /// Key prefix for the title, "_author" and "_description" dialog entries, derived from the
        /// full SID rather than the short name.
        /// </summary>
        public string DialogRoot => SID.DialogKeyify();
        /// <summary>
        /// The left strip reserved for the buttons and stats; the buttons are 58 wide, leaving a
        /// 2-pixel gap before the content panel.
        /// </summary>
        public const int SidebarWidth = 60;

        public Button[] Sidebuttons;
        /// <summary>
        /// The short name as passed in; it is used for the banner texture path, so for BonusTetris
        /// it stays "BonusTetris" while SID points into 2-Extras.
        /// </summary>
        readonly string name;
        /// <summary>
        /// Captured once in the constructor and not refreshed, so button states and colours reflect
        /// the save as it was when the window opened.
        /// </summary>
        readonly bool savestate;
        /// <summary>
        /// Arms the New Game confirmation; once set, it is never cleared for this window.
        /// </summary>
        private bool dangerClicked;

        /// <summary>
        /// Everything right of the sidebar, e.g. InnerDimensions X=10, Width=300 gives X=70,
        /// Width=240.
        /// </summary>
        public Rectangle ContentDimensions => new Rectangle(InnerDimensions.X + SidebarWidth, InnerDimensions.Y, InnerDimensions.Width - SidebarWidth, InnerDimensions.Height);

        /// <summary>
        /// Maps whose golden clear shows the "golden" medal; Brutal_Orchestra shows "diamond" and
        /// every other goldened map shows "silver".
        /// </summary>
        private readonly string[] goldenMapSIDs = new string[]{
            "CrossoverCollab/1-Submissions/Terraria",
            "CrossoverCollab/1-Submissions/Knight",
            "CrossoverCollab/1-Submissions/pointside"
        };

        /// <summary>
        /// Maps skipped entirely by the moon-berry disk check in InnerRender.
        /// </summary>
        private readonly string[] noMoonSIDs = new string[]{
            "CrossoverCollab/1-Submissions/NetscapeNavigator",
            "CrossoverCollab/1-Submissions/evaFusion",
            "CrossoverCollab/1-Submissions/Terracraft",
            "CrossoverCollab/1-Submissions/CatbirdDadish",
            "CrossoverCollab/1-Submissions/pointside",
            "CrossoverCollab/2-Extras/zzz_BonusTetris"
        };

        /// <summary>
        /// Indexed directly in InnerRender, so every SID the constructor can build needs an entry
        /// here, or rendering throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Difficulty> difficulties = new Dictionary<string, Difficulty>{
            { "CrossoverCollab/1-Submissions/Dadish", Difficulty.Beginner },
            { "CrossoverCollab/1-Submissions/Catbird", Difficulty.Beginner },
            { "CrossoverCollab/1-Submissions/CatbirdDadish", Difficulty.Beginner },
            { "CrossoverCollab/1-Submissions/Ralnotro", Difficulty.Beginner },
            { "CrossoverCollab/1-Submissions/Ralnotro_B", Difficulty.Expert },
            { "CrossoverCollab/1-Submissions/Inferno_", Difficulty.Intermediate },
            { "CrossoverCollab/1-Submissions/evaPortal", Difficulty.Intermediate },
            { "CrossoverCollab/1-Submissions/evaCelestris", Difficulty.Advanced },
            { "CrossoverCollab/1-Submissions/evaFusion", Difficulty.Intermediate },
            { "CrossoverCollab/1-Submissions/Echo", Difficulty.Intermediate },
            { "CrossoverCollab/1-Submissions/QueenOfThievesNew", Difficulty.Advanced },
            { "CrossoverCollab/1-Submissions/NetscapeNavigator", Difficulty.None },
            { "CrossoverCollab/1-Submissions/lorsator", Difficulty.Advanced },
            { "CrossoverCollab/1-Submissions/vvvvvv", Difficulty.Advanced },
            { "CrossoverCollab/1-Submissions/lannemex", Difficulty.Expert },
            { "CrossoverCollab/1-Submissions/CatAndComparator", Difficulty.Advanced },
            { "CrossoverCollab/1-Submissions/Terraria", Difficulty.Expert },
            { "CrossoverCollab/1-Submissions/Terracraft", Difficulty.Expert },
            { "CrossoverCollab/1-Submissions/Knight", Difficulty.Expert },
            { "CrossoverCollab/1-Submissions/LastLocationUnknown", Difficulty.Grandmaster },
            { "CrossoverCollab/1-Submissions/earthblade", Difficulty.Grandmaster },
            { "CrossoverCollab/1-Submissions/Ghajestis", Difficulty.Grandmaster },
            { "CrossoverCollab/1-Submissions/GeometryDash", Difficulty.Grandmaster },
            { "CrossoverCollab/1-Submissions/Brutal_Orchestra", Difficulty.Celestial },
            { "CrossoverCollab/1-Submissions/pointside", Difficulty.None },
            { "CrossoverCollab/2-Extras/zzz_BonusTetris", Difficulty.None }
        };

        public Map(Lobby lobby, string sid, Rectangle? windowDimensions = null) : base(lobby, windowDimensions) {
            CanResize = false;
            // Every short name is assumed to live under 1-Submissions except BonusTetris, which is
            // remapped to its 2-Extras SID.
            SID = $"CrossoverCollab/1-Submissions/{sid}";
            if (sid.Equals("BonusTetris")) {
                SID = "CrossoverCollab/2-Extras/zzz_BonusTetris";
            }
            name = sid;
            // evaPortal alone gets the bare map title without the " - Launcher" suffix.
            if (sid.Equals("evaPortal")) {
                WindowTitle = Dialog.Clean(DialogRoot);
            } else {
                WindowTitle = $"{Dialog.Clean(DialogRoot)} - Launcher";
            }
            WindowIcon = Framework.GetTexture("icons/map");

            // If the import is not bound, the null-conditional yields null and this falls back to
            // false, so Continue is disabled.
            savestate = CrossoverCollabModule.CollabUtils2Imports.HasSavedState?.Invoke(SID) ?? false;

            Sidebuttons = new Button[]{
                new Button(this, new Rectangle(0, 0, 58, 16), "Continue"),
                new Button(this, new Rectangle(0, 18, 58, 16), "New Game")
            };

            Sidebuttons[0].Disabled = !savestate;

            // Continue path: guard, silence music, clear the flag, then wipe; the teleport runs
            // only in the wipe's completion callback.
            Sidebuttons[0].OnReleased += () => {
                //screen wipe stuff
                if (!CrossoverCollabModule.Session.IsUsingComputer) {
                    Logger.Warn("CrossoverCollab", "Presumably already screen wiping, not doing it again");
                    return;
                }

                //stop playing menu music immediately, dirty but works
                lobby.SceneAs<Level>().Session.Audio.Music.Event = "event:/none";
                lobby.SceneAs<Level>().Session.Audio.Apply();
                CrossoverCollabModule.Session.IsUsingComputer = false;

                SaveData.Instance.Assists.NoGrabbing = false;
                // If the teleport import is null, the wipe still plays but the callback does
                // nothing.
                AreaData.Get(SID).DoScreenWipe(lobby.Scene, false, () => {
                    CrossoverCollabModule.CollabUtils2Imports.TeleportToMapWithReturnToLobby?.Invoke(SID, null, 0, true, true);
                });
            };
            Sidebuttons[1].OnReleased += () => {

                // With a saved state, the first release only arms the confirmation and retitles
                // the window; the second release falls through to the launch. Without a save, the
                // first release launches immediately.
                if (savestate && !dangerClicked) {
                    dangerClicked = true;
                    WindowTitle = "Restart Map - Click again to confirm";

                } else {

                    //screen wipe stuff
                    if (!CrossoverCollabModule.Session.IsUsingComputer) {
                        Logger.Warn("CrossoverCollab", "Presumably already screen wiping, not doing it again");
                        return;
                    }

                    //stop playing menu music immediately, dirty but works
                    lobby.SceneAs<Level>().Session.Audio.Music.Event = "event:/none";
                    lobby.SceneAs<Level>().Session.Audio.Apply();
                    CrossoverCollabModule.Session.IsUsingComputer = false;

                    SaveData.Instance.Assists.NoGrabbing = false;
                    AreaData.Get(SID).DoScreenWipe(lobby.Scene, false, () => {
                        // Same launch sequence as Continue, except that the final argument is
                        // false.
                        CrossoverCollabModule.CollabUtils2Imports.TeleportToMapWithReturnToLobby?.Invoke(SID, null, 0, true, false);
                    });

                }


            };

            // When a save exists, New Game is coloured red in every state as a warning that it
            // restarts the map; the same RectColors instance is shared by all three states.
            if (savestate) {
                Framework.RectColors c = new Framework.RectColors(
                Framework.Color98.White,
                Framework.Color98.Black,
                Framework.Color98.Red,
                Framework.Color98.DarkRed
                );

                Sidebuttons[1].PressedColors.FillColor = Framework.Color98.DarkRed;
                Sidebuttons[1].UnpressedColors.FillColor = Framework.Color98.Red;
                Sidebuttons[1].DisabledColors.FillColor = Framework.Color98.LightGray;

                Sidebuttons[1].PressedColors.RectColors = c;
                Sidebuttons[1].UnpressedColors.RectColors = c;
                Sidebuttons[1].DisabledColors.RectColors = c;
            }

        }

        public override void InnerRender(Rectangle innerDimensions) {

            // The area ID and stats are looked up from SID on every frame, so the panel follows
            // live save data.
            int aid = AreaData.Get(SID).ID;
            var stats = SaveData.Instance.GetAreaStatsFor(new AreaKey(aid));
            var cleared = stats.Modes[0].Completed;
            // Counts as goldened when any strawberry collected in mode 0 has the same ID and room
            // name as a golden berry in that mode's map data.
            var goldened = stats.Modes[0].Strawberries.Any(berry => AreaData.Get(stats.ID_Safe).Mode[0].MapData.Goldenberries.Any(golden => golden.ID == berry.ID && golden.Level.Name == berry.Level));

            // The golden frame sprite is drawn 2 pixels up-left of the window and covers the title
            // bar, so DrawTitle is called again to put the title back on top.
            if (goldened) {
                Image image1 = new Image(GFX.Game["objects/CC/Lobby/mapStats/launcherGolden"]);
                image1.Position = new Vector2(WindowDimensions.X - 2, WindowDimensions.Y - 2);
                image1.Render();
                DrawTitle();
            }

            MDraw.Rect(ContentDimensions, Framework.Color98.White);
            // The parameter, not the InnerDimensions property, is shifted down 2 pixels; the
            // banner and text use it, while the sidebar stats below use the unshifted property.
            innerDimensions.Y += 2;
            MDraw.SpriteBatch.Draw(Framework.GetTexture($"Banners/{name}_Banner").Texture.Texture_Safe, new Rectangle(innerDimensions.X + SidebarWidth + 1, innerDimensions.Y, 238, 52), Color.White);
            // The indent border is drawn after the banner so the border edges stay visible over
            // it.
            Framework.DrawLitRect(ContentDimensions, Framework.RectColors.Indent);

            string titlestr = Dialog.Clean(DialogRoot);

            // The title sits at +55, just under the 52-pixel-high banner.
            Framework.Font3.Draw(titlestr,
                new Point(innerDimensions.Left + SidebarWidth + 5, innerDimensions.Top + 55),
                Framework.Color98.Black,
                ContentDimensions
            );

            if (stats.Modes[0].HeartGem) {
                Image imageHeart = new Image(GFX.Game["objects/CC/Lobby/mapStats/heart"]);
                // One heart goes right after the title (measured width + 7) and a second in the
                // title bar at left + 8, reusing the same Image.
                imageHeart.Position = new Vector2(innerDimensions.Left + SidebarWidth + Framework.Font3.MeasureWidth(titlestr) + 7, innerDimensions.Top + 50);
                imageHeart.Render();

                imageHeart.Position = new Vector2(WindowDimensions.Left + 8, WindowDimensions.Top + 2);
                imageHeart.Render();
            }

            // Horizontal cursor shared by the difficulty phrase and the author text, so the author
            // follows the phrase on the same line.
            int current = innerDimensions.Left + SidebarWidth + 5;
            string diffStart = "";
            string diffEnd = "";
            Color diffColor = Color.Black;

            // For example, Intermediate yields "An " in black, then "intermediate " in its colour,
            // with the author starting where that ends. For None, both strings stay empty.
            switch (difficulties[SID]) {
                case Difficulty.Beginner:
                    diffStart = "A";
                    diffEnd = "beginner";
                    diffColor = "437ac8".HexToColor();
                    break;
                case Difficulty.Intermediate:
                    diffStart = "An";
                    diffEnd = "intermediate";
                    diffColor = "c92852".HexToColor();
                    break;
                case Difficulty.Advanced:
                    diffStart = "An";
                    diffEnd = "advanced";
                    diffColor = "ad9116".HexToColor();
                    break;
                case Difficulty.Expert:
                    diffStart = "An";
                    diffEnd = "expert";
                    diffColor = "b73309".HexToColor();
                    break;
                case Difficulty.Grandmaster:
                    diffStart = "A";
                    diffEnd = "grandmaster";
                    diffColor = "9416be".HexToColor();
                    break;
                case Difficulty.Celestial:
                    diffStart = "An";
                    diffEnd = "astral";
                    diffColor = "640f81".HexToColor();
                    break;
            }

            // A trailing space is appended to each part so that MeasureWidth includes the gap
            // before the next piece.
            if (difficulties[SID] != Difficulty.None) {
                diffStart += " ";
                diffEnd += " ";

                Framework.Font2.Draw(diffStart,
                    new Point(current, innerDimensions.Top + 55 + Framework.Font3.FontCharacterHeight),
                    Framework.Color98.Black,
                    ContentDimensions
                );

                current += Framework.Font2.MeasureWidth(diffStart);

                Framework.Font2.Draw(diffEnd,
                    new Point(current, innerDimensions.Top + 55 + Framework.Font3.FontCharacterHeight),
                    diffColor,
                    ContentDimensions
                );

                current += Framework.Font2.MeasureWidth(diffEnd);
            }

            // With difficulty None, current is unchanged and the author starts at the left edge of
            // the content line.
            Framework.Font2.Draw(Dialog.Clean($"{DialogRoot}_author"),
                new Point(current, innerDimensions.Top + 55 + Framework.Font3.FontCharacterHeight),
                Framework.Color98.Black,
                ContentDimensions
            );

            // The description starts one Font3 line below the author line and wraps inside the
            // content area.
            Framework.Font2.Draw(Dialog.Clean($"{DialogRoot}_description"),
                new Point(innerDimensions.Left + SidebarWidth + 5, innerDimensions.Top + 57 + Framework.Font3.FontCharacterHeight * 2),
                Framework.Color98.DarkGray,
                ContentDimensions, wrap: true
            );



            int deaths = stats.Modes[0].Deaths;

            Image image = new Image(GFX.Game["objects/CC/Lobby/mapStats/skullIcon"]);
            // The sidebar column is InnerDimensions.X + 60 - 62, i.e. 2 pixels left of the inner
            // edge; the numbers go 17 pixels further right, at X + 15.
            image.Position = new Vector2(InnerDimensions.X + SidebarWidth - 62, InnerDimensions.Y + 40);
            image.Render();

            Framework.Font2.Draw($"{deaths}",
                new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + 42),
                Framework.Color98.Black
            );

            int bestDeaths = stats.Modes[0].BestDeaths; // Best deaths


            // The best-deaths icon is only rendered when no golden is collected; otherwise a medal
            // takes its slot.
            Image image2 = new Image(GFX.Game["objects/CC/Lobby/mapStats/skullIconBest"]);
            image2.Position = new Vector2(InnerDimensions.X + SidebarWidth - 62, InnerDimensions.Y + 59);

            if (goldened) {

                string filename = "silver";

                if(goldenMapSIDs.Contains(SID)) {
                    filename = "golden";
                } else if(SID.Equals("CrossoverCollab/1-Submissions/Brutal_Orchestra")) {
                    filename = "diamond";
                }
                Image image3 = new Image(GFX.Game[$"objects/CC/Lobby/mapStats/{filename}"]);
                image3.Position = new Vector2(InnerDimensions.X + SidebarWidth - 61, InnerDimensions.Y + 59);
                image3.Render();

            } else {


                image2.Render();

                // A best-deaths count shows only for a cleared map with a positive value;
                // otherwise an underscore placeholder is drawn 5 pixels higher than the number
                // would be.
                if (cleared && bestDeaths > 0) {
                    Framework.Font2.Draw($"{bestDeaths}",
                        new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + 61),
                        Framework.Color98.Black
                    );
                } else {
                    Framework.Font2.Draw("_",
                        new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + 56),
                        Framework.Color98.Black
                    );
                }

            }


            int strawberries = stats.Modes[0].TotalStrawberries;
            // The map's total is taken from area data but shown only after a clear; before that
            // the display reads e.g. "3/?".
            int totalstrawberries = AreaData.Get(aid).Mode[0].TotalStrawberries;

            Image image4 = new Image(GFX.Game["objects/CC/Lobby/mapStats/strawberry"]);
            image4.Position = new Vector2(InnerDimensions.X + SidebarWidth - 61, InnerDimensions.Y + 78);
            image4.Render();

            if (cleared) {
                Framework.Font2.Draw($"{strawberries}/{totalstrawberries}",
                    new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + 80),
                    Framework.Color98.Black
                );
            } else {
                Framework.Font2.Draw($"{strawberries}/?",
                    new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + 80),
                    Framework.Color98.Black
                );
            }



            long time = stats.Modes[0].TimePlayed;
            long besttime = stats.Modes[0].BestTime;

            Image image5 = new Image(GFX.Game["objects/CC/Lobby/mapStats/time"]);
            image5.Position = new Vector2(InnerDimensions.X + SidebarWidth - 61, InnerDimensions.Y + 98);
            image5.Render();

            Image image6 = new Image(GFX.Game["objects/CC/Lobby/mapStats/timeBest"]);
            image6.Position = new Vector2(InnerDimensions.X + SidebarWidth - 61, InnerDimensions.Y + 118);
            image6.Render();

            // Total time has its last four characters cut from the Dialog.Time string, and best
            // time its last one.
            Framework.Font2.Draw($"{Dialog.Time(time)[..^4]}",
                new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + 100),
                Framework.Color98.Black
            );

            // Best time, like best deaths, shows only when the map is cleared and the value is
            // positive; otherwise the same raised underscore is drawn.
            if (cleared && besttime > 0) {
                Framework.Font2.Draw($"{Dialog.Time(besttime)[..^1]}",
                    new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + 120),
                    Framework.Color98.Black
                );
            } else {
                Framework.Font2.Draw("_",
                    new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + 115),
                    Framework.Color98.Black
                );
            }

            // Running Y offset for the optional rows: the dash row uses 140, and the Terraria row
            // moves to 160 when the dash row is present.
            int i = 140;

            // The dash row appears only when the points setting Settings_MinDash is on, and best
            // dashes show only after a clear.
            if (PointsModule.SaveData.Settings_MinDash) {
                Image image7 = new Image(GFX.Game["objects/CC/Lobby/mapStats/dash"]);
                image7.Position = new Vector2(InnerDimensions.X + SidebarWidth - 62, InnerDimensions.Y + 138);
                image7.Render();

                if (cleared) {
                    Framework.Font2.Draw($"{stats.Modes[0].BestDashes}",
                        new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + i),
                        Framework.Color98.Black
                    );
                } else {
                    Framework.Font2.Draw("_",
                        new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + i - 5),
                        Framework.Color98.Black
                    );
                }

                i += 20;

            }





            // The Terraria row shows the stored best percentage, drawn black below 100 and in the
            // Celestial purple at 100 or more.
            if (SID == "CrossoverCollab/1-Submissions/Terraria") {
                Image image8 = new Image(GFX.Game["objects/CC/Lobby/mapStats/heart"]);
                image8.Position = new Vector2(InnerDimensions.X + SidebarWidth - 61, InnerDimensions.Y + i - 4);
                image8.Render();

                //terraria is weird, if its < 100% it will always use normal black, otherwise it might be bold purple for bold golden strawberry :3
                Framework.Font2.Draw($"{PointsModule.SaveData.terrariaBestPercent} %",
                    new Point(InnerDimensions.X + SidebarWidth - 45, InnerDimensions.Y + i),
                    PointsModule.SaveData.terrariaBestPercent < 100 ? Framework.Color98.Black : "640f81".HexToColor()
                );
            }



            // The disk is true when any map-data berry with a true "moon" or "moonBerrySound" bool
            // is among the collected berries, or when one of three fixed entity IDs has been
            // collected.
            if (!noMoonSIDs.Contains(SID)) {
                bool movie = AreaData.Get(aid).Mode[0].MapData.Strawberries
                    .Where(berry => (berry.Values.TryGetValue("moon", out var o1) && o1 is bool moon && moon) ||
                    (berry.Values.TryGetValue("moonBerrySound", out var o2) && o2 is bool movieBerry && movieBerry))
                    .ToList().Any(moonBerry =>
                        stats.Modes[0].Strawberries.Contains(new global::Celeste.EntityID(moonBerry.Level.Name, moonBerry.ID))
                    ) || stats.Modes[0]
                    .Strawberries.Contains(new global::Celeste.EntityID("f_old_mb_end", 2205))
                    || stats.Modes[0]
                    .Strawberries.Contains(new global::Celeste.EntityID("song6", 3450))
                    || stats.Modes[0]
                    .Strawberries.Contains(new global::Celeste.EntityID("BET-01", 5418));

                // HasAnyMoonberry latches on the first such find and is never cleared here, so
                // afterwards every eligible map shows a disk: "Disk" when its own moon berry is
                // collected, "DiskGhost" otherwise.
                if (movie && !PointsModule.SaveData.HasAnyMoonberry) {
                    PointsModule.SaveData.HasAnyMoonberry = true;
                }
                if (PointsModule.SaveData.HasAnyMoonberry) {
                    Image image9 = new Image(GFX.Game[$"objects/CC/Lobby/mapStats/{(movie ? "Disk" : "DiskGhost")}"]);
                    image9.Position = new Vector2(InnerDimensions.X + SidebarWidth - 17, InnerDimensions.Y + 79);
                    image9.Render();
                }

            }


            // The buttons are drawn last with the shifted rectangle, so they sit over the panel
            // and stats.
            foreach (Button button in Sidebuttons) {
                button.Render(innerDimensions);
            }
        }
    }
}
