/*
 * Plays an end-of-level cutscene when its event trigger fires. It freezes the player in the dummy
 * state and starts them running right under a fade-out, then moves the camera onto the "fountain"
 * node. The player is placed just off the left edge of the view, and the scene fades back in. The
 * player walks into view, a dialogue plays with three callbacks, and OnEnd gives control back.
 */
using Celeste;
using FMOD.Studio;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.CrossoverCollab;
using MonoMod.Cil;
using System.Collections;
using System;
using Celeste.Mod.Entities;


namespace Celeste.Mod.CrossoverCollab;

[CustomEvent("CrossoverCollab/DeltaruneEndCutscene")]
public class DeltaruneEndCutscene : CutsceneEntity {
    private Player player;

    public DeltaruneEndCutscene(EventTrigger trigger, Player player, string eventID) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        Add(new Coroutine(Cutscene(level)));
    }

    /// <summary>
    /// Moves for a set time rather than to a point. Speed eases toward facing times 90, so Right
    /// (1) gives 90 px/s, reached from rest in 0.09 s at 1000 px/s².
    /// </summary>
    public IEnumerator TimeBasedRunTo(float time, Facings facing, bool fastAnim = false) {
        player.StateMachine.State = Player.StDummy;

        player.DummyMoving = true;

        if (fastAnim) {
            player.Sprite.Play("runFast");
        } else if (!player.Sprite.LastAnimationID.StartsWith("run")) {
            player.Sprite.Play("runSlow");
        }

        player.Facing = facing;

        while (time > 0) {
            player.Speed.X = Calc.Approach(player.Speed.X, (int)facing * 90f, 1000f * Engine.DeltaTime);

            time -= Engine.DeltaTime;
            yield return null;
        }

        player.Sprite.Play("idle");

        player.DummyMoving = false;
    }

    public IEnumerator TimeBasedWalkTo(float time, Facings facing) {
        player.DummyMoving = true;
        // Auto-animation is off so the dummy state does not replace "walk"; it is restored below.
        player.DummyAutoAnimate = false;
        player.Facing = facing;
        player.Sprite.Play("walk");

        while (time > 0) {
            player.Speed.X = Calc.Approach(player.Speed.X, (int)facing * 40f, 1000f * Engine.DeltaTime);

            time -= Engine.DeltaTime;
            yield return null;
        }

        player.Sprite.Rate = 1;
        player.Sprite.Play("idle");
        player.DummyAutoAnimate = true;

        player.DummyMoving = false;
    }

    public IEnumerator Cutscene(Level level) {
        player.StateMachine.State = Player.StDummy;

        // The lock keeps other code from changing the state until OnEnd releases it.
        player.StateMachine.Locked = true;

        CutsceneNode fountainNode = CutsceneNode.Find("fountain");

        // Runs alongside the wipe, so the player moves while the screen fades out.
        Add(new Coroutine(TimeBasedRunTo(.5f, Facings.Right)));

        FadeWipe wipe = new FadeWipe(level, false, null) {
            Duration = .5f,
            EndTimer = .6f
        };

        yield return wipe.Wait();

        // Centres the view on the node, then clamps it to the room's 320×180 bounds. A node 100 px
        // inside the left edge gives X = Left−60, which is clamped to Left.
        level.Camera.Position = fountainNode.Position - new Vector2(level.Camera.Viewport.Width / 2f, level.Camera.Viewport.Height / 2f);

        level.Camera.X = Calc.Clamp(level.Camera.X, level.Bounds.Left, level.Bounds.Right - 320);
        level.Camera.Y = Calc.Clamp(level.Camera.Y, level.Bounds.Top, level.Bounds.Bottom - 180);

        // The player starts two widths off-screen so the walk brings them into view.
        player.Position.X = level.Camera.Left - player.Width * 2;

        wipe = new FadeWipe(level, true, null) {
            Duration = 3f,
            EndTimer = 3f
        };

        yield return wipe.Wait();

        Add(new Coroutine(TimeBasedWalkTo(1f, Facings.Right))); //walk to the right a bit

        yield return 1f;

        // The three coroutines run when the dialogue reaches its triggers, in the order they are
        // passed.
        yield return Textbox.Say("CC_Inferno_Deltarune_End", MoveABit, HeartPulse, HeartRip);

        yield return 2f;

        EndCutscene(level);
    }

    private IEnumerator MoveABit() {
        yield return TimeBasedWalkTo(.5f, Facings.Right);
    }

    private IEnumerator HeartPulse() {
        yield return null;
    }

    private IEnumerator HeartRip() {
        yield return null;
    }

    public override void OnEnd(Level level) {
        // Unlocks first, because a locked state machine ignores the state change on the next line.
        player.StateMachine.Locked = false;

        player.StateMachine.State = Player.StNormal;
    }
}
