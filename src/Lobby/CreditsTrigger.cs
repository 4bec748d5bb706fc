/*
 * Entering the trigger sets two session flags and adds a credits cutscene built from the player
 * and the level offset. Both flags are cleared when the trigger is removed and again when the
 * scene ends, so they hold only while the trigger exists.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Lobby {
    [Entities.CustomEntity("CrossoverCollab/CreditsTrigger")]
    public class CreditsTrigger : Trigger {
        private readonly Vector2 offset;
        public CreditsTrigger(EntityData data, Vector2 offset) : base(data, offset) {
            // The offset is kept only to hand to the cutscene on entry.
            this.offset = offset;
        }
        
        public override void OnEnter(Player player) {
            base.OnEnter(player);

            SceneAs<Level>().Session.SetFlag("credits_block");
            SceneAs<Level>().Session.SetFlag("creditsStyle");
            SceneAs<Level>().Add(new CreditsCutscene(player, offset));
        }

        public override void Removed(Scene scene) {
            SceneAs<Level>().Session.SetFlag("credits_block", false);
            SceneAs<Level>().Session.SetFlag("creditsStyle", false);
            base.Removed(scene);
        }

        public override void SceneEnd(Scene scene) {
            SceneAs<Level>().Session.SetFlag("credits_block", false);
            SceneAs<Level>().Session.SetFlag("creditsStyle", false);
            base.SceneEnd(scene);
        }
    }
}
