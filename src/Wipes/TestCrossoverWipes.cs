/*
 * Adds a console command that opens a scene looping DadishWipe. It alternates between two colours
 * forever, showing the colour of the last wipe to finish as the background.
 */
using Celeste.Mod.CrossoverCollab.Wipes;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace Celeste.Mod.CrossoverCollab.Wipes;
public class TestCrossoverWipes : Scene
{
    [Command("crossover_wipes", "tests the crossover collab wipes")]
    private static void Cmd_TestCrossoverWipes(bool wipeIn = false, float dur = 1.0f)
    {
        Engine.Scene = new TestCrossoverWipes(wipeIn, dur);
    }
    private Coroutine coroutine;
    private Color lastColor = Color.White;
    public TestCrossoverWipes(bool wipeIn, float dur)
    {
        // The coroutine is not added to the scene as a component, so Update has to advance it by
        // hand.
        coroutine = new Coroutine(routine(wipeIn, dur));
    }

    private IEnumerator routine(bool wipeIn, float dur)
    {
        // Waits one second, then starts each wipe and waits its full duration before starting the
        // next one.
        yield return 1f;
        while (true)
        {
            ScreenWipe.WipeColor = Calc.HexToColor("ff0034");
            new DadishWipe(this, wipeIn).Duration = dur;
            yield return dur;
            // Records the colour once its wipe has finished, so the next wipe plays over that same
            // colour.
            lastColor = ScreenWipe.WipeColor;
            ScreenWipe.WipeColor = Calc.HexToColor("0b0960");
            new DadishWipe(this, wipeIn).Duration = dur;
            yield return dur;
            lastColor = ScreenWipe.WipeColor;
        }


    }
    public override void Update()
    {
        base.Update();
        coroutine.Update();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Render()
    {
        Draw.SpriteBatch.Begin();

        // Paints the background first, so base.Render draws the scene's own rendering on top of
        // it.
        Draw.Rect(-1f, -1f, 1920, 1080, lastColor);

        Draw.SpriteBatch.End();

        base.Render();
    }
}
