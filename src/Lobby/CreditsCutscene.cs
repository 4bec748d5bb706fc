/*
 * Plays a scrolling credits cutscene that spawns name entries beside the player as it moves down,
 * then ends either in the lobby or by completing the current area. OnBegin freezes the player in
 * the dummy state and starts creditsRoutine. That coroutine reveals sections in order: each
 * section has a headline, some hand-placed highlighted names, then the names from one of the
 * arrays, shown through add. Pacing is tied to how far the player's Y has grown since the last
 * snapshot, not to time. After the last section the routine fades in the formation backdrop,
 * clears the spawned items and calls EndCutscene, which runs OnEnd.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Lobby {
    /// <summary>
    /// The player drives all pacing and placement, and levelOffset fixes the horizontal position of
    /// the two text columns.
    /// </summary>
    public class CreditsCutscene(Player player, Vector2 levelOffset) : CutsceneEntity(true, false) {
        /// <summary>
        /// Only the X component is read, to centre the columns in creditsRoutine.
        /// </summary>
        private Vector2 offset = levelOffset;

        private readonly Color GOLD = Calc.HexToColor("ffaa1b");
        /// <summary>
        /// Has the same value as WHITE; entries that pass it also pass rainbow: true, so their look
        /// comes from that flag in CreditsItem.
        /// </summary>
        private readonly Color RAIN = Color.White;
        private readonly Color WHITE = Color.White;
        private readonly Color BLUE = Calc.HexToColor("8168d5");

        /// <summary>
        /// These delays are distances in pixels along Y, not frames or seconds, because every wait
        /// loop compares player.Y against a snapshot.
        /// </summary>
        private const int DELAY_TINY = 20;
        private const int DELAY_SUB = 32;
        private const int DELAY_BIG = 40;

        /// <summary>
        /// Compared with the session's area SID in OnEnd to choose between returning to the lobby
        /// and completing the area.
        /// </summary>
        private const string LOBBY_SID = "CrossoverCollab/0-Lobbies/0-Lobby";

        /// <summary>
        /// Each entry is a pair: the display name, then an image path or null. A null path makes
        /// add derive one from the name.
        /// </summary>
        private readonly string[][] MAPPERS = [
            ["GlimmerFox", null], ["Emberhollow", null], ["Rosalind", null], ["Tamsin_rk", "tamsin"],
            ["Corvane/Velmira", "velmira"], ["Thistlecap", null], ["tidyShelver", null], ["OwlAndIterator", null],
            ["mild mango", null], ["Quorvelle", null], ["RippleForge", null], ["Vondrakel", null],
            ["Milo Drashek", null], ["Creeeaky", null], ["Brindlewood", null], ["Pebbs", null], ["ivo", null],
            ["Brannox", null], ["Kelvaros", null], ["Solenne", "solennevarr"], ["jessamine", null], ["rolan58", null], ["bucket", null], ["TrifleElk", null]
        ];
        private readonly string[][] CODERS = [
            ["Starrrow", null], ["Solenne Varr", null], ["Plainly", null], ["Tirzah", null], ["novaflecta", null],
            ["OverWyvern", null], ["RikTripleAlt", null], ["mild mango", null], ["Wrenna", null], ["Zorrick", null]
        ];
        private readonly string[][] PLAYTESTERS = [
            ["Creeeaky", null], ["Kelvaros", null], ["Otter5kit", null], ["Sakuno", null], ["brelnq", null],
            ["Tovak", null], ["Velunor", null], ["Drumhallow", null], ["Pella", null], ["Marisol Brenvik", null],
            ["yrsa", null], ["Drovik7", null], ["Corinne", null], ["Starrrow", null], ["Fen", null],
            ["HitherMoth", null], ["Plainly", null], ["Parcelbox09", null], ["purrdelia", null], ["blimp gaming", null],
            ["kelvex", null], ["tidyShelver", null], ["OwlAndIterator", null], ["Qim", null],
            ["LaWraith", null], ["fault3o3", null], ["notdeimos", null], ["Kwibb", null], ["naminghardforme", null],
            ["GlimmerFox", null], ["dogheron", null], ["ladrobb", null], ["ivo", null],
            ["Vessin", null], ["Tobiah", null], ["Tidal", null], ["Bonk", null], ["Hoodaverr", null]
        ];
        private readonly string[][] ARTISTS = [
            ["TEO_", null], ["kit/monochora", "monochora"], ["Tamsin_rk", "tamsin"], ["Lumbrant", null],
            ["mild mango", null], ["Emberhollow", null], ["Corvane/Velmira", "velmira"], ["Kelvaros", null],
            ["Rosalind", null], ["Thistlecap", null], ["sleepyowl/Iris", "sleepyowl"], ["Pebbs", null],
            ["Parcelbox09", null], ["OverWyvern", null], ["Ultraglow", null], ["Milo Drashek", null], ["Ondo", null],
            ["Plainly", null], ["petalfoxtri", null], ["Starrrow", null], ["Volquena", null]
        ];
        private readonly string[][] EXTERNAL_ARTISTS = [
            ["Calamity Team", null], ["bfnx", null], ["olvenu", null], ["fernbarrow", null], ["VoltRX", null],
            ["Brunhelm", null], ["singdancebaron", null], ["ladderrung2down", null], ["Tallyx/Orvenqa", "tallyx"],
            ["dorpilo", null], ["Maravel", null], ["porkbadger", null], ["Letterchutebin", null],
            ["AStrongTurnip", null], ["buffled_", null], ["ChiefGravy", null], ["Kalmo", null], ["Vrtq", null], ["brumbles", null]
        ];
        private readonly string[][] MUSICIANS = [
            ["kemuritaro", null],["Pickled Trout", null],["Quillmark", null],["Marisol Brenvik", null],
            ["DREAMSETA", null],["vexlqlq07", null],["Ultraglow", null], ["Vondrakel", null]
        ];
        private readonly string[][] EXTERNAL_MUSICIANS = [
            ["Thomas K. Young", "dadish"], ["Valve", "portal"], ["Toby Fox", "tobyfox"], ["RobTop Games", "geometrydash"],
            ["Zeptolab", null], ["TMM43", null], ["F777", null], ["Meganeko", null], ["MDK", null], ["Dunderpatrullen", null],
            ["Alex Giudici", null], ["Vandoorea", null], ["Pascal Michael Stiefel", null], ["NoteBlock", null],
            ["Magnus Palsson", "magnuspalsson"], ["Re-Logic", "relogic"], ["Zeekerss", null], ["Simon Chylinski", null],
            ["OriginalKyle", null], ["ZUN", null], ["Thegur90", null], ["yumiphara", null], ["Julien Mier", null],
            ["Kikiyama", null], ["Valtteri Hanhijoki", null], ["Charles Deenen", null], ["DoDonPachi SaiDaiOuJou", "dodonpachi"],
            ["Cool&Create", "coolcreate"], ["Jonas Tyroller", null], ["Lena Raine", null]
        ];
        private readonly string[][] SPECIAL_THANKS = [
            ["Coyotl", null],
            ["BBB8262", null],
            ["Fizzle34", null],
            ["tollo", "tollovaara"],
            ["Belmuni", null],
            ["Trim", null],
            ["timmy tommy jimmy", null],
            ["Stoneworth", null],
            ["Vega", null],
            ["Tansbury", null],
            ["Movrenk", null],
            ["Ness", null],
            ["KoTheGamer", null]
        ];
        /// <summary>
        /// Here the second element is always set, so add never derives an image path for these
        /// rows.
        /// </summary>
        private readonly string[][] GAME_DEVELOPERS = [
            ["Dadish - Thomas K. Young", "dadish"],
            ["Portal - Valve", "portal"],
            ["Deltarune - Toby Fox", "deltarune"],
            ["Geometry Dash - RobTop Games", "geometrydash"],
            ["King Of Thieves - Zeptolab", "kingofthieves"],
            ["Super Paper Mario - Nintendo", "superpapermario"],
            ["A Hat In Time - Gears for Breakfast", "ahatintime"],
            ["Brutal Orchestra - Talia dMair, Nicolas Delgado", "brutalorchestra"],
            ["VVVVVV - Terry Cavanagh", "vvvvvv"],
            ["Terraria - Re-Logic", "terraria"],
            ["It Steals - Zeekerss", "itsteals"],
            ["Omori - OMOCAT", "omori"],
            ["Minecraft - Mojang Studios", "minecraft"],
            ["Earthblade - EXOK Games", "earthblade"],
            ["Subnautica - Unknown Worlds Entertainment", "subnautica"],
            ["Tetris - Alexey Pajitnov", "tetris"],
            ["Cat Bird - Raiyumi", "catbird"],
            ["Hollow Knight - Team Cherry", "hollowknight"],
            ["Yume Nikki - Kikiyama", "yumenikki"],
            ["The Treehouse Man - Hunchback Studio", "treehouseman"],
            ["Club Penguin - New Horizon, RocketSnail Games", "clubpenguin"],
            ["M.C. Kids - Virgin Interactive", "mckids"],
            ["Balloon Trip and Ice Climber - Nintendo", "iceclimbers"],
            ["Sonic - Sega", "sonic"],
            ["Undertale - Toby Fox", "undertale"],
            ["Cave Story - Pixel, Nicalis", "cavestory"],
            ["Pizza Tower - Tour De Pizza", "pizzatower"]
        ];

        private readonly Player player = player;

        /// <summary>
        /// Starting the coroutine and locking the state machine together means the routine runs
        /// while the player cannot leave the dummy state. OnEnd undoes the lock only on the lobby
        /// branch.
        /// </summary>
        public override void OnBegin(Level level) {
            Add(new Coroutine(creditsRoutine()));
            player.StateMachine.State = Player.StDummy;
            player.StateMachine.Locked = true;
            // Makes the camera keep following the player while it is in the dummy state, so newly
            // spawned items stay in view.
            player.ForceCameraUpdate = true;
        }

        /// <summary>
        /// Each "now = player.Y" followed by a while loop waits one frame at a time until the
        /// player has moved at least that many pixels in +Y, which is downward in Monocle's
        /// coordinates. If the player never moves down, the routine stalls at the first wait and
        /// never ends the cutscene.
        /// </summary>
        private IEnumerator creditsRoutine() {
            // With a zero offset, c is 120, so left is 40 and right is 200. Every entry uses one
            // of these two X values.
            float c = offset.X + 120f;
            float left = c - 80f;
            float right = c + 80f;
            
            add(left, BLUE, "ADMINS", null, image: false, scale: 2f, headlineFont: true);
            // Snapshot taken after the headline, so the next names appear DELAY_SUB (32) pixels
            // below it.
            float now = player.Y;

            while (player.Y - now < DELAY_SUB)
                yield return null;

            add(left, RAIN, "Quillmark", null, scale: 1f, rainbow: true);
            add(right, RAIN, "Brindlewood", null, scale: 1f, rainbow: true);
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, WHITE, "Tamsin_rk", "tamsin");
            add(right, WHITE, "Corvane/Velmira", "velmira");
            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            add(left, BLUE, "MAPPERS", null, image: false, scale: 2f, headlineFont: true);
            now = player.Y;

            while (player.Y - now < DELAY_SUB)
                yield return null;

            add(left, RAIN, "Quillmark", null, scale: 1f, rainbow: true);
            add(right, GOLD, "Drovik7");
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, GOLD, "Parcelbox09");
            add(right, GOLD, "Stonewhistle88");
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            // This single entry fills only the left slot, so the MAPPERS loop below starts with
            // isLeft false. Its first name goes to the right on the same row with no wait.
            add(left, GOLD, "Lumbrant");

            // Pairing rule used by every list loop: a wait of DELAY_TINY happens only before a
            // left-column entry, so each left/right pair shares a row. For example, starting false
            // gives names 1 right (no wait), 2 left (wait), 3 right, 4 left (wait), and so on.
            bool isLeft = false;
            foreach (string[] name in MAPPERS) {
                if (isLeft) {
                    now = player.Y;

                    while (player.Y - now < DELAY_TINY)
                        yield return null;
                }

                add(isLeft ? left : right, WHITE, name[0], name[1]);
                isLeft = !isLeft;
            }

            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            add(left, BLUE, "CODERS", null, image: false, scale: 2f, headlineFont: true);
            now = player.Y;

            while (player.Y - now < DELAY_SUB)
                yield return null;

            add(left, GOLD, "Brindlewood");
            add(right, GOLD, "Quillmark");
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, GOLD, "Kwibb");
            add(right, GOLD, "Parcelbox09");

            // The last hand-placed row was filled on both sides, so this loop starts on the left
            // and waits before its first name.
            isLeft = true;
            foreach (string[] name in CODERS) {
                if (isLeft) {
                    now = player.Y;

                    while (player.Y - now < DELAY_TINY)
                        yield return null;
                }

                add(isLeft ? left : right, WHITE, name[0], name[1]);
                isLeft = !isLeft;
            }

            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            add(left, BLUE, "PLAYTESTERS", null, image: false, scale: 2f, headlineFont: true);
            now = player.Y;

            while (player.Y - now < DELAY_SUB)
                yield return null;

            add(left, RAIN, "-Nullified-", null, scale: 1f, rainbow: true);
            add(right, GOLD, "Quillmark");
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, GOLD, "Brindlewood");
            add(right, GOLD, "Stonewhistle88");
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, GOLD, "Lumbrant");
            add(right, GOLD, "Hund2045");

            isLeft = true;
            foreach (string[] name in PLAYTESTERS) {
                if (isLeft) {
                    now = player.Y;

                    while (player.Y - now < DELAY_TINY)
                        yield return null;
                }

                add(isLeft ? left : right, WHITE, name[0], name[1]);
                isLeft = !isLeft;
            }

            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            add(left, BLUE, "ARTISTS", null, image: false, scale: 2f, headlineFont: true);
            now = player.Y;

            while (player.Y - now < DELAY_SUB)
                yield return null;

            add(left, RAIN, "Drovik7", null, scale: 1f, rainbow: true);
            add(right, GOLD, "Stonewhistle88");
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, GOLD, "Quillmark");
            add(right, GOLD, "Creeeaky");
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, GOLD, "Quorvelle");

            // Starts false because the preceding hand-placed name used only the left column.
            isLeft = false;
            foreach (string[] name in ARTISTS) {
                if (isLeft) {
                    now = player.Y;

                    while (player.Y - now < DELAY_TINY)
                        yield return null;
                }

                add(isLeft ? left : right, WHITE, name[0], name[1]);
                isLeft = !isLeft;
            }

            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            // Smaller subsection headline at scale 1 instead of 2.
            add(left, BLUE, "3D ARTISTS", null, image: false, scale: 1f, headlineFont: true);
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, WHITE, "Creeeaky");
            add(right, WHITE, "TEO_");
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;

            add(left, WHITE, "Brindlewood");
            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            // No snapshot or wait follows this headline, but the loop starts with isLeft true, so
            // its first iteration supplies the DELAY_TINY gap.
            add(left, BLUE, "EXTERNAL ARTISTS", null, image: false, scale: 1f, headlineFont: true);

            isLeft = true;
            foreach (string[] name in EXTERNAL_ARTISTS) {
                if (isLeft) {
                    now = player.Y;

                    while (player.Y - now < DELAY_TINY)
                        yield return null;
                }

                add(isLeft ? left : right, WHITE, name[0], name[1]);
                isLeft = !isLeft;
            }

            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            add(left, BLUE, "MUSICIANS", null, image: false, scale: 2f, headlineFont: true);
            now = player.Y;

            while (player.Y - now < DELAY_SUB)
                yield return null;

            add(left, GOLD, "sleepyowl/Iris", "sleepyowl");

            // The single hand-placed name above took the left slot, so the first musician fills
            // the right slot of that row.
            isLeft = false;
            foreach (string[] name in MUSICIANS) {
                if (isLeft) {
                    now = player.Y;

                    while (player.Y - now < DELAY_TINY)
                        yield return null;
                }

                add(isLeft ? left : right, WHITE, name[0], name[1]);
                isLeft = !isLeft;
            }

            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            add(left, BLUE, "EXTERNAL MUSICIANS", null, image: false, scale: 1f, headlineFont: true);

            isLeft = true;
            foreach (string[] name in EXTERNAL_MUSICIANS) {
                if (isLeft) {
                    now = player.Y;

                    while (player.Y - now < DELAY_TINY)
                        yield return null;
                }

                add(isLeft ? left : right, WHITE, name[0], name[1]);
                isLeft = !isLeft;
            }

            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            add(left, BLUE, "SPECIAL THANKS", null, image: false, scale: 2f, headlineFont: true);
            now = player.Y;

            // An extra DELAY_TINY wait here, plus the one the loop makes before its first left
            // entry, puts two tiny gaps between the headline and the first name.
            while (player.Y - now < DELAY_TINY)
                yield return null;
            
            isLeft = true;
            foreach (string[] name in SPECIAL_THANKS) {
                if (isLeft) {
                    now = player.Y;

                    while (player.Y - now < DELAY_TINY)
                        yield return null;
                }

                add(isLeft ? left : right, WHITE, name[0], name[1]);
                isLeft = !isLeft;
            }

            now = player.Y;

            while (player.Y - now < DELAY_BIG)
                yield return null;

            add(left, BLUE, "GAME DEVELOPERS", null, image: false, scale: 2f, headlineFont: true);
            now = player.Y;

            while (player.Y - now < DELAY_TINY)
                yield return null;
            
            // Single-column list: every row waits DELAY_TINY and is placed on the left, because
            // each title string is long.
            foreach (string[] name in GAME_DEVELOPERS) {
                now = player.Y;

                while (player.Y - now < DELAY_TINY)
                    yield return null;
                
                add(left, WHITE, name[0], name[1]);
            }

            now = player.Y;

            // Three times DELAY_BIG, so 120 pixels of descent pass before the final message
            // appears.
            while (player.Y - now < DELAY_BIG * 3)
                yield return null;

            add(left, RAIN, "THANKS FOR PLAYING", null, image: false, scale: 2f, headlineFont: true, rainbow: true);

            // In a Monocle coroutine, yielding a float waits that many seconds, so the final
            // message stays alone for seven seconds.
            yield return 7f;

            // The backdrop must be displayed before the fade loop, or the alpha changes would not
            // show.
            SceneAs<Level>().FormationBackdrop.Display = true;
            float t = 0f;

            // The backdrop fades in linearly over three seconds of DeltaTime. For example, after
            // 1.5 seconds alpha is 0.5.
            while (t < 3f) {
                t += Engine.DeltaTime;
                SceneAs<Level>().FormationBackdrop.Alpha = t / 3f;

                yield return null;
            }

            // The loop can end with t a little past 3, so alpha is set to exactly 1 instead of
            // relying on the last step.
            SceneAs<Level>().FormationBackdrop.Alpha = 1f;
            // Removes every CreditsItem in the level, including any not spawned by this cutscene,
            // once the backdrop fully covers them.
            SceneAs<Level>().Entities.FindAll<CreditsItem>().ForEach(e => e.RemoveSelf());

            yield return 0.5f;

            EndCutscene(Level);
        }

        /// <summary>
        /// Runs after EndCutscene. In the lobby the player gets control back and is placed at a
        /// fixed position with the backdrop hidden. In any other area the backdrop stays up and the
        /// area is marked complete, with its heart gem registered first.
        /// </summary>
        public override void OnEnd(Level level) {
            if (LOBBY_SID.Equals(level.Session.Area.SID)) {
                player.StateMachine.Locked = false;
                player.StateMachine.State = Player.StNormal;
                // These are absolute coordinates, not adjusted by the level offset held in the
                // offset field.
                player.Position = new Vector2(118, 160);
                level.FormationBackdrop.Display = false;
            }
            else {
                // The heart gem is registered before the area-complete calls, so the completion
                // logic already sees it.
                SaveData.Instance.RegisterHeartGem(level.Session.Area);
                level.RegisterAreaComplete();
                level.CompleteArea(false, true, false);
            }
        }

        /// <summary>
        /// Spawns one credit entry at the given column and the player's current Y, so entries
        /// appear level with the player, not at a fixed height.
        /// </summary>
        private void add(float posX, Color color, string name, string imgPath = null, bool image = true,
            float scale = 1, bool headlineFont = false, bool rainbow = false) {
            
            // Without an explicit path, the image key is the name lowercased with spaces removed.
            // For example, "Some Name" becomes "somename". Headlines pass image: false, so their
            // path stays null.
            if (image && imgPath == null)
                imgPath = name.ToLower().Replace(" ", "");
            
            SceneAs<Level>().Add(new CreditsItem(new Vector2(posX, player.Y), name, imgPath, color, scale, headlineFont, rainbow));
        }
    }
}
