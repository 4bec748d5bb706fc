// Stand-in for CollabUtils2's module and session: the "save and return to lobby" pause button of maps entered from a lobby.
using System;
using Microsoft.Xna.Framework;
using YamlDotNet.Serialization;

namespace Celeste.Mod.CollabUtils2;

public partial class CollabModule : EverestModule
{
    public static CollabModule Instance;

    public CollabModule() => Instance = this;

    public override Type SessionType => typeof(CollabModuleSession);
    public CollabModuleSession Session => (CollabModuleSession)_Session;

    public override void Load() => Everest.Events.Level.OnCreatePauseMenuButtons += OnCreatePauseMenuButtons;

    public override void Unload() => Everest.Events.Level.OnCreatePauseMenuButtons -= OnCreatePauseMenuButtons;

    private void OnCreatePauseMenuButtons(Level level, TextMenu menu, bool minimal)
    {
        if (!ReturnToLobbyHelper.FromLobby || !Session.SaveAndReturnToLobbyAllowed)
            return;
        int index = menu.Items.FindIndex(item => item is TextMenu.Button button && button.Label == Dialog.Clean("menu_pause_savequit"));
        menu.Insert(index < 0 ? menu.Items.Count : index, new TextMenu.Button("Save and Return to Lobby") {
            OnPressed = () => {
                menu.Close();
                ReturnToLobbyHelper.SaveAndReturnToLobby();
            }
        });
    }
}

public partial class CollabModuleSession : EverestModuleSession
{
    public bool SaveAndReturnToLobbyAllowed = true;

    // the lobby a map was entered from and the player's place there, kept with the save file's session
    [YamlIgnore]
    public Session LobbySession;
    [YamlIgnore]
    public Vector2? LobbyPosition;
}
