/*
 * Runs a boss fight in which the player hurts the boss with dash attacks, loose bombs and, at the
 * end, spawned hands. A Monocle StateMachine drives it, and all of its callbacks share one set of
 * timed-move fields (startPos, target, fullPath, moveTimer, moveTime). Most states steer through
 * MoveTo, which either collides with solids and latches collidedX/collidedY or, while Collidable
 * is false, sets the center directly. Hits go through doHit or straight to damage, which lowers
 * health and lets phaseCheck raise the phase at 20, 8 and 3 health. The phase picks the state that
 * idles and lunges fall back to. Death sets session flags, autosaves and removes the boss.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using Celeste.Mod.XaphanHelper.Entities;
using VivHelper.Entities;

namespace Celeste.Mod.CrossoverCollab.Terraria {
    public class Skeletron : Actor {

        /// <summary>
        /// State indices for the StateMachine. The machine is built with 11 slots because the
        /// largest index is 10, so adding a state needs a larger size.
        /// </summary>
        private const int state_GoTo = 0,
            state_IdleRoar = 1,
            state_FollowPlayer = 2,
            state_LungeAttack = 3,
            state_WaitDash = 4,
            state_AnvilAttack = 5,
            state_FrisbeeAttack = 6,
            state_AvoidPlayer = 7,
            state_HandAttack = 8,
            state_Stunned = 9,
            state_Dead = 10;

        /// <summary>
        /// FlashColor is used by HitRoutine. IceColor tints the boss while it charges or moves
        /// invincibly, and StunColor while it is stunned or dodging.
        /// </summary>
        private readonly Color FlashColor = new Color(255, 166, 166),
            IceColor = new Color(103, 193, 255),
            StunColor = new Color(236, 226, 193);

        private const string Blink_Sound = "event:/CC/CC_CyretixDiamond_sounds/Eyeflash",
            Crack_Sound = "event:/GameHelper/swingblock/hit";

        private StateMachine stateMachine;
        /// <summary>
        /// Every timed move places the center at startPos + fullPath * ease(moveTimer / moveTime),
        /// where fullPath is target minus startPos. homePos holds the constructor's target and is
        /// reused when a phase change sends the boss back.
        /// </summary>
        private Vector2 startPos, target, fullPath, homePos;
        /// <summary>
        /// stunHits is reset when a stun begins and raised by every damage call. Three hits end the
        /// stun early.
        /// </summary>
        private int health, stunHits;
        private int nextState;
        private Ease.Easer easing;
        /// <summary>
        /// hitTimer and lungeCooldown drop every frame in Update and may go negative. Damage sets
        /// hitTimer to 0.4 s, which blocks contact and bomb hits for that long.
        /// </summary>
        private float moveTime, moveTimer, hitTimer, lungeCooldown, abovePlayerTimer;
        private Sprite sprite;
        private Wiggler wigglerY;
        /// <summary>
        /// centerOffset turns a center target into a Position delta for MoveH/MoveV.
        /// renderPositionOffset is the sprite's current bob or shake; each writer subtracts the old
        /// value before adding the new one, so offsets never pile up.
        /// </summary>
        private Vector2 centerOffset, renderPositionOffset;
        private float speed;
        /// <summary>
        /// lunged marks a ground slam from FollowPlayer and bigLunged a finished LungeAttack.
        /// Either keeps the boss rising until it is above Y 408. bumpSoundPlayed limits the crack
        /// sound to once per attack.
        /// </summary>
        private bool lunged, bigLunged, bumpSoundPlayed;
        /// <summary>
        /// MoveTo latches these to true when a move is blocked on that axis. Only the Begin methods
        /// of the lunge, anvil and frisbee attacks clear them, and those attacks read them to
        /// detect impact.
        /// </summary>
        private bool collidedX, collidedY;
        /// <summary>
        /// doHit ignores hits while this is set. damage does not check it, so the hand contact in
        /// phase 3 still lands.
        /// </summary>
        private bool invincible;
        /// <summary>
        /// True once AvoidPlayerRoutine has started a volley. Clearing it makes the routine start
        /// another.
        /// </summary>
        private bool shooting;
        /// <summary>
        /// Non-null while the end-of-lunge fade runs. This stops LungeAttackUpdate from moving the
        /// boss or starting the fade twice.
        /// </summary>
        private Coroutine lungeEnd;
        /// <summary>
        /// Sign of the last horizontal direction toward the target in FollowPlayer. A change caps
        /// speed so the boss turns slowly.
        /// </summary>
        private int moveDirection;
        private int phase;
        /// <summary>
        /// Picks the next phase-1 attack: a frisbee after an anvil, otherwise an anvil, so the
        /// first is an anvil. It also sets the direction of the stun drift.
        /// </summary>
        private bool lastAttackWasAnvil;
        /// <summary>
        /// Set by AvoidPlayerBegin and by every damage call. AvoidPlayerUpdate consumes it to
        /// choose a new spot and reset the volley.
        /// </summary>
        private bool avoidHit;
        /// <summary>
        /// State taken after an idle roar and after a lunge. It is read from phase on each use, so
        /// it follows phaseCheck at once.
        /// </summary>
        private int standardState => phase switch {
            0 => state_FollowPlayer,
            1 => state_WaitDash,
            2 => state_AvoidPlayer,
            _ => state_HandAttack
        };

        private Color mainColor;

        private SkeletronHand hand;

        public Skeletron(Vector2 position, Vector2 target) : base(position) {
            // The body hitbox is used for solids and bombs. The player contact box is 2 px smaller
            // on every side.
            Collider = new Hitbox(28f, 48f);
            Add(new Coroutine(FightRoutine()));
            Add(new PlayerCollider(onPlayer, new Hitbox(24f, 44f, 2f, 2f)));
            Add(sprite = CrossoverCollabModule.CyretixBossBank.Create("skeletron"));
            // The wiggler lasts float.MaxValue seconds, so the 3 px vertical bob continues until
            // an attack stops it.
            Add(wigglerY = Wiggler.Create(float.MaxValue, 0.4f, p => {
                sprite.RenderPosition -= renderPositionOffset;
                renderPositionOffset = new Vector2(0f, 3f * p);
                sprite.RenderPosition += renderPositionOffset;
            }, start: true, visibleOnly: false));
            // Fixed shift that aligns the sprite with the hitbox, kept separate from
            // renderPositionOffset.
            sprite.RenderPosition -= new Vector2(18f, 7.75f);
            Depth = 10;
            // For the 28x48 hitbox at zero offset this is (14, 24).
            centerOffset = Center - Position;

            homePos = target;

            health = 30;
            phase = 0;
            lastAttackWasAnvil = false;
            mainColor = Color.White;

            // While this is false, MoveTo sets the center directly instead of moving against
            // solids. GoToEnd turns it on after the opening approach.
            Collidable = false;

            // No state has begun yet. The opening move is set up by the GoTo call at the end of
            // the constructor.
            stateMachine = new StateMachine(11) { state = -1 };
            stateMachine.SetCallbacks(state_GoTo, GoToUpdate, null, GoToBegin, GoToEnd);
            // States that use EmptyUpdate stay in place until their coroutine sets State itself.
            stateMachine.SetCallbacks(state_IdleRoar, EmptyUpdate, IdleRoarRoutine);
            stateMachine.SetCallbacks(state_FollowPlayer, FollowPlayerUpdate, null, FollowPlayerBegin);
            stateMachine.SetCallbacks(state_LungeAttack, LungeAttackUpdate, LungeAttackRoutine, LungeAttackBegin, LungeAttackEnd);
            stateMachine.SetCallbacks(state_WaitDash, WaitDashUpdate, null, WaitDashBegin);
            stateMachine.SetCallbacks(state_AnvilAttack, AnvilAttackUpdate, AnvilAttackRoutine, AnvilAttackBegin, AnvilAttackEnd);
            stateMachine.SetCallbacks(state_FrisbeeAttack, FrisbeeAttackUpdate, FrisbeeAttackRoutine, FrisbeeAttackBegin, FrisbeeAttackEnd);
            stateMachine.SetCallbacks(state_AvoidPlayer, AvoidPlayerUpdate, AvoidPlayerRoutine, AvoidPlayerBegin, AvoidPlayerEnd);
            stateMachine.SetCallbacks(state_HandAttack, HandAttackUpdate, HandAttackRoutine, HandAttackBegin);
            stateMachine.SetCallbacks(state_Stunned, EmptyUpdate, StunnedRoutine, StunnedBegin, StunnedEnd);
            stateMachine.SetCallbacks(state_Dead, EmptyUpdate, null, DeadBegin);
            Add(stateMachine);

            // GoTo only records the destination, next state, duration and easing. GoToBegin reads
            // them when the machine enters state_GoTo.
            GoTo(target, state_IdleRoar, 2.5f);
        }

        /// <summary>
        /// Replaces the sprite with a dispersing copy, records the win and clears the fight flags,
        /// then autosaves before removing the boss.
        /// </summary>
        private void DeadBegin() {
            sprite.Color = Color.White;
            Scene.Add(new DisperseImage(Position + new Vector2(-18f, -5f), -Vector2.UnitY, sprite.Origin, Vector2.One, sprite.Texture));

            SceneAs<Level>().Session.SetFlag("PileOfBonesBeaten");
            SceneAs<Level>().Session.SetFlag("canEnterInDungeon");
            SceneAs<Level>().Session.SetFlag("awokenpileofbones", false);
            SceneAs<Level>().Session.SetFlag("skeletronHandHint", false);
            SceneAs<Level>().AutoSave();

            RemoveSelf();
        }

        /// <summary>
        /// In phase 3 only the hand can hurt the boss. Once HandAttackRoutine makes the boss
        /// collidable, a hand spawns at X -9860 on the player's row whenever none exists. A hand
        /// that has left the scene is forgotten so that a new one can spawn.
        /// </summary>
        private int HandAttackUpdate() {
            if (hand != null && hand.Scene == null)
                hand = null;
            if (Collidable && hand == null) {
                Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
                Scene.Add(hand = new SkeletronHand(new Vector2(-9860f, player.Y)));
            }
            // Contact with a collidable hand calls damage directly, which bypasses the invincible
            // check in doHit.
            if (hand != null && hand.Collidable && CollideCheck(hand)) {
                Audio.Play("event:/CC/CC_CyretixDiamond_sounds/SkeletronHit");
                hand.Hit();
                damage();
                // Health is 3 when this phase starts, so the animations played are crack2, crack1
                // and then crack0, just before death.
                sprite.Play("crack" + health);
                if (health == 0)
                    return state_Dead;
            }
            // Every 0.05 s the previous shake offset is removed and a new small random one is
            // applied.
            if (Scene.OnInterval(0.05f)) {
                sprite.RenderPosition -= renderPositionOffset;
                renderPositionOffset = new Vector2(Calc.Range(Calc.Random, -1, 1), Calc.Range(Calc.Random, -1, 1));
                sprite.RenderPosition += renderPositionOffset;
            }
            return state_HandAttack;
        }

        /// <summary>
        /// Moves at up to 6 px per frame toward X -10155, 4 px above home, while fading to the ice
        /// tint over 10 frames. It then pads the time spent in the second approach loop to at least
        /// 2 s before turning collidable. For example, 0.5 s of approach adds a 1.5 s wait.
        /// </summary>
        private IEnumerator HandAttackRoutine() {
            mainColor = IceColor;
            target = new Vector2(-10155f, homePos.Y - 4f);
            for (int i = 0; i < 10; i++) {
                sprite.Color = Color.Lerp(StunColor, IceColor, i / 10f);
                if (i == 4) {
                    sprite.Play("blink");
                    Audio.Play(Blink_Sound);
                }
                MoveTo(Calc.Approach(Center, target, 6f));
                yield return null;
            }
            float waitTime = 0f;
            // Calc.Approach lands exactly on the target, so exact equality ends the loop.
            while (!Center.Equals(target)) {
                MoveTo(Calc.Approach(Center, target, 6f));
                yield return null;
                waitTime += Engine.DeltaTime;
            }
            if (waitTime < 2f)
                yield return 2f - waitTime;
            Collidable = true;
        }

        /// <summary>
        /// With Collidable false and invincible true, neither the player nor doHit can touch the
        /// boss until the routine finishes. DeadBegin clears the hint flag set here.
        /// </summary>
        private void HandAttackBegin() {
            wigglerY.Stop();
            Collidable = false;
            invincible = true;
            Audio.Play("event:/CC/CC_CyretixDiamond_sounds/Roar");
            SceneAs<Level>().Session.SetFlag("skeletronHandHint");
        }

        #region No Colliding

        /// <summary>
        /// On entry and after each hit, avoidHit triggers a new destination at 4 px above home. The
        /// boss goes to X -9909 when the player is left of X -10027, otherwise to X -10155, gliding
        /// with SineInOut over moveTime.
        /// </summary>
        private int AvoidPlayerUpdate() {
            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
            if (avoidHit) {
                avoidHit = false;
                moveTimer = 0f;
                startPos = Center;
                target = new Vector2(player.X < -10027f? -9909 : -10155, homePos.Y - 4f);
                fullPath = target - startPos;
                // Removes every entity of the first tracked type whose name ends in BadelineShot.
                // It also clears the awoken flags and shooting, so the routine begins a fresh
                // volley.
                foreach (Type t in SceneAs<Level>().Tracker.Entities.Keys) {
                    if (t.ToString().EndsWith("BadelineShot")) {
                        SceneAs<Level>().Tracker.Entities[t].ForEach(e => e.RemoveSelf());
                        break;
                    }
                }
                shooting = false;
                Session session = SceneAs<Level>().Session;
                session.SetFlag("awokenA", false);
                session.SetFlag("awokenB", false);
                session.SetFlag("awokenC", false);
                session.SetFlag("awokenD", false);
            }
            if (moveTimer < moveTime) {
                moveTimer += Engine.DeltaTime;
                MoveTo(startPos + (fullPath * Ease.SineInOut(moveTimer / moveTime)));
            }
            if (Scene.OnInterval(0.05f)) {
                sprite.RenderPosition -= renderPositionOffset;
                renderPositionOffset = new Vector2(Calc.Range(Calc.Random, -1, 1), Calc.Range(Calc.Random, -1, 1));
                sprite.RenderPosition += renderPositionOffset;
            }
            return state_AvoidPlayer;
        }

        /// <summary>
        /// Fades to the stun tint, pauses 1.5 s, then loops until the state changes. Each time
        /// shooting is false it waits 0.5 s, raises the four preAwoken flags for 0.175 s, waits
        /// another 0.025 s and raises the four awoken flags. Those stay set until a hit or
        /// AvoidPlayerEnd clears them.
        /// </summary>
        private IEnumerator AvoidPlayerRoutine() {
            mainColor = StunColor;
            for (int i = 0; i < 6; i++) {
                sprite.Color = Color.Lerp(Color.White, StunColor, i / 6f);
                yield return null;
            }
            yield return 1.5f;
            Session session = SceneAs<Level>().Session;
            while (true) {
                if (!shooting) {
                    shooting = true;
                    yield return 0.5f;
                    session.SetFlag("preAwokenA", true);
                    session.SetFlag("preAwokenD", true);
                    session.SetFlag("preAwokenB", true);
                    session.SetFlag("preAwokenC", true);
                    yield return 0.175f;
                    session.SetFlag("preAwokenA", false);
                    session.SetFlag("preAwokenD", false);
                    session.SetFlag("preAwokenB", false);
                    session.SetFlag("preAwokenC", false);
                    yield return 0.025f;
                    session.SetFlag("awokenA", true);
                    session.SetFlag("awokenD", true);
                    session.SetFlag("awokenB", true);
                    session.SetFlag("awokenC", true);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Stops the bob and removes its offset so the shake starts from the base position.
        /// avoidHit makes the first Update choose a destination.
        /// </summary>
        private void AvoidPlayerBegin() {
            avoidHit = true;
            moveTime = 1f;
            wigglerY.Stop();
            sprite.RenderPosition -= renderPositionOffset;
            sprite.Play("stun");
            renderPositionOffset = default;
            shooting = false;
        }

        /// <summary>
        /// Removes the shots and clears every flag the routine may have raised, so none stay set
        /// after the state ends.
        /// </summary>
        private void AvoidPlayerEnd() {
            foreach (Type t in SceneAs<Level>().Tracker.Entities.Keys) {
                if (t.ToString().EndsWith("BadelineShot")) {
                    SceneAs<Level>().Tracker.Entities[t].ForEach(e => e.RemoveSelf());
                    break;
                }
            }
            shooting = false;
            Session session = SceneAs<Level>().Session;
            session.SetFlag("preAwokenA", false);
            session.SetFlag("preAwokenB", false);
            session.SetFlag("preAwokenC", false);
            session.SetFlag("preAwokenD", false);
            session.SetFlag("awokenA", false);
            session.SetFlag("awokenB", false);
            session.SetFlag("awokenC", false);
            session.SetFlag("awokenD", false);
            sprite.Play("idle");
        }

        #endregion

        #region Frisbee

        private int FrisbeeAttackUpdate() {
            // The stun starts as soon as MoveTo reports a blocked horizontal move.
            if (collidedX) {
                return state_Stunned;
            }

            return state_FrisbeeAttack;
        }

        /// <summary>
        /// First flies to (-10161, 424) over 1 s while not collidable, passing through solids.
        /// Then, invincible and collidable, it sweeps right to X -9903 with SineOut and runs the
        /// same easing backward. Any solid met during the collidable sweeps sets collidedX.
        /// </summary>
        private IEnumerator FrisbeeAttackRoutine() {
            moveTime = 1f;
            moveTimer = 0f;
            startPos = Center;
            target = new Vector2(-10161f, 424f);
            fullPath = target - startPos;
            while (moveTimer < moveTime) {
                moveTimer += Engine.DeltaTime;
                MoveTo(startPos + (fullPath * Ease.CubeInOut(moveTimer / moveTime)));
                yield return null;
            }
            mainColor = IceColor;
            for (int i = 0; i < 10; i++) {
                sprite.Color = Color.Lerp(Color.White, IceColor, i / 10f);
                if (i == 4) {
                    sprite.Play("blink");
                    Audio.Play(Blink_Sound);
                }
                yield return null;
            }
            invincible = true;
            Collidable = true;
            moveTime = 1f;
            moveTimer = 0f;
            startPos = new Vector2(-10161f, 424f);
            target = new Vector2(-9903f, 424f);
            fullPath = target - startPos;
            while (moveTimer < moveTime) {
                // Approach keeps moveTimer from passing 1, so the reverse pass starts exactly at
                // the far end.
                moveTimer = Calc.Approach(moveTimer, moveTime, Engine.DeltaTime);
                MoveTo(startPos + (fullPath * Ease.SineOut(moveTimer / moveTime)));
                yield return null;
            }
            // Shifting the start 8 px left makes the reverse pass end 8 px past the original
            // start, at X -10169.
            startPos -= 8f * Vector2.UnitX;
            fullPath = target - startPos;
            // As moveTimer falls from 1 to 0, the eased position runs from the target back to the
            // shifted start.
            while (moveTimer > 0f) {
                moveTimer = Calc.Approach(moveTimer, 0f, Engine.DeltaTime);
                MoveTo(startPos + fullPath * Ease.SineOut(moveTimer / moveTime));
                yield return null;
            }
        }

        private void FrisbeeAttackBegin() {
            // Lifts the boss 3 px and clears the impact flags before the routine starts.
            MoveTo(Center - 3f * Vector2.UnitY);
            bumpSoundPlayed = false;
            collidedX = collidedY = false;
            wigglerY.Stop();
            sprite.RenderPosition -= renderPositionOffset;
            renderPositionOffset = default;
            lastAttackWasAnvil = false;
            Collidable = false;
        }

        private void FrisbeeAttackEnd() {
            invincible = false;
            wigglerY.Start();
            Collidable = true;
        }
        #endregion

        #region Stunned

        /// <summary>
        /// Continues the drift that StunnedBegin set up (CubeOut over 1 s) while fading to the stun
        /// tint. It then holds until 2 s after the drift ends or until three hits land. After 1.5 s
        /// or two hits it switches to the idle animation, and it finally returns to WaitDash.
        /// </summary>
        private IEnumerator StunnedRoutine() {
            mainColor = StunColor;
            for (int i = 0; i < 6; i++) {
                sprite.Color = Color.Lerp(IceColor, StunColor, i / 6f);
                moveTimer += Engine.DeltaTime;
                MoveTo(startPos + (fullPath * Ease.CubeOut(moveTimer / moveTime)));
                yield return null;
            }
            while (moveTimer < moveTime) {
                moveTimer += Engine.DeltaTime;
                MoveTo(startPos + (fullPath * Ease.CubeOut(moveTimer / moveTime)));
                yield return null;
            }
            while (moveTimer < moveTime + 2f && stunHits < 3) {
                moveTimer += Engine.DeltaTime;
                if (moveTimer >= moveTime + 1.5f || stunHits >= 2)
                    sprite.Play("idle");
                yield return null;
            }
            mainColor = Color.White;
            for (int i = 0; i < 2; i++) {
                // i / 3f only reaches one third of the way. StunnedEnd sets plain white when the
                // state changes.
                sprite.Color = Color.Lerp(StunColor, Color.White, i / 3f);
                yield return null;
            }
            stateMachine.State = state_WaitDash;
        }

        private void StunnedBegin() {
            sprite.Play("stun");
            stunHits = 0;
            startPos = Center;
            // After an anvil the boss drifts straight to Y 407. After a frisbee it drifts 13 px
            // right toward Y 414.
            target = new Vector2(lastAttackWasAnvil ? Center.X : Center.X + 13f, lastAttackWasAnvil ? 407f : 414f);
            fullPath = target - startPos;
            moveTimer = 0f;
            moveTime = 1f;
        }

        private void StunnedEnd() {
            mainColor = Color.White;
            sprite.Color = Color.White;
            sprite.Play("idle");
        }
        #endregion

        #region Anvil

        /// <summary>
        /// Once the routine sets invincible, the boss drops 8 px per frame. While not collidable it
        /// is placed through solids; on the first frame its hitbox overlaps no Solid it turns
        /// collidable. From then on MoveV stops at the next solid below and sets collidedY, which
        /// starts the stun.
        /// </summary>
        private int AnvilAttackUpdate() {
            if (invincible) {
                MoveTo(Center + 8f * Vector2.UnitY);
                if (!CollideCheck<Solid>()) {
                    Collidable = true;
                    Depth = 10;
                }
            }
            if (collidedY) {
                return state_Stunned;
            }

            return state_AnvilAttack;
        }

        /// <summary>
        /// Follows the player's X, clamped to [-10161, -9903], at Y 325, moving up to 4 px per
        /// frame. It re-reads the player each frame until the boss sits exactly on the target, then
        /// fades to ice and arms the drop. The local target shadows the field and leaves the field
        /// unchanged.
        /// </summary>
        private IEnumerator AnvilAttackRoutine() {
            Vector2 target;
            Player player;
            Vector2 center;
            do {
                player = SceneAs<Level>().Tracker.GetEntity<Player>();
                target = new Vector2(Calc.Clamp(player.Center.X, -10161f, -9903f), 325f);
                MoveTo(Calc.Approach(Center, target, 4f));
                yield return null;
                center = Center;
            } while (!center.Equals(target));
            mainColor = IceColor;
            for (int i = 0; i < 10; i++) {
                sprite.Color = Color.Lerp(Color.White, IceColor, i / 10f);
                if (i == 4) {
                    sprite.Play("blink");
                    Audio.Play(Blink_Sound);
                }
                yield return null;
            }
            invincible = true;
        }

        private void AnvilAttackBegin() {
            MoveTo(Center - 3f * Vector2.UnitY);
            bumpSoundPlayed = false;
            collidedX = collidedY = false;
            wigglerY.Stop();
            sprite.RenderPosition -= renderPositionOffset;
            renderPositionOffset = default;
            Collidable = false;
            // Depth -10000 draws the boss in front while it passes through solids.
            // AnvilAttackUpdate or AnvilAttackEnd restores 10.
            Depth = -10000;
            lastAttackWasAnvil = true;
        }

        private void AnvilAttackEnd() {
            invincible = false;
            wigglerY.Start();
            Collidable = true;
            Depth = 10;
        }
        #endregion

        #region Wait Dash
        /// <summary>
        /// Drifts toward the player at 1.4 px per frame but never aims below Y 404. The probe
        /// places the hitbox's top-left at Center plus 20 px down, which is 14 px right of and 44
        /// px below the current hitbox. Overlap time adds up without resetting, and after 1 s in
        /// total the lunge starts.
        /// </summary>
        private int WaitDashUpdate() {
            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
            target = player.Center;
            target.Y = Calc.Min(target.Y, 404f);
            MoveTo(Calc.Approach(Center, target, 1.4f));
            if (CollideCheck<Player>(Center + 20f * Vector2.UnitY)) {
                abovePlayerTimer += Engine.DeltaTime;
            }
            if (abovePlayerTimer >= 1f) {
                return state_LungeAttack;
            }

            return state_WaitDash;
        }

        private void WaitDashBegin() {
            speed = 0f;
            abovePlayerTimer = 0f;
        }
        #endregion

        #region Lunge
        /// <summary>
        /// The boss moves only after LungeAttackRoutine sets invincible, along fullPath with
        /// CubeIn. The lunge ends when the timer completes or when both axes have been blocked.
        /// lungeEnd ensures the end routine starts only once.
        /// </summary>
        private int LungeAttackUpdate() {
            if (invincible && lungeEnd == null) {
                moveTimer = Calc.Approach(moveTimer, moveTime, Engine.DeltaTime);
                MoveTo(startPos + (fullPath * Ease.CubeIn(moveTimer / moveTime)));
            }
            if (lungeEnd == null && ((moveTimer >= moveTime) || (collidedX && collidedY))) {
                Add(lungeEnd = new Coroutine(LungeEndRoutine()));
            }
            return state_LungeAttack;
        }

        /// <summary>
        /// Stops the bob and fades to ice over 10 frames. In phase 0 the boss aims past the player
        /// by half the distance after a 0.2 s warning: a boss at (0,0) and a player at (100,40)
        /// give a target of (150,60). In later phases the target is 25 px straight down. Setting
        /// invincible last is what lets Update start moving.
        /// </summary>
        private IEnumerator LungeAttackRoutine() {
            wigglerY.Stop();
            sprite.RenderPosition -= renderPositionOffset;
            renderPositionOffset = default;
            mainColor = IceColor;
            for (int i = 0; i < 10; i++) {
                sprite.Color = Color.Lerp(Color.White, IceColor, i / 10f);
                if (i == 4 && phase == 1) {
                    sprite.Play("blink");
                    Audio.Play(Blink_Sound);
                }
                yield return null;
            }
            if (phase == 0) {
                sprite.Play("blink");
                Audio.Play(Blink_Sound);
                target = SceneAs<Level>().Tracker.GetEntity<Player>().Center;
                target += 0.5f * (target - Center);
                yield return 0.2f;
            } else {
                target = Center + Vector2.UnitY * 25f;
            }
            startPos = Center;
            fullPath = target - Center;
            invincible = true;
        }

        /// <summary>
        /// Fades back to white while the boss can be hit again, then switches to standardState.
        /// That switch runs LungeAttackEnd, which removes this coroutine and clears lungeEnd.
        /// </summary>
        private IEnumerator LungeEndRoutine() {
            invincible = false;
            mainColor = Color.White;
            for (int i = 0; i < 10; i++) {
                sprite.Color = Color.Lerp(IceColor, Color.White, i / 10f);
                yield return null;
            }
            stateMachine.State = standardState;
            lungeEnd = null;
        }

        private void LungeAttackBegin() {
            moveTimer = 0f;
            // Phase-0 lunges take 1 s, and later lunges take 0.15 s.
            moveTime = phase == 0 ? 1f : 0.15f;
            bumpSoundPlayed = false;
            collidedX = collidedY = false;
        }

        private void LungeAttackEnd() {
            invincible = false;
            mainColor = Color.White;
            sprite.Color = Color.White;
            lungeEnd?.RemoveSelf();
            lungeEnd = null;
            wigglerY.Start();
            // The cooldown spaces out lunges. bigLunged makes FollowPlayer rise above Y 408 before
            // it can lunge at a distance again.
            lungeCooldown = 2.5f;
            lunged = false;
            bigLunged = true;
        }
        #endregion

        #region Follow Player

        /// <summary>
        /// Chases the player with the target Y capped at 407. Speed eases toward 1 px per frame
        /// when the boss is slow (speed at most 1.1) and within 130 px, otherwise toward 2. Once
        /// the boss is faster than 1.1, it keeps accelerating to 2 even up close.
        /// </summary>
        private int FollowPlayerUpdate() {
            float speedTarget;
            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
            target = player.Center;
            target.Y = Calc.Min(target.Y, 407f);
            if (speed <= 1.1f && (player.Center - Center).Length() <= 130f) {
                speedTarget = 1f;
            } else {
                speedTarget = 2f;
            }
            speed = Calc.Approach(speed, speedTarget, 0.05f);
            Vector2 destination = Calc.Approach(Center, target, speed);
            // On turning around, speed is capped at 1 and the step is recomputed with the lower
            // speed.
            if (moveDirection != Math.Sign(target.X - Center.X)) {
                moveDirection = Math.Sign(target.X - Center.X);
                speed = Calc.Min(speed, 1f);
                destination = Calc.Approach(Center, target, speed);
            }
            // After a slam or lunge the boss rises by speed each frame. Once above Y 408 the flags
            // clear and the cooldown is held to at least 1 s. While still low after a slam, a
            // player more than 95 px away triggers a lunge.
            if (lunged || bigLunged) {
                if (Center.Y < 408f) {
                    lungeCooldown = Calc.Max(lungeCooldown, 1f);
                    lunged = bumpSoundPlayed = bigLunged = false;
                } else {
                    destination.Y = Center.Y - speed;
                    if ((player.Center - Center).Length() > 95f && !bigLunged) {
                        return state_LungeAttack;
                    }
                }
            }
            // If the player is beyond 130 px, the cooldown is over and no post-lunge rise is
            // pending, the boss lunges.
            if ((player.Center - Center).Length() > 130f && lungeCooldown <= 0f && !bigLunged) {
                return state_LungeAttack;
            }
            // Slams when the next step would put the center below Y 406, the cooldown is over, and
            // the player overlaps the hitbox shifted 4 px right and 20 px down. The player must
            // also overlap the 4 px-left shift or be right of X -9889. The slam drops to Y 445
            // with ElasticIn over 0.75 s and then returns here.
            if (!lunged && lungeCooldown <= 0f && destination.Y > 406f && CollideCheck<Player>(Position + new Vector2(4f, 20f))
                && (CollideCheck<Player>(Position + new Vector2(-4f, 20f)) || player.X > -9889f)) {
                lunged = true;
                GoTo(new Vector2(Center.X, 445f), state_FollowPlayer, 0.75f, Ease.ElasticIn);
                return state_GoTo;
            }
            MoveTo(destination);
            return state_FollowPlayer;
        }

        private void FollowPlayerBegin() {
            speed = 0f;
        }
        #endregion

        #region Idle Roar
        /// <summary>
        /// Roars, waits 1.5 s, then waits for a player before taking the phase's standard state.
        /// Update forces this state whenever no player exists.
        /// </summary>
        private IEnumerator IdleRoarRoutine() {
            Audio.Play("event:/CC/CC_CyretixDiamond_sounds/Roar");
            yield return 1.5f;
            while (SceneAs<Level>().Tracker.GetEntity<Player>() == null) {
                yield return null;
            }
            stateMachine.State = standardState;
        }
        #endregion

        #region Go to
        private int GoToUpdate() {
            // Approach clamps moveTimer to moveTime, so the last frame lands exactly on the target
            // before the switch to nextState.
            moveTimer = Calc.Approach(moveTimer, moveTime, Engine.DeltaTime);
            MoveTo(startPos + (fullPath * easing(moveTimer / moveTime)));
            if (moveTimer >= moveTime) {
                return nextState;
            }
            return state_GoTo;
        }

        private void GoToBegin() {
            startPos = Center;
            fullPath = target - Center;
            moveTimer = 0f;
        }

        private void GoToEnd() {
            // Makes the boss collidable after every GoTo move, including the opening approach and
            // the returns home on a phase change.
            Collidable = true;
        }
        #endregion

        #region Other Methods

        private int EmptyUpdate() {
            // Returning the current state keeps the machine where it is, leaving the change to the
            // state's coroutine.
            return stateMachine.State;
        }

        public override void Update() {
            if (SceneAs<Level>().Tracker.GetEntity<Player>() == null) {
                stateMachine.State = state_IdleRoar;
            }
            base.Update();
            hitTimer -= Engine.DeltaTime;
            lungeCooldown -= Engine.DeltaTime;

            // A bomb that is not held and overlaps the boss hits only once hitTimer is below
            // -0.05, that is, more than 0.45 s after the last damage. The bomb is then marked
            // through DynamicData to explode immediately.
            CollideAll<Bomb>().ForEach(e => {
                if (hitTimer < -0.05f && !((e as Bomb).Hold.IsHeld)) {
                    doHit();
                    DynamicData.For(e as Bomb).Set("shouldExplodeImmediately", true);
                }
            });
        }

        private void onPlayer(Player player) {
            // The else belongs to the inner if, so both branches need hitTimer <= 0 and contact
            // does nothing for 0.4 s after damage. A dash hits the boss; any other touch kills the
            // player, except while stunned or in AvoidPlayer.
            if (hitTimer <= 0f)
            if (player.DashAttacking) {
                doHit();
            } else if (stateMachine.State != state_Stunned && stateMachine.State != state_AvoidPlayer) {
                    player.Die((player.Center - Center).SafeNormalize());
            }
        }

        private void doHit() {
            if (hitTimer <= 0f && !invincible) {
                // In phase 1, a hit during a lunge or WaitDash deals no damage and starts the
                // attack not used last time.
                bool stunned = phase == 1 && stateMachine.State is state_LungeAttack or state_WaitDash;
                if (stunned) {
                    stateMachine.State = lastAttackWasAnvil ? state_FrisbeeAttack : state_AnvilAttack;
                } else {
                    damage();
                }
            }
        }

        /// <summary>
        /// Removes one health and mirrors it to the session counter. It also blocks hits for 0.4 s,
        /// stops chase speed, flashes, may change phase, counts a stun hit and makes AvoidPlayer
        /// relocate.
        /// </summary>
        private void damage() {
            health--;
            SceneAs<Level>().Session.SetCounter("CC_Skeletron_Health", health);
            hitTimer = 0.4f;
            speed = 0f;
            Add(new Coroutine(HitRoutine()));
            phaseCheck();
            stunHits++;
            avoidHit = true;
        }

        /// <summary>
        /// Health drops by one per call, so at most one threshold is crossed at a time. GoTo must
        /// run before state_GoTo is set because GoToBegin reads the target it stores. The boss then
        /// flies home, roars and takes the new standard state.
        /// </summary>
        private void phaseCheck() {
            if (health <= 20 && phase == 0) {
                phase = 1;
                GoTo(homePos, state_IdleRoar, 1f, Ease.CubeOut);
                stateMachine.State = state_GoTo;
                Scene.Add(new MiniTextbox("CC_CyretixDiamond_PileOfBonesC"));
            }
            if (health <= 8 && phase == 1) {
                phase = 2;
                // Removes existing Shield entities before adding the new one.
                Scene.Entities.FindAll<Shield>().ForEach(s => s.RemoveSelf());
                Scene.Add(new Shield(3));
                GoTo(homePos, state_IdleRoar, 1f, Ease.CubeOut);
                stateMachine.State = state_GoTo;
                Scene.Add(new MiniTextbox("CC_CyretixDiamond_PileOfBonesE"));
            }
            if (health <= 3 && phase == 2) {
                // Phase 3 goes straight to the hand attack without a return home.
                phase = 3;
                stateMachine.State = state_HandAttack;
            }
        }

        /// <summary>
        /// Flashes four times over 0.4 s, returning to mainColor each time so the current tint
        /// survives the flash.
        /// </summary>
        private IEnumerator HitRoutine() {
            for (int i = 0; i < 4; i++) {
                sprite.Color = FlashColor;
                yield return 0.05f;
                sprite.Color = mainColor;
                yield return 0.05f;
            }
        }

        private void GoTo(Vector2 pos, int state, float time, Ease.Easer ease = null) {
            target = pos;
            nextState = state;
            moveTime = time;
            easing = ease ?? Ease.CubeInOut;
        }

        /// <summary>
        /// Takes a center target. When collidable, the boss moves by the difference with MoveH and
        /// then MoveV, so a blocked horizontal move still lets the vertical one run. For example,
        /// with X at 100 and a target center X of 120, MoveH gets 120 - 14 - 100 = 6.
        /// </summary>
        private void MoveTo(Vector2 pos) {
            if (Collidable) {
                bool blockedX = MoveH(pos.X - centerOffset.X - base.X);
                bool blockedY = MoveV(pos.Y - centerOffset.Y - base.Y);
                // The crack sound plays once, until an attack's Begin resets bumpSoundPlayed.
                if ((blockedX || blockedY) && !bumpSoundPlayed) {
                    Audio.Play(Crack_Sound);
                    bumpSoundPlayed = true;
                }
                if (blockedX && !collidedX) {
                    collidedX = true;
                }
                if (blockedY && !collidedY) {
                    collidedY = true;
                }
            } else {
                Center = pos;
            }
        }

        public override void DebugRender(Camera camera) {
            base.DebugRender(camera);
            // In phase 0, draws the 95 and 130 px ranges that FollowPlayerUpdate tests and marks
            // the player's center.
            if (phase == 0) {
                Draw.Circle(Center, 95f, Color.Orange, 200);
                Draw.Circle(Center, 130f, Color.Orange, 200);
                Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
                if (player != null) {
                    Draw.Point(player.Center, Color.Red);
                    Draw.Point(player.Center - Vector2.One, Color.Red);
                    Draw.Point(player.Center + Vector2.One, Color.Red);
                    Draw.Point(player.Center + new Vector2(1f, -1f), Color.Red);
                    Draw.Point(player.Center + new Vector2(-1f, 1f), Color.Red);
                }
            }
        }

        /// <summary>
        /// On the boss's first update, starts the boss music, shows the intro textbox, sets the
        /// awoken flag and writes the starting health to the counter.
        /// </summary>
        private IEnumerator FightRoutine() {
            Session session = SceneAs<Level>().Session;

            Audio.SetMusic("event:/CC/CC_CyretixDiamond_BossLoop");
            Scene.Add(new MiniTextbox("CC_CyretixDiamond_PileOfBonesB"));
            session.SetFlag("awokenpileofbones");
            session.SetCounter("CC_Skeletron_Health", health);
            session.Audio.Music.Layer(1, 1f);
            yield return 1f;
        }
        #endregion
    }

}
