// Stand-in for CollabUtils2's ReturnToLobbyHelper export: enters a map from the lobby (new or saved) and returns to the lobby.
using System.Collections.Generic;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.CollabUtils2;

[ModExportName("CollabUtils2.ReturnToLobbyHelper")]
public static partial class ReturnToLobbyHelper
{
    public static readonly Dictionary<string, Session> SavedStates = new();
    private static CollabModuleSession state => CollabModule.Instance.Session;

    public static bool FromLobby => state.LobbySession != null;

    public static bool HasSavedState(string sid) => SavedStates.ContainsKey(sid);

    public static void TeleportToMapWithReturnToLobby(string sid, string room, int mode, bool returnToLobby, bool useSavedState)
    {
        if (returnToLobby && Engine.Scene is Level lobby)
        {
            state.LobbySession = lobby.Session;
            state.LobbyPosition = lobby.Tracker.GetEntity<Player>()?.Position;
        }
        if (!useSavedState || !SavedStates.Remove(sid, out Session session))
        {
            SavedStates.Remove(sid);
            session = new Session(new AreaKey(AreaData.Get(sid).ID, (AreaMode)mode), room);
        }
        Engine.Scene = new LevelLoader(session);
    }

    public static void TriggerReturnToLobby()
    {
        if (state.LobbySession == null)
            return;
        Session lobby = state.LobbySession;
        state.LobbySession = null;
        Engine.Scene = new LevelLoader(lobby, state.LobbyPosition);
    }

    public static void SaveAndReturnToLobby()
    {
        if (Engine.Scene is Level level)
            SavedStates[level.Session.Area.SID] = level.Session;
        TriggerReturnToLobby();
    }
}
