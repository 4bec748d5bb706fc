/*
 * Shows one credits entry whose text types itself out over half a second, can cycle its colour
 * through a rainbow, and spawns a separate picture entity when an image path is given. Each entity
 * tracks its own timer. Each removes itself once its position is no longer in the camera with a
 * 50-unit margin. The picture is tagged SubHUD and fades in over the same half-second the text
 * takes to appear.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Lobby {
    public class CreditsItem : Entity {
        private const float APPEAR = 0.5f;
        private const int RAINBOW_SPEED = 6;

        private readonly string name;
        private readonly string imgPath;
        private float timer;
        private string showText;
        private Color color;
        private Point pos;
        private readonly float scale;
        private readonly bool headlineFont;

        public CreditsItem(Vector2 position, string name, string imgPath, Color color, float scale, bool headlineFont, bool rainbow) : base(position) {
            this.name = name;
            this.color = color;
            // Text is drawn at this integer copy of the starting position, truncated toward zero.
            pos = new Point((int) position.X, (int) position.Y);
            this.scale = scale;
            this.headlineFont = headlineFont;

            if (rainbow)
                Add(new Coroutine(rainbowRoutine()));
            
            this.imgPath = imgPath;
            Depth = -1999890;
        }

        public override void Added(Scene scene) {
            base.Added(scene);

            // A null path means no picture is made; otherwise the path is appended to the credits
            // decal folder.
            if (imgPath != null)
                SceneAs<Level>().Add(new CreditsPfp(Position, GFX.Game["decals/CC/Lobby/Credits/" + imgPath]));
        }

        public override void Update() {
            base.Update();

            if (!SceneAs<Level>().IsInCamera(Position, 50)) {
                RemoveSelf();
                return;
            }

            timer += Engine.DeltaTime;

            // Example: a 10-character name at timer 0.25 gives 0.25 / 0.5 = 0.5, so 5 characters
            // show. From 0.5 seconds on, the clamp holds it at the full length.
            int subName = (int) (Calc.Clamp(timer / APPEAR, 0, 1) * name.Length);
            // The clamp keeps subName between 0 and name.Length, so the slice always stays in
            // range.
            showText = name[..subName];
        }

        public override void Render() {
            base.Render();

            // showText stays null until the first Update runs, so an early Render draws nothing
            // instead of failing.
            showText ??= "";
            
            if (headlineFont)
                Framework.Font2.Draw(Framework.PixelFont.Cleanup(Framework.Font2, showText), pos, color, scale: scale);
            else
                Framework.Font3.Draw(Framework.PixelFont.Cleanup(Framework.Font3, showText), pos, color, scale: scale);
        }
        
        /// <summary>
        /// Each phase moves 6 per frame from one channel into the next until the source channel
        /// reaches zero, and the clamps keep the byte casts in range. Example: from pure red (255,
        /// 0, 0) the first phase takes 43 frames, because 42 steps leave R at 3 and the 43rd clamps
        /// it to 0 while G clamps at 255.
        /// </summary>
        private IEnumerator rainbowRoutine() {
            while (true) {
                // red -> green
                while (color.R > 0) {
                    color.R = (byte) Calc.Clamp(color.R - RAINBOW_SPEED, 0, 255);
                    color.G = (byte) Calc.Clamp(color.G + RAINBOW_SPEED, 0, 255);

                    yield return null;
                }

                // green -> blue
                while (color.G > 0) {
                    color.G = (byte) Calc.Clamp(color.G - RAINBOW_SPEED, 0, 255);
                    color.B = (byte) Calc.Clamp(color.B + RAINBOW_SPEED, 0, 255);

                    yield return null;
                }

                // blue -> red
                while (color.B > 0) {
                    color.B = (byte) Calc.Clamp(color.B - RAINBOW_SPEED, 0, 255);
                    color.R = (byte) Calc.Clamp(color.R + RAINBOW_SPEED, 0, 255);

                    yield return null;
                }
            }
        }
    }
    
    public class CreditsPfp : Entity {
        private const float APPEAR = 0.5f;
        private readonly MTexture pfp;
        private float timer;
        public CreditsPfp(Vector2 position, MTexture texture) : base(position) {
            pfp = texture;
            Tag = TagsExt.SubHUD;
        }
        public override void Update() {
            base.Update();
            timer += Engine.DeltaTime;

            if (!SceneAs<Level>().IsInCamera(Position, 50))
                RemoveSelf();
        }

        public override void Render() {
            base.Render();
            Camera cam = SceneAs<Level>().Camera;
            // Subtracting the camera position makes the point camera-relative, then it is scaled
            // by 6 and shifted by (-2, -3) before scaling. Justifying at (1, 0) puts the picture's
            // right edge at that point.
            Vector2 show = 6 * (Position - cam.Position) + 6 * new Vector2(-2, -3);
            float alpha = Calc.Clamp(timer / APPEAR, 0, 1);
            pfp.DrawJustified(show, Vector2.UnitX, Color.White * alpha);
        }
    }
}
