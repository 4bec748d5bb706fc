/*
 * Checks that the crossover_wipes command plays Dadish wipes one after another and fills the
 * screen with their colour. It also checks that the Lua helpers wrap Lua functions as colliders
 * and a speed coroutine, and that ParseHexColor reads hex strings or returns the fallback.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Wipes;
using Celeste.Mod.Kelper.Mechanics;
using Microsoft.Xna.Framework;
using Monocle;
using NLua;
using Xunit;

namespace CrossoverCollab.Tests;

public class WipesAndLuaTests
{
    /// <summary>
    /// Reads the one pixel at 960,540, the middle of a 1920×1080 back buffer.
    /// </summary>
    private static Color ScreenCentre()
    {
        Color[] pixel = new Color[1];
        Engine.Instance.GraphicsDevice.GetBackBufferData(new Rectangle(960, 540, 1, 1), pixel, 0, 1);
        return pixel[0];
    }

    [Fact]
    public void CrossoverWipesCommandCyclesDadishWipesOverTheScreen() => Host.Run(() =>
    {
        Engine.Commands.ExecuteCommand("crossover_wipes", []);
        Host.Step();
        Assert.IsType<TestCrossoverWipes>(Engine.Scene);
        Host.Step(70);
        DadishWipe wipe = Assert.Single(Engine.Scene.Renderers.OfType<DadishWipe>());
        Assert.Equal(Calc.HexToColor("ff0034"), ScreenWipe.WipeColor);
        // These frames are rendered, so the pixel read next shows a wipe more than 80% through.
        Host.Step(50, render: true);
        Assert.True(wipe.Percent > 0.8f);
        Assert.Equal(Calc.HexToColor("ff0034"), ScreenCentre());
        Host.Step(20);
        // Twenty more frames end this wipe and start a new DadishWipe instance.
        Assert.NotSame(wipe, Assert.Single(Engine.Scene.Renderers.OfType<DadishWipe>()));
    });

    [Fact]
    public void LuaHelpersCallTheLuaFunctions() => Host.Run(() =>
    {
        Level level = Host.Enter("CrossoverCollab/2-Extras/LuaTest");
        using Lua lua = new();
        lua.DoString("touched = 0 function hit(dir) return dir.X > 0 end function touch(player) touched = touched + 1 end");
        // The 8×8 box sits 12 right of and 7 above the player, well inside the 40×40 player hitbox
        // added below.
        Entity target = new(Host.Player.Position + new Vector2(12, -7)) { Collider = new Hitbox(8, 8, -4, -4) };
        target.Add(CrossoverCollabModule.CreateNailColliderDelegate((LuaFunction)lua["hit"]));
        target.Add(CrossoverCollabModule.CreatePlayerCollider((LuaFunction)lua["touch"], new Hitbox(40, 40, -20, -20)));
        level.Add(target);
        Host.Step();
        Assert.True(Nail.NailCollide(Host.Player, Vector2.UnitX));
        // Lua returns touched as a double, counting the touch calls.
        Assert.True((double)lua["touched"] >= 1);

        Host.Player.Add(CrossoverCollabModule.PlayerSpeedCoroutine(Host.Player, -90));
        Host.Step(3);
        Assert.Equal(-90f, Host.Player.Speed.Y);
        Assert.Empty(CrossoverCollabModule.MakeEntityData().Values);
    });

    [Fact]
    public void ParseHexColorReadsSixAndEightDigitsAndFallsBack()
    {
        Assert.Equal(new Color(0x11, 0x84, 0x75), CrossoverCollabUtils.ParseHexColor("118475", Color.White));
        Assert.Equal(Color.FromNonPremultiplied(255, 0, 0, 128), CrossoverCollabUtils.ParseHexColor("ff000080", Color.White));
        Assert.Equal(Color.White, CrossoverCollabUtils.ParseHexColor("zz0000", Color.White));
        // Three digits are neither six nor eight, so the fallback is returned, just as for non-hex
        // characters.
        Assert.Equal(Color.White, CrossoverCollabUtils.ParseHexColor("fff", Color.White));
    }
}
