/*
 * Copies a named flag from the points module's save data into the current level session when the
 * entity is added to a scene, so the session flag matches the saved value.
 */
using Celeste.Mod;
using Celeste.Mod.CrossoverCollab;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.CrossoverCollab.lobby

{
    [CustomEntity("CrossoverCollab/LobbyFlagToNormalFlagController")]
    public class LobbyFlagToNormalFlagController : Entity
    {
        public string lobbyFlag;

        public LobbyFlagToNormalFlagController(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            lobbyFlag = data.Attr("lobbyFlag");
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            Session session = SceneAs<Level>().Session;
            // Runs on every add, so re-entering the room overwrites the session flag with the
            // saved value, setting it to false if the save says false.
            session.SetFlag(lobbyFlag, Code.PointsStuff.PointsModule.SaveData.IsFlagTrue(lobbyFlag));
        }
    }
}
