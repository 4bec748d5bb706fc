using System.IO;
using System.Linq;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Celeste.Mod.CrossoverCollab.Lobby;
using Celeste.Mod.CrossoverCollab.Lobby.Apps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Xunit;
using Field = Celeste.Mod.CrossoverCollab.Lobby.Apps.Minesweeper.MinesweeperField;

namespace CrossoverCollab.Tests;

// Minesweeper, BerryPaint and Strawberry Clicker as a player runs them: talk to the computer (Quick Start on), double-click
// the app's desktop icon, then click in BerryOS's 540x405 screen through the 1920x1080 mouse the lobby maps onto it.
public class AppsGameTests
{
    private static void RightClick(int x, int y)
    {
        // Press, then release, one frame each, so the app sees a right button going down and then
        // coming back up.
        foreach (bool down in new[] { true, false })
        {
            Host.Mouse(Host.OnBerryOS(new(x, y)), right: down);
            Host.Step();
        }
    }

    /// <summary>
    /// Every cell in row-major order, as (column, row): on a 9-wide field k = 12 gives (3, 1).
    /// </summary>
    private static (int, int)[] Cells(Field field) => Enumerable.Range(0, field.w * field.h).Select(k => (k % field.w, k / field.w)).ToArray();

    private static void Cell(Minesweeper app, (int i, int j) c, bool right = false)
    {
        (int x, int y) = (app.InnerDimensions.Left + 16 + 16 * c.i, app.InnerDimensions.Top + 74 + 16 * c.j);
        if (right) RightClick(x, y);
        else Host.ClickOnBerryOS(x, y);
    }

    [Fact]
    public void MinesweeperIsWonByRevealingEverySafeCellAndKeepsTheBestTime() => Host.Run(() =>
    {
        Minesweeper app = Host.OpenIcon<Minesweeper>(Host.StartBerryOS(), 1, 0);
        Cell(app, (4, 4));
        Field field = Host.Field<Field>(app, "field"); // generated with its own Random: read after generation
        Assert.Equal((9, 9, 10), (field.w, field.h, field.bombs));
        Assert.True(field.mass_cells[4, 4].is_opened);
        (int bx, int by) = Cells(field).First(c => field.mass_cells[c.Item1, c.Item2].is_bomb);
        Cell(app, (bx, by), right: true);
        Assert.True(field.mass_cells[bx, by].is_flag);
        // The counter drops by one for each flag, from 10 to 9.
        Assert.Equal(9, field.count_bombs);
        // The cells of value 0 come first, since false sorts before true. Cells already opened by
        // an earlier click are skipped.
        foreach ((int i, int j) in Cells(field).OrderBy(c => field.mass_cells[c.Item1, c.Item2].value != 0))
            if (!field.mass_cells[i, j].is_bomb && !field.mass_cells[i, j].is_opened) Cell(app, (i, j));
        Assert.True(field.is_win);
        Assert.False(field.is_gameover);
        // Only the record of the board size that was played, here slot 0 for 9x9, is written by
        // the win.
        Assert.NotNull(PointsModule.SaveData.MinesweeperRecords[0]);
        Assert.Null(PointsModule.SaveData.MinesweeperRecords[1]);
    });

    [Fact]
    public void MinesweeperMenuSetsSizeAndTogglesAndALossStopsTheFieldUntilRestart() => Host.Run(() =>
    {
        Minesweeper app = Host.OpenIcon<Minesweeper>(Host.StartBerryOS(), 1, 0);
        Rectangle inner = app.InnerDimensions;
        Host.ClickOnBerryOS(inner.Left + 20, inner.Top + 11); // Game
        Host.ClickOnBerryOS(inner.Left + 65, inner.Top + 4 * 22 + 11); // Isaac Emoji: on
        Host.ClickOnBerryOS(inner.Left + 65, inner.Top + 5 * 22 + 11); // Gameover reactions: off
        Host.ClickOnBerryOS(inner.Left + 65, inner.Top + 3 * 22 + 11); // Expert
        Assert.True(Minesweeper.isIsaacEmoji);
        Assert.False(Minesweeper.isGameoverMessages);
        Field field = Host.Field<Field>(app, "field");
        Assert.Equal((30, 16, 99, 496), (field.w, field.h, field.bombs, app.WindowDimensions.Width));
        Cell(app, (15, 8));
        Assert.True(field.mass_cells[15, 8].is_opened);
        Cell(app, Cells(field).First(c => field.mass_cells[c.Item1, c.Item2].is_bomb));
        Assert.True(field.is_gameover);
        // A loss opens every bomb.
        Assert.All(Cells(field).Where(c => field.mass_cells[c.Item1, c.Item2].is_bomb), c => Assert.True(field.mass_cells[c.Item1, c.Item2].is_opened));
        (int sx, int sy) = Cells(field).First(c => !field.mass_cells[c.Item1, c.Item2].is_opened);
        Cell(app, (sx, sy));
        // Frames pass after the click, so an open that comes a frame late would still show up in
        // the assert below.
        Host.Step(20);
        Assert.False(field.mass_cells[sx, sy].is_opened);
        // A loss writes no Expert record.
        Assert.Null(PointsModule.SaveData.MinesweeperRecords[2]);
        Host.ClickOnBerryOS(inner.Left + 248, inner.Top + 44); // the face: restart
        Assert.False(field.is_gameover);
        // Restarting resets the bomb counter to the full 99, not to what was left after the flags.
        Assert.Equal(99, field.count_bombs);
        Assert.DoesNotContain(field.mass_cells.Cast<Minesweeper.MinesweeperCell>(), c => c.is_opened);
    });

    // Clicks Save, reads the PNG it wrote under the game's folder (the current directory) and deletes it.
    private static (Color[] pixels, int width) Save()
    {
        string folder = Path.GetFullPath("CrossoverCollab");
        // The list of files from before makes sure the Single below picks up only the PNG written
        // by this click.
        string[] before = Directory.Exists(folder) ? Directory.GetFiles(folder) : [];
        Host.ClickOnBerryOS(20, 52);
        string png = Assert.Single(Directory.GetFiles(folder, "berryPaint_*.png").Except(before));
        using Texture2D image = Texture2D.FromFile(Draw.SpriteBatch.GraphicsDevice, png);
        File.Delete(png);
        // Deletes the folder only if it held nothing before the click.
        if (before.Length == 0) Directory.Delete(folder);
        return (Host.Pixels(image, image.Bounds), image.Width);
    }

    [Fact]
    public void BerryPaintSavesItsDrawingAsAPng() => Host.Run(() =>
    {
        Lobby lobby = Host.StartBerryOS();
        BerryPaint paint = Host.OpenIcon<BerryPaint>(lobby, 1, 2);
        Host.ClickOnBerryOS(103, 51); // red
        Host.ClickOnBerryOS(261, 51); // Line
        Host.DragOnBerryOS(new(50, 100), new(150, 100));
        (Color[] pixels, int width) = Save();
        // Pixels are indexed y * width + x in canvas space. Screen (100, 100) on the line dragged
        // at y 100 is canvas (96, 34).
        Assert.Equal(Framework.Color98.Red, pixels[34 * width + 96]); // the canvas starts at (4, 66)
        // Ten canvas rows down from the top, well above the line, nothing is drawn.
        Assert.Equal(Color.Transparent, pixels[10 * width + 96]);
        Assert.IsType<InfoMessage>(lobby.Apps.Last());
        Host.DragOnBerryOS(new(150, 110), new(200, 110)); // on the message, over the canvas
        // A drag over the info message must not add a stroke, so there is still only the one line.
        Assert.Single(Host.Field<System.Collections.ICollection>(paint, "drawnLines"));
    });

    [Fact]
    public void BerryPaintShapesKeepTheirThicknessAndTransparencyAndClearEmptiesTheCanvas() => Host.Run(() =>
    {
        Host.OpenIcon<BerryPaint>(Host.StartBerryOS(), 1, 2);
        Host.ClickOnBerryOS(103, 51); // red
        Host.ClickOnBerryOS(302, 51); // Rect
        // One click per step: six clicks take the thickness from 2 to 8.
        for (int i = 0; i < 6; i++) Host.ClickOnBerryOS(354, 34); // thickness 2 -> 8
        Host.ClickOnBerryOS(354, 51); // 100% -> 10%
        Host.DragOnBerryOS(new(50, 100), new(150, 150));
        Host.ClickOnBerryOS(302, 34); // Circle
        // From 8, one more click wraps the thickness back to 1.
        Host.ClickOnBerryOS(354, 34); // thickness 8 -> 1
        Host.DragOnBerryOS(new(250, 120), new(280, 120));
        (Color[] pixels, int width) = Save();
        Color faint = Framework.Color98.Red * 0.1f;
        // The rectangle's top edge is screen y 100, which is canvas y 34. At thickness 8 it covers
        // y 31 and y 37.
        Assert.Equal(faint, pixels[31 * width + 96]); // 8 wide around the top edge at y 34
        Assert.Equal(faint, pixels[37 * width + 96]);
        // Canvas y 60 lies inside the rectangle, which is only an outline, so it stays empty.
        Assert.Equal(Color.Transparent, pixels[60 * width + 96]);
        // The circle is centred at canvas (246, 54) with radius 30, so its right edge is near x
        // 276. A 5x5 box around that point allows for how the edge is rasterized.
        Assert.Contains(faint, Enumerable.Range(52, 5).SelectMany(y => Enumerable.Range(274, 5).Select(x => pixels[y * width + x])));
        // The centre of the circle stays empty.
        Assert.Equal(Color.Transparent, pixels[54 * width + 246]);
        Host.ClickOnBerryOS(20, 34); // Clear
        Assert.All(Save().pixels, p => Assert.Equal(Color.Transparent, p));
    });

    [Fact]
    public void StrawberryClickerClicksBuysAndEarnsPerSecond() => Host.Run(() =>
    {
        PointsModule.SaveData.AddPoints(100);
        Host.OpenIcon<StrawberryClicker>(Host.StartBerryOS(), 2, 0);
        // With click power 1, ten clicks make 10 strawberries.
        for (int i = 0; i < 10; i++) Host.ClickOnBerryOS(110, 220);
        Assert.Equal(10, PointsModule.SaveData.StrawberryClickerAmount);
        StrawberryClickerBuilding patch = Assert.Single(PointsModule.SaveData.buildings);
        Host.Step();
        Host.ClickOnBerryOS(480, 50);
        Assert.Equal(1, patch.buildAmount);
        // Going from 10 to 0 shows that the first Patch cost exactly 10.
        Assert.Equal(0, PointsModule.SaveData.StrawberryClickerAmount);
        Assert.True(patch.buildCost > 10);
        Host.Step(60);
        // Sixty frames are taken as one second, so one Patch earns buildActualSPS, checked to six
        // places.
        Assert.Equal(patch.buildActualSPS, PointsModule.SaveData.StrawberryClickerAmount, 6);
        PointsModule.SaveData.StrawberryClickerAmount = 11;
        Host.Step();
        Host.ClickOnBerryOS(480, 50);
        Assert.Equal((2, 12u), (patch.buildAmount, patch.buildCost)); // 10 x 1.05^2, rounded up
    });

    [Fact]
    public void StrawberryClickerBuysOneBuildingPerClickAndWordsTheBillions() => Host.Run(() =>
    {
        PointsModule.SaveData.AddPoints(100);
        Lobby lobby = Host.StartBerryOS();
        StrawberryClicker app = Host.OpenIcon<StrawberryClicker>(lobby, 2, 0);
        // The amounts are raised one step at a time, with frames between, so each building's
        // button has been added when the click comes.
        PointsModule.SaveData.StrawberryClickerAmount = 20;
        Host.Step(2);
        PointsModule.SaveData.StrawberryClickerAmount = 1000; // the Pie Bakery's button is added below the Patch's
        Host.Step(2);
        Assert.Equal(2, PointsModule.SaveData.buildings.Count);
        // With 1000 in hand, one click buys exactly one Patch and nothing from the button below
        // it.
        Host.ClickOnBerryOS(480, 50);
        Assert.Equal(1, PointsModule.SaveData.buildings[0].buildAmount);
        // 2.5e9 has to be written out as "2.5 billion".
        PointsModule.SaveData.StrawberryClickerAmount = 2.5e9;
        Host.Step();
        string words = "2.5 billion strawberries";
        Point at = new(app.InnerDimensions.Left + 4, app.InnerDimensions.Top + 4);
        (bool[] shown, bool[] alone) = Host.TextPixels(lobby, Framework.Font3, words, at, Framework.Color98.Red, new(at.X, at.Y, Framework.Font3.MeasureWidth(words) + 12, 10));
        // The pixels in the text's box must match the words drawn alone, so nothing else is drawn
        // over them.
        Assert.Equal(alone, shown);
    });

    [Fact]
    public void StrawberryClickerUpgradesMultiplyClickPowerOnce() => Host.Run(() =>
    {
        PointsModule.SaveData.AddPoints(100);
        // Two Patches and four Farms, kept from earlier play, meet the upgrades' requirements.
        PointsModule.SaveData.buildings.Add(new BuildingType("Strawberry Patch") { buildAmount = 2 });
        PointsModule.SaveData.buildings.Add(new BuildingType("Strawberry Farm") { buildAmount = 4 });
        PointsModule.SaveData.StrawberryClickerAmount = 3500;
        Host.OpenIcon<StrawberryClicker>(Host.StartBerryOS(), 2, 0);
        Host.ClickOnBerryOS(244, 48); // Double Click Power; Triple moves up into its place
        Assert.Equal(2, PointsModule.SaveData.clickPower);
        // The slot below is empty now, so clicking there buys nothing.
        Host.ClickOnBerryOS(244, 93); // where Triple was
        Assert.Equal(2, PointsModule.SaveData.clickPower);
        Host.ClickOnBerryOS(244, 48); // Triple Click Power
        // A second click on the slot must not apply Triple again: power stays 2 x 3 = 6.
        Host.ClickOnBerryOS(244, 48);
        Assert.Equal(6, PointsModule.SaveData.clickPower);
        // The 3500 covered both upgrades exactly.
        Assert.Equal(0, PointsModule.SaveData.StrawberryClickerAmount, 6);
        Host.ClickOnBerryOS(110, 220);
        // One click now gives 6, the click power.
        Assert.Equal(6, PointsModule.SaveData.StrawberryClickerAmount, 6);
    });
}
