/*
 * Opening this app immediately takes the player off the lobby computer and back into normal play
 * with the credits style flag set. All of this work runs in the constructor, and it ends by
 * removing the lobby itself.
 */
using Celeste.Mod.CrossoverCollab.Code.lobby;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps
{
    public class CreditsAction : LobbyApp
    {
        public CreditsAction(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions)
        {
            var l = lobby.SceneAs<Level>();
            // Releases the audio snapshot held by the lobby entity.
            Audio.ReleaseSnapshot(l.Tracker.GetEntity<LobbyEntity>().computerSnapshot);
            l.Tracker.GetEntity<Player>().StateMachine.Locked = false;
            l.Tracker.GetEntity<Player>().StateMachine.State = Player.StNormal;
            CrossoverCollabModule.Session.IsUsingComputer = false;
            l.Session.SetFlag("creditsStyle", true);
            // Puts the player at a fixed room position, set after the state machine is unlocked.
            l.Tracker.GetEntity<Player>().Position = new Vector2(136f, 496f);
            l.CanRetry = true;
            l.Paused = false;
            // The lobby is removed only after all session and player state has been restored.
            lobby.RemoveSelf();
            CrossoverCollabModule.ExitBerryOSMenu?.Close();
        }
    }
}
