/*
 * Lets the player open a grid of pages from a talkable map entity. Interacting plays a sound and
 * adds a DreamJournal cutscene that carries the entity's layout and color settings. The cutscene
 * puts the player in the dummy state, builds an unlock array from session heart flags and passes
 * it to a DreamJournalMenu, whose select and cancel callbacks start further coroutines on the
 * cutscene. Selecting a cell shows a MemoPage image that eases in, waits for input and eases out;
 * Routine then runs again and adds a new menu. Cancelling or skipping frees the player, sets the
 * memo_read flag and removes any memo still present.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.CrossoverCollab.Lobby.DreamJournal
{
    [CustomEntity("CrossoverCollab/DreamJournalEntity")]
    public class DreamJournalEntity : Entity
    {
        /// <summary>
        /// Kept so Update can re-enable and reshow the talk prompt every frame.
        /// </summary>
        private TalkComponent talker;
        private int columns;
        private int rows;
        private int cellWidth;
        private int cellHeight;
        private int cellHorizontalDistance;
        private int cellVerticalDistance;
        private Color unlockedColor;
        private float xOffset;
        private float yOffset;
        private float fadeDuration;
        private Color screenBgColor;
        private Color cellBgColor;
        private Color selectedColor;

        public DreamJournalEntity(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            // A 16 by 16 box centered on the entity's position.
            Collider = new Hitbox(16f, 16f, -8f, -8f);
            
            // The talk zone spans x -16 to 16 and y -24 to 8 around the entity, with the prompt 12
            // pixels above it. PlayerMustBeFacing = false allows interaction whichever way the
            // player faces.
            Add(talker = new TalkComponent(
                new Rectangle(-16, -24, 32, 32),
                new Vector2(0f, -12f),
                Interact)
            { PlayerMustBeFacing = false });

            columns = data.Int("columns", 8);
            rows = data.Int("rows", 4);

            cellWidth = data.Int("cellWidth", 60);
            cellHeight = data.Int("cellHeight", 52);
            // The stored value is the map's gap plus the cell size. With the defaults, 40 + 60 =
            // 100 pixels separate the left edges of neighboring columns.
            cellHorizontalDistance = data.Int("cellHorizontalDistance", 40) + cellWidth;
            // With the defaults, 8 + 52 = 60 pixels separate the top edges of neighboring rows.
            cellVerticalDistance = data.Int("cellVerticalDistance", 8) + cellHeight;
            // A missing key passes null along with the fallback color. FromNonPremultiplied
            // multiplies the RGB values by the alpha, here 102 of 255.
            unlockedColor = CrossoverCollabUtils.ParseHexColor((data.Values.TryGetValue("unlockedColor", out object UC) ? UC.ToString() : null), Color.FromNonPremultiplied(148, 112, 219, 102));
            
            xOffset = data.Float("xOffset", 0f);
            yOffset = data.Float("yOffset", 0f);
            fadeDuration = data.Float("fadeDuration", 0.1f);
            screenBgColor = CrossoverCollabUtils.ParseHexColor((data.Values.TryGetValue("screenBgColor", out object SBC) ? SBC.ToString() : null), Color.FromNonPremultiplied(0, 0, 0, 128));
            cellBgColor = CrossoverCollabUtils.ParseHexColor((data.Values.TryGetValue("cellBgColor", out object CBC) ? CBC.ToString() : null), Color.FromNonPremultiplied(0, 0, 0, 102));
            selectedColor = CrossoverCollabUtils.ParseHexColor((data.Values.TryGetValue("selectedColor", out object RC) ? RC.ToString() : null), Color.FromNonPremultiplied(255, 255, 255, 255));
        }

        /// <summary>
        /// Each interaction adds a new cutscene. The ints, floats and Colors are value types, so
        /// the cutscene gets its own copies.
        /// </summary>
        private void Interact(Player player)
        {
            Audio.Play("event:/CC/CC_Lobby/Book_Open");
            Scene.Add(new DreamJournal(player, columns, rows, cellWidth, cellHeight,
                cellHorizontalDistance, cellVerticalDistance, unlockedColor,
                xOffset, yOffset, fadeDuration,  screenBgColor, cellBgColor, selectedColor));
        }

        public override void Render()
        {
            base.Render();
        }

        public override void Update()
        {
            // These are set on every frame, so anything that disables or hides the prompt is
            // undone on the next update.
            talker.Enabled = true;
            talker.Visible = true;
            base.Update();
        }
    }
    
    /// <summary>
    /// The cutscene behind the journal. It locks the player, rebuilds the menu after each page and
    /// restores the player when it ends.
    /// </summary>
    [CustomEvent("CrossoverCollab/DreamJournal")]
    class DreamJournal : CutsceneEntity
    {
        /// <summary>
        /// The order defines the grid. Index 0 is always unlocked, and the last entry unlocks only
        /// when every entry between them is unlocked. Each other entry needs the session flag name
        /// + "_heart". A name ending in _Alt uses the map of the same name without that suffix.
        /// </summary>
        public string[] levelNames = new[]
        {
            "IntroPage", "lorsator", "Brutal_Orchestra", "Brutal_Orchestra_Alt", "CatAndComparator", "CatAndComparator_Alt", 
            "Catbird", "Catbird_Alt", "Dadish", "earthblade", "Echo", "evaCelestris", "evaPortal",
            "Ralnotro", "Ralnotro_Alt", "GeometryDash", "Ghajestis", "Inferno_", "Inferno__Alt",
            "Knight", "Knight_Alt", "LastLocationUnknown", "lannemex", "QueenOfThievesNew", 
            "QueenOfThievesNew_Alt", "Terraria", "vvvvvv", "vvvvvv_Alt", "pointside", "Secret"
        };

        private int columns;
        private int rows;
        private int cellWidth;
        private int cellHeight;
        private int cellHorizontalDistance;
        private int cellVerticalDistance;
        private Color unlockedColor;
        private Color screenBgColor;
        private Color cellBgColor;
        private Color selectedColor;
        private float xOffset;
        private float yOffset;
        private float fadeDuration;
        private MemoPage memo;
        private Player player;

        public DreamJournal(Player player, int columns, int rows, 
            int cellWidth, int cellHeight, int cellHorizontalDistance, 
            int cellVerticalDistance, Color unlockedColor,
            float xOffset, float yOffset, float fadeDuration,  
            Color screenBgColor, Color cellBgColor, Color selectedColor)
            : base(restoreTime: true, fadeInOnSkip: false)
        {
            this.player = player;
            this.columns = columns;
            this.rows = rows;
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

        public override void OnBegin(Level level)
        {
            // Without stats for this level set, no coroutine starts and the player is never
            // locked.
            if (SaveData.Instance.GetLevelSetStatsFor("CrossoverCollab/1-Submissions") != null)
            {
                base.Add(new Coroutine(Routine(), true));
            }
        }

        private IEnumerator Routine()
        {
            // The dummy state together with Locked keeps the player still until CloseJournal or
            // OnEnd restores StNormal.
            player.StateMachine.State = Player.StDummy;
            player.StateMachine.Locked = true;

            bool[] unlockStates = new bool[levelNames.Length];
            int lastIndex = levelNames.Length - 1;

            for (int i = 0; i < levelNames.Length; i++)
            {
                string flagName = levelNames[i] + "_heart";
                // When i == 0 the condition short-circuits, so the first page is unlocked without
                // any flag.
                if (i == 0 || SceneAs<Level>().Session.GetFlag(flagName))
                {
                    unlockStates[i] = true;
                }
            }

            bool allUnlocked = true;
            // Only indices 1 through lastIndex - 1 are checked: the first is already true and the
            // last is the one being decided. With 30 names, entries 1 to 28 must all be set for
            // entry 29 to unlock.
            for (int i = 1; i < lastIndex; i++)
            {
                if (!unlockStates[i])
                {
                    allUnlocked = false;
                    break;
                }
            }
            if (allUnlocked)
            {
                unlockStates[lastIndex] = true;
            }

            DreamJournalMenu entity = new(unlockStates, levelNames,
                columns, rows, cellWidth, cellHeight, cellHorizontalDistance, cellVerticalDistance, 
                unlockedColor, xOffset, yOffset, fadeDuration,  
                screenBgColor, cellBgColor, selectedColor);

            Scene.Add(entity);

            // The callbacks are set after the menu is added. Each one starts a coroutine on the
            // cutscene instead of doing the work inside the callback.
            entity.OnSelect = index => 
            {
                base.Add(new Coroutine(this.ShowMemoPage(index), true));
            };

            entity.OnCancel = () => 
            {
                base.Add(new Coroutine(this.CloseJournal(), true));
            };

            // Routine itself finishes after one frame. The cutscene stays alive until CloseJournal
            // or a skip ends it.
            yield return null;
        }

        private IEnumerator ShowMemoPage(int index)
        {
            string levelName = levelNames[index];
            // The 4-character _Alt suffix is removed for the map path, while the full name still
            // picks the texture. For example, Knight_Alt uses the map .../Knight and the texture
            // Knight_Alt.png.
            string baseLevelName = levelName.EndsWith("_Alt") ? levelName.Substring(0, levelName.Length - 4) : levelName;

            memo = new MemoPage("CrossoverCollab/1-Submissions/" + baseLevelName, levelName);
            Scene.Add(memo);

            // The three phases run in order. EaseOut removes the entity, and memo is cleared
            // afterward so OnEnd and CloseJournal find nothing left to remove.
            yield return memo.EaseIn();
            yield return memo.Wait();
            yield return memo.EaseOut();
            memo = null;

            yield return null;
            // Restarting Routine recomputes the unlock states and adds a fresh menu.
            base.Add(new Coroutine(Routine(), true));
        }

        public override void OnEnd(Level level)
        {
            if (WasSkipped)
            {
                // A skip ends the cutscene without going through the cancel callback, so any open
                // menu is found through the tracker and removed here.
                level.Tracker.GetEntity<DreamJournalMenu>()?.RemoveSelf();
            }
            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;
            level.Session.SetFlag("memo_read", true);
            memo?.RemoveSelf();
        }

        private IEnumerator CloseJournal()
        {
            // In a Monocle coroutine, yielding a float waits that many seconds. After this wait
            // the player is freed and EndCutscene runs OnEnd, which repeats the unlock and flag
            // steps.
            yield return 0.02f;
            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;
            memo?.RemoveSelf();
            SceneAs<Level>().Session.SetFlag("memo_read", true);
            base.EndCutscene(Level, true);
        }

        /// <summary>
        /// A HUD entity that draws one PNG into a 912 by 1352 render target in its before-render
        /// hook. It then draws that target, rotated and faded, with its top-center at Position.
        /// </summary>
        private class MemoPage : Entity
        {
            private const float PaperScale = 1f;
            private VirtualTexture virtualTexture;
            private MTexture paper;
            private VirtualRenderTarget target;
            private float alpha = 1f;
            private float rotation;
            private float timer;
            private float scale = 1f;
            private bool easingOut;

            public MemoPage(string level, string textureName)
            {
                Tag = Tags.HUD;
                // The texture is loaded from
                // Graphics/Atlases/Memo/CC/Lobby/DreamJournal/<textureName>.png.
                string texturePath = Path.Combine("Graphics", "Atlases", "Memo", "CC", "Lobby", "DreamJournal", textureName + ".png");
                virtualTexture = VirtualContent.CreateTexture(texturePath);
                paper = new MTexture(virtualTexture);
                
                Add(new BeforeRenderHook(BeforeRender));
            }
            public IEnumerator EaseIn()
            {
                Audio.Play("event:/game/03_resort/memo_in");
                // The page starts 100 pixels below the bottom edge and rises to 420 pixels above
                // the vertical center. Because the draw origin is the page's top-center, this x
                // value centers the page horizontally.
                Vector2 from = new Vector2(Engine.Width / 2, Engine.Height + 100);
                Vector2 to = new Vector2(Engine.Width / 2, Engine.Height / 2 - 420);
                float rFrom = -0.1f;
                float rTo = 0.05f;
                // p advances by frame time, so the ease takes about one second. Alpha and rotation
                // follow the same CubeOut curve, with rotation going from -0.1 to 0.05 radians.
                for (float p = 0f; p < 1f; p += Engine.DeltaTime)
                {
                    Position = from + (to - from) * Ease.CubeOut(p);
                    alpha = Ease.CubeOut(p);
                    rotation = rFrom + (rTo - rFrom) * Ease.CubeOut(p);
                    yield return null;
                }
            }

            /// <summary>
            /// Returns on the first frame that cancel or confirm is pressed. Until then, up and
            /// down switch between two scroll positions: index 0 keeps the starting height and
            /// index 1 raises the page by 400 pixels.
            /// </summary>
            public IEnumerator Wait()
            {
                float start = this.Position.Y;
                int index = 0;

                while (!Input.MenuCancel.Pressed && !Input.MenuConfirm.Pressed)
                {
                    var at = start - index * 400f;
                    // This smoothing does not depend on frame rate. Each frame closes the fraction
                    // 1 - 0.01^dt of the remaining gap, so 99% of the distance is covered per
                    // second. At dt = 1/60 that is about 7.4% per frame.
                    Position.Y += (at - Position.Y) * (1f - (float)Math.Pow(0.01f, Engine.DeltaTime));
                    if (Input.MenuUp.Pressed && index > 0)
                    {
                        index--;
                    }
                    else if (index < 1)
                    {
                        // Down counts only on its first press, not while the key repeats.
                        if ((Input.MenuDown.Pressed && !Input.MenuDown.Repeating) || Input.MenuConfirm.Pressed)
                        {
                            index++;
                        }
                        else if (Input.MenuConfirm.Pressed)
                        {
                            break;
                        }
                    }
                    yield return null;
                }

                Audio.Play("event:/ui/main/button_lowkey");
                yield break;
            }
            public IEnumerator EaseOut()
            {
                Audio.Play("event:/game/03_resort/memo_out");
                easingOut = true;
                Vector2 from = Position;
                // The target y is -target.Height, one page height above the top edge. The draw
                // origin is the page's top, so the whole page ends up off screen.
                Vector2 to = new Vector2(Engine.Width / 2, -target.Height);
                float rFrom = rotation;
                float rTo = rotation + 0.1f;
                // This runs 1.5 times faster than EaseIn, about 0.67 s, on a CubeIn curve. Alpha
                // fades toward 0 and rotation turns a further 0.1 radians.
                for (float p = 0f; p < 1f; p += Engine.DeltaTime * 1.5f)
                {
                    Position = from + (to - from) * Ease.CubeIn(p);
                    alpha = 1f - Ease.CubeIn(p);
                    rotation = rFrom + (rTo - rFrom) * Ease.CubeIn(p);
                    yield return null;
                }
                // Removing the entity triggers Removed, which disposes the texture and the target.
                RemoveSelf();
            }

            public void BeforeRender()
            {
                // The target is created on the first before-render pass and reused after that.
                // Removed or SceneEnd disposes it.
                if (target == null)
                {
                    target = VirtualContent.CreateRenderTarget("Dreamjournal", 912, 1352, false, true);
                }

                Engine.Graphics.GraphicsDevice.SetRenderTarget((RenderTarget2D)target);
                // Clearing to transparent first keeps the PNG's transparent areas see-through once
                // the target is drawn on the HUD.
                Engine.Graphics.GraphicsDevice.Clear(Color.Transparent);

                Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

                // The paper is drawn unscaled at the target's origin.
                paper.Draw(Vector2.Zero, Vector2.Zero, Color.White, 1f);

                Draw.SpriteBatch.End();
            }

            public override void Removed(Scene scene)
            {
                // Both cleanup paths dispose each resource and set it to null, so whichever runs
                // second finds only nulls.
                virtualTexture?.Dispose();
                virtualTexture = null;
                target?.Dispose();
                target = null;
                base.Removed(scene);
            }
            public override void SceneEnd(Scene scene)
            {
                virtualTexture?.Dispose();
                virtualTexture = null;
                target?.Dispose();
                target = null;
                base.SceneEnd(scene);
            }

            public override void Update()
            {
                timer += Engine.DeltaTime;
                base.Update();
            }

            public override void Render()
            {
                // Nothing is drawn while the level is frozen or paused, while a retry corpse
                // exists, or while a cutscene is being skipped.
                if (Scene is Level level && (level.FrozenOrPaused || level.RetryPlayerCorpse != null || level.SkippingCutscene))
                {
                    return;
                }

                if (target != null)
                {
                    // The origin is the top-center of the target, so Position marks the page's
                    // top-center and rotation pivots there.
                    Draw.SpriteBatch.Draw(target, Position, target.Bounds, Color.White * alpha, rotation, new Vector2(target.Width, 0f) / 2f, scale, SpriteEffects.None, 0f);

                    if (!easingOut)
                    {
                        // The button prompt sits 40 pixels right of the page's right edge, level
                        // with its bottom, ignoring rotation. It drops 6 pixels during the first
                        // quarter of each second of timer. It is hidden once EaseOut starts.
                        GFX.Gui["textboxbutton"].DrawCentered(Position + new Vector2(target.Width / 2 + 40, target.Height + ((timer % 1 < 0.25f) ? 6 : 0)));
                    }
                }
            }
        }
    }
}
