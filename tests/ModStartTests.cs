/*
 * Starts the mod in the test host and checks its lifecycle: both modules register, hooks and
 * Everest event handlers attach, and the sprite banks load. Unloading must remove every hook and
 * handler, and saved points and settings must come back after a fresh LoadMod. Two more tests
 * check which session fields survive a save and load, and that building the main menu loads the
 * Commodore 64 font.
 */
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Monocle;
using Xunit;

namespace CrossoverCollab.Tests;

public class ModStartTests
{
    /// <summary>
    /// Counts the non-null static delegate fields across every nested type of Everest.Events, so
    /// zero after unloading means no event handler stayed subscribed.
    /// </summary>
    private static int EverestEventSubscribers() => typeof(Everest.Events).GetNestedTypes()
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
        .Count(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && f.GetValue(null) != null);

    [Fact]
    public void EverestLoadsHooksAndUnloadsBothModules() => Host.Run(() =>
    {
        Assert.Contains(Everest.Modules, m => m is CrossoverCollabModule);
        Assert.Contains(Everest.Modules, m => m is PointsModule);
        Assert.True(On.HookList.TotalCount > 0);
        Assert.True(EverestEventSubscribers() > 0);
        SpriteBank bosses = Host.Field<SpriteBank>(typeof(CrossoverCollabModule), "CyretixBossBank");
        SpriteBank flames = Host.Field<SpriteBank>(typeof(CrossoverCollabModule), "FlameSprites");
        Assert.True(bosses.Create("skeletron").Animating);
        Assert.NotNull(flames.Create("deathPonNormal_0"));

        // Both values are checked again after the reload below, so they must survive the unload.
        PointsModule.SaveData.pointsTotal = 75;
        CrossoverCollabModule.Settings.PetEnabled = true;
        GameHost.SaveAndUnload();
        Assert.Empty(On.HookList.Subscribed);
        Assert.Equal(0, EverestEventSubscribers());

        Everest.Loader.LoadMod(Host.ModRoot, typeof(CrossoverCollabModule).Assembly);
        Assert.Equal(75, PointsModule.SaveData.pointsTotal);
        Assert.True(CrossoverCollabModule.Settings.PetEnabled);
    });

    [Fact]
    public void SessionKeepsSavedFieldsAndDropsYamlIgnoredOnes() => Host.Run(() =>
    {
        CrossoverCollabModule.Session.HasShadowDash = true;
        CrossoverCollabModule.Session.IsUsingComputer = true;
        CrossoverCollabModule.Instance.SaveSession(0);
        CrossoverCollabModule.Instance.LoadSession(0, false);
        Assert.True(CrossoverCollabModule.Session.HasShadowDash);
        // IsUsingComputer is expected to come back false, as a field left out of the saved
        // session.
        Assert.False(CrossoverCollabModule.Session.IsUsingComputer);
    });

    [Fact]
    public void MainMenuLoadsTheCommodoreFont() => Host.Run(() =>
    {
        Logger.Lines.Clear();
        // With the font cleared first, the assertion can only pass if CreateButtons loads it.
        CrossoverCollabModule.Instance.CommodoreFont = null;
        new OuiMainMenu().CreateButtons();
        Assert.Equal("Commodore 64", CrossoverCollabModule.Instance.CommodoreFont.Face);
        Assert.DoesNotContain(Logger.Lines, line => line.Contains("Failed to load Commodore font"));
    });
}
