// The start of BerryOS: the player sits at the computer (14 px up), the screen turns on, the BerryOS logo fades in and out
// (not with Quick Start), then the desktop shows. Created by LobbyEntity.Interact; "Exit BerryOS" ends it early.
using System.Collections;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Lobby;

public class CCIntroCutscene() : CutsceneEntity(fadeInOnSkip: false)
{
    private const float logoFade = 1f, logoHold = 1.5f;
    private Lobby lobby;

    public override void OnBegin(Level level)
    {
        Player player = level.Tracker.GetEntity<Player>();
        if (player != null)
        {
            player.StateMachine.State = Player.StDummy;
            player.StateMachine.Locked = true;
            player.Position.Y -= 14f; // seated at the computer: both ways out of BerryOS put her 14 px lower again
        }
        CrossoverCollabModule.Session.IsUsingComputer = true;
        level.CanRetry = false;
        level.Add(lobby = new Lobby());
        lobby.RenderBerryOS = true;
        Add(new Coroutine(routine(level)));
    }

    private IEnumerator routine(Level level)
    {
        if (!PointsModule.SaveData.Settings_SkipIntro)
        {
            for (float t = 0f; t < logoFade; t += Engine.DeltaTime)
            {
                lobby.BerryOSLogoAlpha = t / logoFade;
                yield return null;
            }
            lobby.BerryOSLogoAlpha = 1f;
            yield return logoHold;
            for (float t = logoFade; t > 0f; t -= Engine.DeltaTime)
            {
                lobby.BerryOSLogoAlpha = t / logoFade;
                yield return null;
            }
        }
        EndCutscene(level);
    }

    // Skipped or not, the desktop shows, unless "Exit BerryOS" has already given the player back.
    public override void OnEnd(Level level)
    {
        lobby.BerryOSLogoAlpha = 0f;
        if (!CrossoverCollabModule.Session.IsUsingComputer) return;
        lobby.RenderMainDesktop = true;
        PointsModule.SaveData.HasSeenStartCutscene = true;
    }
}
