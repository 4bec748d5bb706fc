using System.IO;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Lobby;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;
namespace CrossoverCollab.Tests;
public class P4Scratch
{
    static void Shot(Lobby lobby, string name)
    {
        RenderTarget2D screen = ((VirtualRenderTarget)typeof(Lobby).GetField("desktopTarget", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lobby)).Target;
        using FileStream f = File.Create("/tmp/p4_" + name + ".png");
        screen.SaveAsPng(f, screen.Width, screen.Height);
    }
    static Vector2 At(int x, int y) => Lobby.ScreenGuiTransform.Location.ToVector2() * PointsModule.Instance.lobbyScale + new Vector2(x, y) * 2;
    static void Click(int x, int y) { Host.Click(At(x, y)); }
    [Fact]
    public void Shots() => Host.Run(() =>
    {
        PointsModule.SaveData.Settings_SkipIntro = true;
        PointsModule.SaveData.AddPoints(100);
        Level level = Host.Enter("CrossoverCollab/0-Lobbies/0-Lobby", Host.Data("CrossoverCollab/LobbyEntity", 160, 160));
        Host.Press(Keys.X); Host.Step(2);
        Lobby lobby = level.Tracker.GetEntity<Lobby>();
        Click(94, 26); Click(94, 26);
        var app = (Minesweeper)lobby.Apps.Last();
        Click(50 + 16 + 64, 72 + 74 + 64);
        Host.Step(30);
        Shot(lobby, "mine");
        Click(50 + 20, 72 + 11);
        Host.Step(1);
        Shot(lobby, "minemenu");
        app.Close(); Host.Step(2);
        Click(154, 26); Click(154, 26);
        PointsModule.SaveData.StrawberryClickerAmount = 2.5e9;
        PointsModule.SaveData.buildings.Add(new BuildingType("Strawberry Patch") { buildAmount = 4 });
        Host.Step(3);
        Shot(lobby, "clicker");
    });
}
