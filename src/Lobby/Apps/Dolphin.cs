/*
 * Defines a lobby app whose Render draws through the base class and then closes the app within
 * that same call.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps
{
    public class Dolphin : LobbyApp
    {
        public Dolphin(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions)
        {
        }

        public override void Render()
        {
            base.Render();
            this.Close();
        }
    }
}
