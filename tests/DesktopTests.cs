using System.Linq;
using Celeste;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Lobby;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;
using Lobby = Celeste.Mod.CrossoverCollab.Lobby.Lobby;

namespace CrossoverCollab.Tests;

public class DesktopTests
{
    // A point of the 540x405 BerryOS screen as a point of the 1920x1080 window: the lobby draws the screen at
    // ScreenGuiTransform (room pixels) times lobbyScale, so one BerryOS pixel is lobbyScale * 180 / 540 window pixels.
    private static Vector2 At(int x, int y)
    {
        float scale = PointsModule.Instance.lobbyScale, pixel = scale * Lobby.ScreenGuiTransform.Width / Lobby.ScreenWidth;
        return Lobby.ScreenGuiTransform.Location.ToVector2() * scale + new Vector2(x, y) * pixel;
    }

    private static Level Sit()
    {
        Level level = Host.Enter("CrossoverCollab/0-Lobbies/0-Lobby", Host.Data("CrossoverCollab/LobbyEntity", 160, 160));
        Host.Press(Keys.X);
        Host.Step();
        return level;
    }

    private static void Click(int x, int y) => Host.Click(At(x, y));
    private static void Drag(Point from, Point to)
    {
        Host.Mouse(At(from.X, from.Y)); Host.Step();
        Host.Mouse(At(from.X, from.Y), true); Host.Step();
        Host.Mouse(At(to.X, to.Y), true); Host.Step();
        Host.Mouse(At(to.X, to.Y)); Host.Step();
    }
    static string Dump(Lobby l) => string.Join(" | ", l.Apps.Select(a => $"{a.GetType().Name} {a.WindowDimensions} sel={a.Selected}"));
    static string Sel(Lobby l) => string.Join(",", ((Desktop)typeof(Lobby).GetField("desktop", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(l)).Icons.AllIcons().Where(i => i.Icon.iconSelected).Select(i => i.Icon.Name));

    [Fact]
    public void Explore3() => Host.Run(() =>
    {
        PointsModule.SaveData.Settings_SkipIntro = true;
        Level level = Sit();
        Host.Step(3);
        Lobby lobby = level.Tracker.GetEntity<Lobby>();
        Click(94, 86); Click(94, 86);
        System.Console.WriteLine($"calc apps={Dump(lobby)}");
        Host.Press(Keys.X); Host.Step();
        System.Console.WriteLine($"X apps={Dump(lobby)}");
        Host.Press(Keys.Right); Host.Press(Keys.Down);
        System.Console.WriteLine($"sel={Sel(lobby)} apps={Dump(lobby)}");
        Host.Press(Keys.Enter);
        System.Console.WriteLine($"enter apps={Dump(lobby)}");
    });

    [Fact]
    public void Explore2() => Host.Run(() =>
    {
        PointsModule.SaveData.Settings_SkipIntro = true;
        Level level = Sit();
        Host.Step(3);
        Lobby lobby = level.Tracker.GetEntity<Lobby>();
        Click(34, 206); Click(34, 206);
        System.Console.WriteLine($"net apps={Dump(lobby)}");
        Drag(new(354, 150), new(454, 150));
        System.Console.WriteLine($"resize right apps={Dump(lobby)}");
        Drag(new(200, 260), new(200, 100));
        System.Console.WriteLine($"resize bottom up apps={Dump(lobby)}");
        Drag(new(46, 46), new(500, 500));
        System.Console.WriteLine($"resize topleft apps={Dump(lobby)}");
        LobbyApp app = lobby.Apps.Last();
        Drag(new(app.WindowDimensions.X + 30, app.WindowDimensions.Y + 5), new(app.WindowDimensions.X + 10, app.WindowDimensions.Y + 15));
        System.Console.WriteLine($"move apps={Dump(lobby)}");
        Click(app.WindowDimensions.Right - 29, app.WindowDimensions.Y + 9);
        System.Console.WriteLine($"maximize apps={Dump(lobby)}");
        Click(app.WindowDimensions.Right - 49, app.WindowDimensions.Y + 9);
        System.Console.WriteLine($"minimize apps={Dump(lobby)}");
        Click(app.WindowDimensions.Right - 9, app.WindowDimensions.Y + 9);
        System.Console.WriteLine($"close apps={Dump(lobby)}");
        for (int k = 0; k < 7; k++) { Click(34, 206); Click(34, 206); }
        System.Console.WriteLine($"7 opened apps={Dump(lobby)}");
        Host.Press(Keys.P);
        System.Console.WriteLine($"paused={level.Paused} menu={string.Join(",", level.Entities.OfType<TextMenu>().SelectMany(m => m.Items).OfType<TextMenu.Button>().Select(b => b.Label))}");
        Host.Press(Keys.Down); Host.Press(Keys.Down); Host.Press(Keys.Enter);
        Host.Step();
        System.Console.WriteLine($"exit: paused={level.Paused} using={CrossoverCollabModule.Session.IsUsingComputer} state={Host.Player.StateMachine.State} lobby={level.Tracker.GetEntity<Lobby>()} retry={level.CanRetry}");
    });

    [Fact]
    public void Explore() => Host.Run(() =>
    {
        PointsModule.SaveData.Settings_SkipIntro = true;
        Level level = Sit();
        Host.Step(3);
        Lobby lobby = level.Tracker.GetEntity<Lobby>();
        System.Console.WriteLine($"desk={lobby.RenderMainDesktop} apps={Dump(lobby)}");
        Click(94, 86);
        System.Console.WriteLine($"after 1 click sel={Sel(lobby)} apps={Dump(lobby)}");
        Click(94, 86);
        System.Console.WriteLine($"after 2 click sel={Sel(lobby)} apps={Dump(lobby)}");
        Click(300, 300);
        System.Console.WriteLine($"after desktop click sel={Sel(lobby)} apps={Dump(lobby)}");
        Drag(new(5, 5), new(120, 60));
        System.Console.WriteLine($"after drag sel={Sel(lobby)} apps={Dump(lobby)}");
        Host.Press(Keys.Down);
        System.Console.WriteLine($"after down sel={Sel(lobby)} apps={Dump(lobby)}");
        Host.Press(Keys.Enter);
        System.Console.WriteLine($"after enter sel={Sel(lobby)} apps={Dump(lobby)}");
        Click(66 + 5, 390);
        System.Console.WriteLine($"after taskbar 0 apps={Dump(lobby)}");
        Drag(new(300, 300), new(320, 280));
        System.Console.WriteLine($"after title drag apps={Dump(lobby)}");
        Host.Step(2);
        System.Console.WriteLine($"exc apps={Dump(lobby)}");
        Click(28, 392);
        System.Console.WriteLine($"start: using={CrossoverCollabModule.Session.IsUsingComputer} state={Host.Player.StateMachine.State} lobby={level.Tracker.GetEntity<Lobby>()} retry={level.CanRetry}");
    });
}
