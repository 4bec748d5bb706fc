/*
 * Drives the lobby computer's BerryOS the way a player would and checks what each input leaves
 * behind. Each test runs through Host.Run on the host thread with a fresh save. It sits the player
 * at the computer; StartBerryOS turns Quick Start on so the desktop shows at once. Screen pixels
 * are turned into window points by OnBerryOS and fed as clicks, drags and key presses. The checks
 * cover the Lobby's app list, icon selection, window rectangles and the player's state afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Celeste;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Lobby;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace CrossoverCollab.Tests;

// BerryOS as the player uses it: the talk key at the computer, then the mouse on the 540x405 screen and the menu keys.
public class DesktopTests
{
    /// <summary>
    /// A pixel on the start button. Clicking it leaves BerryOS and hands the player back, which
    /// lets a test sit down again and get a rebuilt desktop.
    /// </summary>
    private static readonly Point StartButton = new(28, 392);

    /// <summary>
    /// Taskbar buttons start at x = 66 + 40 * index and are 35 wide, so adding 17 lands near a
    /// button's middle. Index 0 gives x 83 and index 1 gives x 123, on the same row as the start
    /// button.
    /// </summary>
    private static Point Taskbar(int index) => new(66 + 40 * index + 17, 392);

    /// <summary>
    /// Reads the lobby's private desktop by reflection. After leaving and sitting down again, a new
    /// Lobby is created, so callers must pass the current one.
    /// </summary>
    private static IEnumerable<Desktop.IconLayout.IconInfo> Icons(Lobby lobby) =>
        Host.Field<Desktop>(lobby, "desktop").Icons.AllIcons();

    /// <summary>
    /// Names come out in the icon layout's enumeration order, and the assertions compare that order
    /// exactly.
    /// </summary>
    private static string[] Selected(Lobby lobby) => Icons(lobby).Where(i => i.Icon.iconSelected).Select(i => i.Icon.Name).ToArray();

    /// <summary>
    /// Mirrors the checks made on sitting down: normal and unlocked player state, the session flag
    /// cleared, retry allowed, no Lobby tracked and the cafe audio snapshot released.
    /// </summary>
    private static void AssertPlayerGivenBack(Level level)
    {
        Assert.Equal(Player.StNormal, Host.Player.StateMachine.State);
        Assert.False(Host.Player.StateMachine.Locked);
        Assert.False(CrossoverCollabModule.Session.IsUsingComputer);
        Assert.True(level.CanRetry);
        Assert.Null(level.Tracker.GetEntity<Lobby>());
        Assert.DoesNotContain(Audio.Snapshots, s => s.Path == "snapshot:/game_10_inside_cafe");
    }

    [Fact]
    public void TalkingToTheComputerPlaysTheLogoThenShowsTheDesktop() => Host.Run(() =>
    {
        Level level = Host.SitAtComputer();
        Lobby lobby = level.Tracker.GetEntity<Lobby>();
        Assert.True(CrossoverCollabModule.Session.IsUsingComputer);
        Assert.Equal(Player.StDummy, Host.Player.StateMachine.State);
        Assert.False(level.CanRetry);
        Assert.Contains(Audio.Snapshots, s => s.Path == "snapshot:/game_10_inside_cafe");
        // With Quick Start left off, after 70 frames the logo is fully opaque and the desktop is
        // not yet drawn. By frame 220 the logo has faded out and the desktop renders.
        Host.Step(70);
        Assert.Equal((1f, false), (lobby.BerryOSLogoAlpha, lobby.RenderMainDesktop));
        Host.Step(150);
        Assert.Equal((0f, true), (lobby.BerryOSLogoAlpha, lobby.RenderMainDesktop));
        Assert.True(PointsModule.SaveData.HasSeenStartCutscene);
        Host.Player.Die(Vector2.Zero); // until she respawns, the lobby runs with no player
        Host.Step(5);
        // Five frames without a player still leave the lobby attached to the same level.
        Assert.Same(level, lobby.Scene);
    });

    [Fact]
    public void DesktopIconsFollowFlagsHiddenAndPoints() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        string[] names = Icons(lobby).Select(i => i.Icon.Name).ToArray();
        Assert.Contains("Calculator", names);
        // On a fresh save with no points or flags, only the always-present icons such as
        // Calculator appear.
        Assert.Empty(names.Intersect(["Strawberry Clicker", "Berry Chat", "Credits", "Bonus Tetris"]));

        Host.ClickOnBerryOS(StartButton);
        // Points are given while away from the computer. Pressing X at the computer then builds a
        // new desktop that reflects them.
        Engine.Commands.ExecuteCommand("crossover_give_points", ["500"]);
        Host.Press(Keys.X);
        Host.Step(2);
        // Re-fetched from the scene because the old Lobby was removed when the player left.
        names = Icons(Engine.Scene.Tracker.GetEntity<Lobby>()).Select(i => i.Icon.Name).ToArray();
        // Intersect keeps the order of the desktop's names, so this also checks icon order. Bonus
        // Tetris stays hidden at 500 points.
        Assert.Equal(["Strawberry Clicker", "Berry Chat", "Credits"], names.Intersect(["Strawberry Clicker", "Berry Chat", "Credits", "Bonus Tetris"]));

        XmlNode postcard = Framework.FileSystem.Fs.SelectSingleNode("//Postcard");
        PointsModule.SaveData.AddFlag("Dadish_heart");
        // CreateIcon returns null while the Postcard's conditions are unmet. It is null with only
        // Dadish_heart and non-null once Catbird_heart is added as well.
        Assert.Null(ReadFileSystemIcons.CreateIcon(postcard, lobby));
        PointsModule.SaveData.AddFlag("Catbird_heart");
        Assert.NotNull(ReadFileSystemIcons.CreateIcon(postcard, lobby));
    });

    [Fact]
    public void IconsSelectOnClickOpenOnTheSecondAndFollowDragAndArrows() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        // DesktopIcon(1, 1) is pixel (94, 86). The single app already open is the score window,
        // which appears at start unless Settings_Score is off.
        Host.ClickOnBerryOS(Host.DesktopIcon(1, 1));
        Assert.Equal(["Calculator"], Selected(lobby));
        Assert.Single(lobby.Apps);
        Host.ClickOnBerryOS(Host.DesktopIcon(1, 1));
        Assert.IsType<SimpleCalculator>(lobby.Apps.Last());
        Assert.Empty(Selected(lobby));
        // X closes the focused calculator and leaves the score window.
        Host.Press(Keys.X);
        Assert.Single(lobby.Apps);

        // The box from (10, 2) to (100, 100) contains cells (0,0), (1,0), (0,1) and (1,1), at (34,
        // 26), (94, 26), (34, 86) and (94, 86). All four get selected.
        Host.DragOnBerryOS(new(10, 2), new(100, 100));
        Assert.Equal(["My Mountain", "Inbox", "Mine\nsweeper", "Calculator"], Selected(lobby));
        // With several icons selected, Right moves to a single icon, and Enter opens it.
        Host.Press(Keys.Right);
        Assert.Equal(["Dolphin"], Selected(lobby));
        Host.Press(Keys.Enter);
        Assert.Equal(Dialog.Clean("CC_Lobby_Intro_Info_Starting"), Assert.IsType<InfoMessage>(lobby.Apps.Last()).message);
    });

    [Fact]
    public void WindowsComeToFrontMoveResizeMaximizeMinimizeAndClose() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        // Cell (0, 3) opens a plain LobbyApp at 50,50 with size 300x200. Later tests use it as a
        // generic window.
        Host.DoubleClickIcon(0, 3);
        LobbyApp app = lobby.Apps.Last();
        Assert.Equal((typeof(LobbyApp), new Rectangle(50, 50, 300, 200)), (app.GetType(), app.WindowDimensions));
        // Taskbar(0) is the score window's button. Clicking it raises and selects that window and
        // deselects the app.
        Host.ClickOnBerryOS(Taskbar(0));
        Assert.True(Assert.IsType<PointDisplay>(lobby.Apps.Last()).Selected);
        Assert.False(app.Selected);
        // (200, 150) lies inside the app's 50..350 by 50..250 area, so clicking there raises it
        // again.
        Host.ClickOnBerryOS(new(200, 150));
        Assert.True(lobby.Apps.Last() == app && app.Selected);
        Host.ClickOnBerryOS(new(66 + 40 + 2, 392)); // the taskbar buttons are 35 wide, 40 apart: only its own is hit
        Assert.Same(app, lobby.Apps.Last());

        // Grabbing at y 55, just below the top edge, moves the window by (20, 20), to 70,70.
        Host.DragOnBerryOS(new(100, 55), new(120, 75));
        // These two drags grab 3 px past the right edge (370) and the bottom edge (270) to resize.
        // Dragging the bottom up to y 80 would leave 10 px, but the window keeps a height of 50.
        Host.DragOnBerryOS(new(373, 150), new(470, 150));
        Host.DragOnBerryOS(new(200, 273), new(200, 80));
        Assert.Equal(new Rectangle(70, 70, 400, 50), app.WindowDimensions);
        // The title-bar buttons are placed from the right edge. Right-29 maximizes to 532x369 at
        // (4, 4), which leaves a 4 px margin at the sides and top.
        Host.ClickOnBerryOS(new(app.WindowDimensions.Right - 29, app.WindowDimensions.Y + 9));
        Assert.Equal(new Rectangle(4, 4, 532, 369), app.WindowDimensions);
        // Right-49 shrinks the window to 80x50 at the top-left corner, and Right-9 closes it.
        Host.ClickOnBerryOS(new(app.WindowDimensions.Right - 49, app.WindowDimensions.Y + 9));
        Assert.Equal(new Rectangle(4, 4, 80, 50), app.WindowDimensions);
        Host.ClickOnBerryOS(new(app.WindowDimensions.Right - 9, app.WindowDimensions.Y + 9));
        Assert.DoesNotContain(app, lobby.Apps);

        BerryPaint paint = Host.OpenIcon<BerryPaint>(lobby, 1, 2);
        // Grabbing 3 px beyond the bottom-right corner resizes both ways. Dragging to the screen's
        // far corner is capped at the maximized size.
        Host.DragOnBerryOS(new(paint.WindowDimensions.Right + 3, paint.WindowDimensions.Bottom + 3), new(539, 400));
        Assert.Equal(new Point(532, 369), paint.WindowDimensions.Size);
    });

    [Fact]
    public void SixOpenWindowsRefuseAnotherWithOneOutOfMemoryError() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        // The score window plus five of these windows make six. Further double-clicks add only one
        // RAM error box and play the error sound once.
        for (int i = 0; i < 7; i++) Host.DoubleClickIcon(0, 3);
        Assert.Equal(5, lobby.Apps.Count(a => a.GetType() == typeof(LobbyApp)));
        InfoMessage error = Assert.Single(lobby.Apps.OfType<InfoMessage>());
        Assert.Equal((InfoMessage.MessageType.Error, Dialog.Clean("CC_Lobby_Intro_Error_Ram")), (error.MsgType, error.message));
        Assert.Single(Audio.Played, e => e.Path == "event:/CC/CC_Lobby/CC_error");
    });

    [Fact]
    public void StartButtonAndExitBerryOSGiveThePlayerBack() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        Level level = lobby.SceneAs<Level>();
        // A focused Notepad window does not stop the start button from leaving BerryOS.
        Host.OpenIcon<Notepad>(lobby, 0, 4); // Readme, focused
        Host.ClickOnBerryOS(StartButton);
        AssertPlayerGivenBack(level);
        Assert.False(level.PauseLock);
        // The player is returned at the room's spawn, where the computer stands.
        Assert.Equal(new Vector2(160, 160), Host.Player.Position);

        // Quick Start off makes sitting down again play the logo intro. This key sequence during
        // the intro opens the pause menu.
        PointsModule.SaveData.Settings_SkipIntro = false;
        Host.Press(Keys.X);
        Host.Step(10);
        Host.Keys(Keys.Escape);
        Host.Step();
        Host.Keys(Keys.Escape);
        Host.Step(26);
        Host.Keys();
        Host.Step();
        Assert.True(level.Paused);
        // Two Downs reach the Exit BerryOS entry. Choosing it gives the player back after the exit
        // sequence, with no pause or cutscene left over.
        Host.Press(Keys.Down);
        Host.Press(Keys.Down);
        Assert.Equal(Dialog.Clean("CrossoverCollab_ExitBerryOS"), ((TextMenu.Button)level.Entities.OfType<TextMenu>().Single().Current).Label);
        Host.Press(Keys.Enter);
        Host.Step(300);
        AssertPlayerGivenBack(level);
        Assert.Equal(new Vector2(160, 160), Host.Player.Position);
        Assert.False(level.Paused || level.InCutscene);
    });

    [Fact]
    public void ImageViewerStepsThroughItsNumberedFrames() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        ImageDisplay viewer = Host.OpenIcon<ImageDisplay>(lobby, 1, 4);
        // currentFrame is private and read by reflection each frame. Only changes are recorded, so
        // frames lists distinct consecutive values.
        List<int> frames = [Host.Field<int>(viewer, "currentFrame")];
        for (int i = 0; i < 40; i++)
        {
            Host.Step();
            if (Host.Field<int>(viewer, "currentFrame") != frames[^1]) frames.Add(Host.Field<int>(viewer, "currentFrame"));
        }
        // The first six values must count up and wrap at 4; starting at 2 gives 2, 3, 0, 1, 2, 3.
        // The imagePath keeps the berry00 base throughout.
        Assert.Equal(Enumerable.Range(frames[0], 6).Select(f => f % 4), frames.Take(6));
        Assert.Equal("objects/CC/Lobby/photos/berry00", viewer.imagePath);
    });

    [Fact]
    public void ScoreWindowShowsThePointsOfTheMaximum() => Host.Run(() =>
    {
        // With Settings_Score off no score window opens at start, so the one opened at cell (1, 5)
        // is the only app.
        PointsModule.SaveData.Settings_Score = false;
        Engine.Commands.ExecuteCommand("crossover_give_points", ["60"]);
        Lobby lobby = Host.StartBerryOS();
        Assert.Empty(lobby.Apps);
        Host.DoubleClickIcon(1, 5);
        Rectangle inner = Assert.IsType<PointDisplay>(Assert.Single(lobby.Apps)).InnerDimensions;
        (bool[] shown, bool[] alone) = Host.TextPixels(lobby, Framework.Font4, "60/1000", new(inner.Left + 2, inner.Top + 4), Calc.HexToColor("F99C23"), inner);
        // TextPixels draws "60/1000" alone at the inner area's top-left plus (2, 4) and compares
        // masks of pixels in that orange. Equal masks mean the screen shows exactly that text
        // there, and the Contains check rules out both masks being empty.
        Assert.Equal(alone, shown);
        Assert.Contains(true, shown);
    });

    [Fact]
    public void MessageBoxesShowTheirTypeTitleAndText() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        InfoMessage info = Host.OpenIcon<InfoMessage>(lobby, 0, 2);
        // The Recycle Bin icon at cell (0, 2) opens an info box with the info icon texture.
        Assert.Equal((InfoMessage.MessageType.Info, "Recycle Bin", "The Recycle Bin is empty."), (info.MsgType, info.WindowTitle, info.message));
        Assert.Same(Framework.GetTexture("icons/info"), info.Icon);

        XmlDocument nodes = new();
        // A message node's infoType 1 gives a Warning with the warning texture. An unknown open
        // value makes the icon's action show the NoAction error.
        nodes.LoadXml("<D><Low open='message' infoType='1' infoTitle='Battery' infoMessage='Low\\nbattery'/><Odd open='odd'/></D>");
        ReadFileSystemIcons.CreateIcon(nodes.DocumentElement.FirstChild, lobby).Value.Action();
        InfoMessage warning = Assert.IsType<InfoMessage>(lobby.Apps.Last());
        Assert.Equal((InfoMessage.MessageType.Warning, "Battery"), (warning.MsgType, warning.WindowTitle));
        Assert.Same(Framework.GetTexture("icons/warning"), warning.Icon);
        // The warning box plays no error sound. The error box that follows plays it exactly once.
        Assert.DoesNotContain(Audio.Played, e => e.Path == "event:/CC/CC_Lobby/CC_error");

        ReadFileSystemIcons.CreateIcon(nodes.DocumentElement.LastChild, lobby).Value.Action();
        InfoMessage error = Assert.IsType<InfoMessage>(lobby.Apps.Last());
        Assert.Equal((InfoMessage.MessageType.Error, Dialog.Clean("CC_Lobby_Intro_Error_NoAction")), (error.MsgType, error.message));
        Assert.Same(Framework.GetTexture("icons/error"), error.Icon);
        Assert.Single(Audio.Played, e => e.Path == "event:/CC/CC_Lobby/CC_error");
    });

    [Fact]
    public void CreditsIconLeavesTheComputerForTheCredits() => Host.Run(() =>
    {
        // 500 points make the Credits icon visible, at cell (2, 4).
        Engine.Commands.ExecuteCommand("crossover_give_points", ["500"]);
        Level level = Host.StartBerryOS().SceneAs<Level>();
        Host.DoubleClickIcon(2, 4);
        // Opening Credits sets the creditsStyle flag, moves the player to (136, 496) and releases
        // the computer fully.
        Assert.True(level.Session.GetFlag("creditsStyle"));
        Assert.Equal(new Vector2(136f, 496f), Host.Player.Position);
        AssertPlayerGivenBack(level);
    });
}
