/*
 * A talkable lobby object that switches the game's audio to the cafe mix snapshot and starts the
 * intro cutscene. The snapshot it holds is released when it is talked to again, when it is
 * removed, and when the scene ends.
 */
using Celeste;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Code.lobby
{
    [CustomEntity("CrossoverCollab/LobbyEntity")]
    [Tracked]
    public class LobbyEntity : Entity
    {
        private TalkComponent talker;

        /// <summary>
        /// Handle to the active audio snapshot; it stays null until the first interaction.
        /// </summary>
        public EventInstance computerSnapshot;


        public LobbyEntity(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            Collider = new Hitbox(16f, 28f, -8f, -14f);
            // The talk zone is 48 by 32 around the entity, and the player does not have to face
            // it.
            talker = new TalkComponent(new Rectangle(-24, -16, 48, 32), new Vector2(-0.5f, -20f), Interact);
            talker.PlayerMustBeFacing = false;
            Add(talker);
        }

        private void Interact(Player player)
        {
            // Releases any earlier snapshot first so repeated interactions do not stack snapshots.
            Audio.ReleaseSnapshot(computerSnapshot);
            computerSnapshot = Audio.CreateSnapshot("snapshot:/game_10_inside_cafe", start: true);
            Scene.Add(new Mod.CrossoverCollab.Lobby.CCIntroCutscene());
        }
        public override void Render()
        {
            base.Render();
        }

        public override void Update()
        {
            // Forces the prompt back on every frame, so anything that disabled or hid it is undone
            // before the component updates.
            talker.Enabled = true;
            talker.Visible = true;
            base.Update();
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            // Both Removed and SceneEnd release the snapshot so it does not outlive the entity.
            if (computerSnapshot != null)
            {
                Audio.ReleaseSnapshot(computerSnapshot);
            }
        }

        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            if (computerSnapshot != null)
            { 
                Audio.ReleaseSnapshot(computerSnapshot);
            }
        }
    }

}
