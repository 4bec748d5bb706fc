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
using Field = Celeste.Mod.CrossoverCollab.Lobby.Apps.Minesweeper.MinesweeperField;

namespace CrossoverCollab.Tests;

// Minesweeper, BerryPaint and Strawberry Clicker as a player runs them: talk to the computer (Quick Start on), double-click
// the app's desktop icon, then click in BerryOS's 540x405 screen through the 1920x1080 mouse the lobby maps onto it.
public class AppsGameTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    private static Lobby StartBerryOS()
    {
        PointsModule.SaveData.Settings_SkipIntro = true;
        Level level = Host.Enter("CrossoverCollab/0-Lobbies/0-Lobby", Host.Data("CrossoverCollab/LobbyEntity", 160, 160));
        Host.Press(Keys.X);
        Host.Step(2);
        Lobby lobby = level.Tracker.GetEntity<Lobby>();
        Assert.True(lobby.RenderMainDesktop);
        return lobby;
    }

    private static Vector2 At(int x, int y) => Lobby.ScreenGuiTransform.Location.ToVector2() * PointsModule.Instance.lobbyScale + new Vector2(x, y) * 2;

    private static void Click(int x, int y)
    {
        Host.Mouse(At(x, y), true);
        Host.Step();
        Host.Mouse(At(x, y));
        Host.Step();
    }

    private static void RightClick(int x, int y)
    {
        foreach (ButtonState right in new[] { ButtonState.Pressed, ButtonState.Released })
        {
            MInput.Mouse.PreviousState = MInput.Mouse.CurrentState;
            MInput.Mouse.CurrentState = new MouseState((int)At(x, y).X, (int)At(x, y).Y, 0, ButtonState.Released, ButtonState.Released, right, ButtonState.Released, ButtonState.Released);
            Host.Step();
        }
    }

    private static void Drag(int x0, int y0, int x1, int y1)
    {
        Host.Mouse(At(x0, y0));
        Host.Step();
        Host.Mouse(At(x0, y0), true);
        Host.Step();
        Host.Mouse(At(x1, y1), true);
        Host.Step();
        Host.Mouse(At(x1, y1));
        Host.Step();
    }

    private static T Open<T>(Lobby lobby, int column, int row) where T : LobbyApp
    {
        Click(column * 60 + 34, row * 60 + 26);
        Click(column * 60 + 34, row * 60 + 26);
        return Assert.IsType<T>(lobby.Apps.Last());
    }

    // Minesweeper's field is generated with its own Random: the tests read it after generation.
    private static Field FieldOf(Minesweeper app) => (Field)typeof(Minesweeper).GetField("field", Private).GetValue(app);

    private static (int, int)[] Cells(Field field) => Enumerable.Range(0, field.w * field.h).Select(k => (k % field.w, k / field.w)).ToArray();

    private static void Cell(Minesweeper app, (int i, int j) c, bool right = false)
    {
        (int x, int y) = (app.InnerDimensions.Left + 16 + 16 * c.i, app.InnerDimensions.Top + 74 + 16 * c.j);
        if (right) RightClick(x, y);
        else Click(x, y);
    }

    [Fact]
    public void MinesweeperIsWonByRevealingEverySafeCellAndKeepsTheBestTime() => Host.Run(() =>
    {
        Minesweeper app = Open<Minesweeper>(StartBerryOS(), 1, 0);
        Cell(app, (4, 4));
        Field field = FieldOf(app);
        Assert.Equal((9, 9, 10), (field.w, field.h, field.bombs));
        Assert.True(field.mass_cells[4, 4].is_opened);
        (int bx, int by) = Cells(field).First(c => field.mass_cells[c.Item1, c.Item2].is_bomb);
        Cell(app, (bx, by), right: true);
        Assert.True(field.mass_cells[bx, by].is_flag);
        Assert.Equal(9, field.count_bombs);
        foreach ((int i, int j) in Cells(field).OrderBy(c => field.mass_cells[c.Item1, c.Item2].value != 0))
            if (!field.mass_cells[i, j].is_bomb && !field.mass_cells[i, j].is_opened) Cell(app, (i, j));
        Assert.True(field.is_win);
        Assert.False(field.is_gameover);
        Assert.NotNull(PointsModule.SaveData.MinesweeperRecords[0]);
        Assert.Null(PointsModule.SaveData.MinesweeperRecords[1]);
    });

    [Fact]
    public void MinesweeperMenuSetsSizeAndTogglesAndALossStopsTheFieldUntilRestart() => Host.Run(() =>
    {
        Minesweeper app = Open<Minesweeper>(StartBerryOS(), 1, 0);
        Rectangle inner = app.InnerDimensions;
        Click(inner.Left + 20, inner.Top + 11);          // Game
        Click(inner.Left + 65, inner.Top + 4 * 22 + 11); // Isaac Emoji: on
        Click(inner.Left + 65, inner.Top + 5 * 22 + 11); // Gameover reactions: off
        Click(inner.Left + 65, inner.Top + 3 * 22 + 11); // Expert
        Assert.True(Minesweeper.isIsaacEmoji);
        Assert.False(Minesweeper.isGameoverMessages);
        Field field = FieldOf(app);
        Assert.Equal((30, 16, 99, 496), (field.w, field.h, field.bombs, app.WindowDimensions.Width));
        Cell(app, (15, 8));
        Assert.True(field.mass_cells[15, 8].is_opened);
        Cell(app, Cells(field).First(c => field.mass_cells[c.Item1, c.Item2].is_bomb));
        Assert.True(field.is_gameover);
        Assert.All(Cells(field).Where(c => field.mass_cells[c.Item1, c.Item2].is_bomb), c => Assert.True(field.mass_cells[c.Item1, c.Item2].is_opened));
        (int sx, int sy) = Cells(field).First(c => !field.mass_cells[c.Item1, c.Item2].is_opened);
        Cell(app, (sx, sy));
        Host.Step(20);
        Assert.False(field.mass_cells[sx, sy].is_opened);
        Assert.Null(PointsModule.SaveData.MinesweeperRecords[2]);
        Click(inner.Left + 248, inner.Top + 44);         // the face: restart
        Assert.False(field.is_gameover);
        Assert.Equal(99, field.count_bombs);
        Assert.DoesNotContain(field.mass_cells.Cast<Minesweeper.MinesweeperCell>(), c => c.is_opened);
    });

    // Clicks Save, reads the PNG it wrote under the game's folder (the current directory) and deletes it.
    private static (Color[] pixels, int width) Save()
    {
        string folder = Path.GetFullPath("CrossoverCollab");
        string[] before = Directory.Exists(folder) ? Directory.GetFiles(folder) : [];
        Click(20, 52);
        string png = Assert.Single(Directory.GetFiles(folder, "berryPaint_*.png").Except(before));
        using Texture2D image = Texture2D.FromFile(Draw.SpriteBatch.GraphicsDevice, png);
        File.Delete(png);
        if (before.Length == 0) Directory.Delete(folder);
        Color[] pixels = new Color[image.Width * image.Height];
        image.GetData(pixels);
        return (pixels, image.Width);
    }

    [Fact]
    public void BerryPaintSavesItsDrawingAsAPng() => Host.Run(() =>
    {
        Lobby lobby = StartBerryOS();
        Open<BerryPaint>(lobby, 1, 2);
        Click(103, 51); // red
        Click(261, 51); // Line
        Drag(50, 100, 150, 100);
        (Color[] pixels, int width) = Save();
        Assert.Equal(Framework.Color98.Red, pixels[34 * width + 96]); // the canvas starts at (4, 66)
        Assert.Equal(Color.Transparent, pixels[10 * width + 96]);
        Assert.IsType<InfoMessage>(lobby.Apps.Last());
    });

    [Fact]
    public void BerryPaintShapesKeepTheirThicknessAndTransparencyAndClearEmptiesTheCanvas() => Host.Run(() =>
    {
        Open<BerryPaint>(StartBerryOS(), 1, 2);
        Click(103, 51); // red
        Click(302, 51); // Rect
        for (int i = 0; i < 6; i++) Click(354, 34); // thickness 2 -> 8
        Click(354, 51); // 100% -> 10%
        Drag(50, 100, 150, 150);
        Click(302, 34); // Circle
        Click(354, 34); // thickness 8 -> 1
        Drag(250, 120, 280, 120);
        (Color[] pixels, int width) = Save();
        Color faint = Framework.Color98.Red * 0.1f;
        Assert.Equal(faint, pixels[31 * width + 96]); // 8 wide around the top edge at y 34
        Assert.Equal(faint, pixels[37 * width + 96]);
        Assert.Equal(Color.Transparent, pixels[60 * width + 96]);
        Assert.Contains(faint, Enumerable.Range(52, 5).SelectMany(y => Enumerable.Range(274, 5).Select(x => pixels[y * width + x])));
        Assert.Equal(Color.Transparent, pixels[54 * width + 246]);
        Click(20, 34); // Clear
        Assert.All(Save().pixels, p => Assert.Equal(Color.Transparent, p));
    });

    [Fact]
    public void StrawberryClickerClicksBuysAndEarnsPerSecond() => Host.Run(() =>
    {
        PointsModule.SaveData.AddPoints(100);
        Open<StrawberryClicker>(StartBerryOS(), 2, 0);
        for (int i = 0; i < 10; i++) Click(110, 220);
        Assert.Equal(10, PointsModule.SaveData.StrawberryClickerAmount);
        StrawberryClickerBuilding patch = Assert.Single(PointsModule.SaveData.buildings);
        Host.Step();
        Click(480, 50);
        Assert.Equal(1, patch.buildAmount);
        Assert.Equal(0, PointsModule.SaveData.StrawberryClickerAmount);
        Assert.True(patch.buildCost > 10);
        Host.Step(60);
        Assert.Equal(patch.buildActualSPS, PointsModule.SaveData.StrawberryClickerAmount, 6);
    });

    // Whether BerryOS's screen shows the text (Font3) at the point: its pixels of that colour match the text drawn alone.
    private static bool Shows(Lobby lobby, string text, Point at, Color color)
    {
        RenderTarget2D screen = ((VirtualRenderTarget)typeof(Lobby).GetField("desktopTarget", Private).GetValue(lobby)).Target;
        GraphicsDevice device = screen.GraphicsDevice;
        using RenderTarget2D alone = new(device, screen.Width, screen.Height);
        device.SetRenderTarget(alone);
        device.Clear(Color.Transparent);
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
        Framework.Font3.Draw(text, at, color);
        Draw.SpriteBatch.End();
        device.SetRenderTarget(null);
        Rectangle box = new(at.X, at.Y, Framework.Font3.MeasureWidth(text) + 12, 10);
        Color[] shown = new Color[box.Width * box.Height], expected = new Color[shown.Length];
        screen.GetData(0, box, shown, 0, shown.Length);
        alone.GetData(0, box, expected, 0, expected.Length);
        return Enumerable.Range(0, shown.Length).All(k => (shown[k] == color) == (expected[k] == color));
    }

    [Fact]
    public void StrawberryClickerBuysOneBuildingPerClickAndWordsTheBillions() => Host.Run(() =>
    {
        PointsModule.SaveData.AddPoints(100);
        Lobby lobby = StartBerryOS();
        StrawberryClicker app = Open<StrawberryClicker>(lobby, 2, 0);
        PointsModule.SaveData.StrawberryClickerAmount = 20;
        Host.Step(2);
        PointsModule.SaveData.StrawberryClickerAmount = 1000; // the Pie Bakery's button is added below the Patch's
        Host.Step(2);
        Assert.Equal(2, PointsModule.SaveData.buildings.Count);
        Click(480, 50);
        Assert.Equal(1, PointsModule.SaveData.buildings[0].buildAmount);
        PointsModule.SaveData.StrawberryClickerAmount = 2.5e9;
        Host.Step();
        Assert.True(Shows(lobby, "2.5 billion strawberries", new Point(app.InnerDimensions.Left + 4, app.InnerDimensions.Top + 4), Framework.Color98.Red));
    });

    [Fact]
    public void StrawberryClickerUpgradesMultiplyClickPowerOnce() => Host.Run(() =>
    {
        PointsModule.SaveData.AddPoints(100);
        PointsModule.SaveData.buildings.Add(new BuildingType("Strawberry Patch") { buildAmount = 4 });
        PointsModule.SaveData.StrawberryClickerAmount = 3500;
        Open<StrawberryClicker>(StartBerryOS(), 2, 0);
        Click(244, 48); // Double Click Power; Triple moves up into its place
        Assert.Equal(2, PointsModule.SaveData.clickPower);
        Click(244, 93); // where Triple was
        Assert.Equal(2, PointsModule.SaveData.clickPower);
        Click(244, 48); // Triple Click Power
        Click(244, 48);
        Assert.Equal(6, PointsModule.SaveData.clickPower);
        Assert.Equal(0, PointsModule.SaveData.StrawberryClickerAmount, 6);
        Click(110, 220);
        Assert.Equal(6, PointsModule.SaveData.StrawberryClickerAmount, 6);
    });
}
