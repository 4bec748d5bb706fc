using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverCollab;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Monocle;
using Xunit;

namespace CrossoverCollab.Tests;

public class ModStartTests
{
    [Fact]
    public void EverestCreatesBothModulesAndTheConsoleRaisesPoints() => Host.Run(() =>
    {
        Assert.Contains(Everest.Modules, m => m is CrossoverCollabModule);
        Assert.Contains(Everest.Modules, m => m is PointsModule);
        Engine.Commands.ExecuteCommand("crossover_give_points", ["60"]);
        Assert.Equal(60, PointsModule.SaveData.pointsTotal);
    });
}
