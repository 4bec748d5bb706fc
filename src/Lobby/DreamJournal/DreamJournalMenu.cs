/*
 * A full-screen HUD grid of journal pages that fades in, lets the player move a cursor with the
 * menu directions, and then either opens an unlocked page or backs out. For its first fadeDuration
 * seconds, Update only advances the fade and ignores input. After that it moves selectionIndex
 * within the columns-by-rows grid, and on confirm or cancel it removes the entity and reports
 * through OnSelect or OnCancel. Render draws every cell from the same fields, scales all colours
 * by fadeAlpha, and shows a dialog hint chosen for the selected page.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;

namespace Celeste.Mod.CrossoverCollab.Lobby.DreamJournal {
    [CustomEntity("CrossoverCollab/DreamJournalMenu")]
    [Tracked(false)]
    public class DreamJournalMenu : Entity {
        /// <summary>
        /// Indexed by page number up to columns * rows - 1 with no bounds check, so it must hold at
        /// least that many entries; levelNames has the same requirement.
        /// </summary>
        private readonly bool[] unlocked;
        private readonly string[] levelNames;

        /// <summary>
        /// Display labels by page index; pages past the end of this list, or with an empty name,
        /// show their 1-based number instead.
        /// </summary>
        private readonly string[] customPageNames = { "IntroPage", "Omori", "Brutal Orchestra", "Brutal Orchestra +", "Minecraft", "Minecraft +",
"Catbird", "Catbird +", "Dadish", "Earthblade", "Subnautica (Int)", "Tetris", "Portal", "A Hat in Time", "A Hat in Time +", "Geometry Dash", "Subnautica (Gm)", "Deltarune", "Deltarune +", "Hollow Knight",
"Hollow Knight +", "It Steals", "Super Paper Mario", "King of Thieves", "King of Thieves +", "Terraria", "VVVVVV", "VVVVVV +", "Pointside", "Secret" };

        private int selectionIndex;
        private int columns;
        private int rows;
        /// <summary>
        /// Grid capacity, columns * rows; both navigation and the render loop stay below it.
        /// </summary>
        private int TotalPages;
        private int cellWidth;
        private int cellHeight;
        private int cellHorizontalDistance;
        private int cellVerticalDistance;
        private float xOffset;
        private float yOffset;

        private Color unlockedColor;
        private Color screenBgColor;
        private Color cellBgColor;
        private Color selectedColor;

        /// <summary>
        /// Fade state: fadeTimer counts seconds of updates, fadeAlpha maps it onto 0..1, and
        /// inputEnabled flips once the fade has finished.
        /// </summary>
        private float fadeTimer = 0f;
        /// <summary>
        /// The initializer is only a default; the constructor overwrites it with the duration
        /// passed in.
        /// </summary>
        private readonly float fadeDuration = 0.1f;
        private float fadeAlpha = 0f;
        private bool inputEnabled = false;

        public Action<int> OnSelect;
        public Action OnCancel;

        public DreamJournalMenu(bool[] unlockedPages, string[] levelNames, int columns, int rows,
                                int cellWidth, int cellHeight, int cellHorizontalDistance, int cellVerticalDistance,
                                Color unlockedColor, float xOffset, float yOffset, float fadeDuration,
                                Color screenBgColor, Color cellBgColor, Color selectedColor) {
            // Renders in the HUD layer rather than with the level.
            Tag = Tags.HUD;

            this.unlocked = unlockedPages;
            this.levelNames = levelNames;

            this.columns = columns;
            this.rows = rows;
            TotalPages = columns * rows;

            this.cellWidth = cellWidth;
            this.cellHeight = cellHeight;
            this.cellHorizontalDistance = cellHorizontalDistance;
            this.cellVerticalDistance = cellVerticalDistance;

            this.unlockedColor = unlockedColor;
            this.xOffset = xOffset;
            this.yOffset = yOffset;

            this.fadeDuration = fadeDuration;

            this.screenBgColor = screenBgColor;
            this.cellBgColor = cellBgColor;
            this.selectedColor = selectedColor;
        }

        public override void Update() {
            base.Update();

            // No input is read during the fade; once fadeTimer reaches fadeDuration, the menu
            // snaps to full opacity and starts taking input on the next frame.
            if (!inputEnabled) {
                fadeTimer += Engine.DeltaTime;
                fadeAlpha = Calc.ClampedMap(fadeTimer, 0f, fadeDuration, 0f, 1f);
                if (fadeTimer >= fadeDuration) {
                    inputEnabled = true;
                    fadeAlpha = 1f;
                }
                return;
            }

            // Cancel calls OnCancel first and then removes the menu; confirm below uses the
            // opposite order.
            if (Input.MenuCancel.Pressed) {
                Audio.Play("event:/CC/CC_Lobby/Book_Close");
                OnCancel?.Invoke();
                RemoveSelf();
                return;
            }

            // Only one direction is handled per frame, and each move is blocked at the grid edge
            // instead of wrapping. Example with 6 columns and 30 pages: from index 7, left gives
            // 6, right 8, up 1 and down 13; from index 0, left does nothing because 0 % 6 is 0.
            if (Input.MenuLeft.Pressed && selectionIndex % columns > 0) {
                selectionIndex--;
                Audio.Play("event:/CC/CC_Lobby/Rollover_down");
            } else if (Input.MenuRight.Pressed && selectionIndex % columns < (columns - 1)) {
                selectionIndex++;
                Audio.Play("event:/CC/CC_Lobby/Rollover_up");
            } else if (Input.MenuUp.Pressed && selectionIndex >= columns) {
                selectionIndex -= columns;
                Audio.Play("event:/CC/CC_Lobby/Rollover_up");
            } else if (Input.MenuDown.Pressed && selectionIndex + columns < TotalPages) {
                selectionIndex += columns;
                Audio.Play("event:/CC/CC_Lobby/Rollover_down");
            }

            // Confirm is checked after movement in the same frame, so it acts on the
            // already-updated index; a locked page only plays the invalid sound and leaves the
            // menu open.
            if (Input.MenuConfirm.Pressed) {
                if (unlocked[selectionIndex]) {
                    RemoveSelf();
                    OnSelect?.Invoke(selectionIndex);
                } else {
                    Audio.Play("event:/ui/main/button_invalid");
                }
            }
        }

        public override void Render() {
            Draw.Rect(0f, 0f, Engine.Width + 1, Engine.Height + 1, screenBgColor * fadeAlpha);

            // Span from the left edge of the first cell to the right edge of the last. For
            // example, cellWidth 200, spacing 220 and 6 columns give 200 + 5 * 220 = 1300, which
            // on a 1920-wide screen puts the grid at x = 310 before xOffset.
            int totalWidth = cellWidth + (columns - 1) * cellHorizontalDistance;
            int totalHeight = cellHeight + (rows - 1) * cellVerticalDistance;

            Vector2 gridOrigin = new Vector2(
                (Engine.Width - totalWidth) / 2f + xOffset,
                (Engine.Height - totalHeight) / 2f + yOffset
            );

            for (int i = 0; i < TotalPages; i++) {
                int row = i / columns;
                int col = i % columns;

                Vector2 pos = gridOrigin + new Vector2(col * cellHorizontalDistance, row * cellVerticalDistance);
                bool isSelected = i == selectionIndex;

                // The cell is drawn 2 pixels up and left of pos, and the unlocked fill at pos is 4
                // pixels smaller, leaving a 2-pixel band of the cell colour around it.
                Draw.Rect(pos.X - 2, pos.Y - 2, cellWidth, cellHeight, (isSelected ? selectedColor : cellBgColor) * fadeAlpha);
                Draw.HollowRect(pos.X - 2, pos.Y - 2, cellWidth, cellHeight, Color.Black * fadeAlpha);

                if (unlocked[i]) {
                    Draw.Rect(pos.X, pos.Y, cellWidth - 4, cellHeight - 4, unlockedColor * fadeAlpha);
                    ActiveFont.DrawOutline((i < customPageNames.Length && !string.IsNullOrEmpty(customPageNames[i]) ? customPageNames[i] : $"{(i + 1)}"), pos + new Vector2(cellWidth / 2, cellHeight / 2), new Vector2(0.5f, 0.5f), Vector2.One * 0.4f,  Color.Black * fadeAlpha, 2f, Color.White * fadeAlpha);
                } else {
                    ActiveFont.DrawOutline("?", pos + new Vector2(cellWidth / 2 - 2, cellHeight / 2 - 2), new Vector2(0.5f, 0.5f), Vector2.One * 0.75f, Color.Black * fadeAlpha, 2f, Color.White * fadeAlpha);
                }
            }

            string hint = Dialog.Get("CC_Lobby_DreamJournal_Locked");

            // A locked page shows a level-specific hint if the dialog has one, otherwise the
            // generic locked text; an unlocked page shows the instructions.
            if (!unlocked[selectionIndex]) {
                // The key is built from the page's level name, so a page gets its own hint only if
                // a matching dialog entry exists.
                string key = $"CC_Lobby_DreamJournal_{levelNames[selectionIndex]}_hint";
                if (Dialog.Has(key))
                    hint = Dialog.Get(key);
            } else {
                hint = Dialog.Get("CC_Lobby_DreamJournal_Instructions");
            }

            ActiveFont.DrawOutline(hint,
                new Vector2(Engine.Width / 2, Engine.Height - 60), new Vector2(0.5f, 0.5f),
                Vector2.One, Color.White * fadeAlpha, 2f, Color.Black * fadeAlpha);
        }
    }
}
