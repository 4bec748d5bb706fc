/*
 * Implements a family of carried berries whose collection or loss follows per-type rules, plus a
 * trigger that fails one of them. TypeIndex picks the behaviour: values below 5 belong to the
 * normal set of five tasks, and 5 and above belong to the challenge set of four. Indexes 0 and 5
 * act as heads: they update while paused, set session flags and rebuild the on-screen task list.
 * Carried berries are recorded in StoredDeathBerries, and OnPlayerAdded re-attaches a clone of
 * each one to a player who arrives without followers. Static fields share the task count, text
 * lines and colours across all berries, so a head's AddStored must run before showInfoText indexes
 * them. Hook installs the player-added and strawberry-collect detours, and Unhook removes them.
 */
using Celeste.Mod.CherryHelper;
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.CollabUtils2.Entities;
using Celeste.Mod.Entities;
using Celeste.Mod.DisplayMessageCommand;
using Celeste.Mod.GameHelper.Entities;
using Celeste.Mod.XaphanHelper.UI_Elements;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.CrossoverCollab.Deathwish {

    [Tracked(false)]
    [RegisterStrawberry(tracked: false, blocksCollection: true)]
    [CustomEntity("CrossoverCollab/DeathwishBerry")]
    public class DeathwishBerry : FlagCollectBerry {
        /// <summary>
        /// Remaining-time thresholds in seconds, consumed in order by soundIndex. Each entry fires
        /// once remaining time drops below entry + 1 seconds, so 122 fires under 123 s.
        /// </summary>
        private static readonly int[] Timer_Sound_Milestones = new int[] {
            122, 82, 42,
            14, 10, 9, 8, 7, 6, 5,
            4, 3, 2, 1, 0
        };

        /// <summary>
        /// Death_Length and Challenge_Length are the number of task lines for the normal and
        /// challenge sets. Challenge_Head is the first challenge TypeIndex, which is subtracted to
        /// map a TypeIndex onto a textColors slot.
        /// </summary>
        private const int Death_Length = 5;
        private const int Challenge_Length = 4;
        private const int Challenge_Head = 5;
        private const float Speed_Requirement = 1000f;
        private const float Pause_Text_Delay = 0.3f;
        /// <summary>
        /// One second in 100-nanosecond ticks. It converts second counts into the tick units that
        /// the countdown display's remaining time and ChapterTimerAtStart are compared and adjusted
        /// in.
        /// </summary>
        private const int Second = 10000000;

        private readonly ParticleType deathBurst;
        private readonly bool collectOnLevelEnd;

        /// <summary>
        /// These statics are shared by every berry in the process. The last AddStored call decides
        /// challenge and tasks, and the head's AddStored allocates text and resets completedPons.
        /// </summary>
        private static bool challenge;
        private static int tasks;

        private bool collecting = false;
        private bool bSide;
        private float pauseTime = 0f;
        private int soundIndex = 0;
        private static int completedPons;
        private static Color[] textColors;
        private static TextDisplayInLevel[] text;
        
        public int TypeIndex;

        public DeathwishBerry(EntityData data, Vector2 levelOffset, EntityID id) : base(data, levelOffset, id) {
            bSide = data.Bool("bSide");
            TypeIndex = data.Int("typeIndex", 0);
            collectOnLevelEnd = data.Bool("collectOnLevelEnd", false);
            // Heads get PauseUpdate so Update keeps running while the game is paused; the
            // pause-menu task list depends on this.
            if (TypeIndex == 0 || TypeIndex == 5) {
                Tag = Tags.PauseUpdate;
            }

            // Gives each type its own draw depth, from -10 for type 0 to -2 for type 8.
            Depth = TypeIndex - 10;
            this.deathBurst = new ParticleType {
                Color = Color.Indigo,
                Color2 = Color.Orange,
                ColorMode = ParticleType.ColorModes.Choose,
                DirectionRange = (float)Math.PI * 2f,
                FadeMode = ParticleType.FadeModes.Late,
                Friction = 50f,
                LifeMin = 0.2f,
                LifeMax = 0.5f,
                Size = 1f,
                SpeedMin = 10f,
                SpeedMax = 40f
            };

            Get<PlayerCollider>().OnCollide = OnPlayer;

        }

        public override void Update() {
            // Cleared every frame, so the true value set in OnPlayer only lasts until the next
            // Update.
            ReturnHomeWhenLost = false;
            // Pause-updated heads still reach Update while paused, so the base strawberry logic is
            // skipped then.
            if (!Scene.Paused) {
                base.Update();
            }
            if (TypeIndex == 0 && soundIndex < Timer_Sound_Milestones.Length) {
                CountdownDisplay display = SceneAs<Level>().Tracker.GetEntity<CountdownDisplay>();
                // Each milestone is checked once. soundIndex advances after it fires, so a frame
                // plays at most one cue even if time has jumped past several thresholds.
                if (display != null && display.GetRemainingTime() < (Timer_Sound_Milestones[soundIndex] + 1) * Second) {
                    // Index 4 is the 10-second milestone. Instead of a timer sound, it swaps the
                    // session music event and applies it.
                    if (soundIndex == 4) {
                        SceneAs<Level>().Session.Audio.Music.Event = "event:/VelletraCollabs/VelletraCrossover_AHiT/Stings/Collapse";
                        SceneAs<Level>().Session.Audio.Apply(false);
                    }
                    else {
                        Audio.Play("event:/VelletraCollabs/VelletraCrossover_AHiT/Sounds/Timer/" + Timer_Sound_Milestones[soundIndex]);
                    }
                    soundIndex++;
                }
            }

            Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
            if (player is null) {
                hideInfoText();
                return;
            }

            if (!Follower.HasLeader) {
                return;
            }
            if (TypeIndex == 4) {
                // Type 4 is lost as soon as any EntityToggleBell in the level has its private
                // canToll field false.
                if (!SceneAs<Level>().Tracker.GetEntities<EntityToggleBell>().All(bell => DynamicData.For(bell).Get<bool>("canToll"))) {
                    LoseBerry();
                }
            }
            if (TypeIndex == 5) {
                // Type 5 treats any Refill that is no longer collidable as touched, and kills the
                // player, pushing them away from it.
                Refill ship = SceneAs<Level>().Entities.FindAll<Refill>().Find(r => !r.Collidable);
                if (ship != null) {
                    player.Die((player.Center - ship.Center).SafeNormalize(), true, true);
                }
            }
            // Type 6 auto-collects once the session's strawberry count exceeds completedPons by at
            // least five. collecting stops a second coroutine from being queued during the 0.425 s
            // delay.
            if (TypeIndex == 6 && !collecting && SceneAs<Level>().Session.Strawberries.Count - completedPons >= Death_Length) {
                collecting = true;
                Add(new Coroutine(routineDelayCollect(0.425f)));
            }
            // Type 8 collects when the player's horizontal speed exceeds 1000 in either direction.
            if (TypeIndex == 8 && Math.Abs(SceneAs<Level>().Tracker.GetEntity<Player>().Speed.X) > Speed_Requirement) {
                CollectBerry();
            }
            if (TypeIndex == 0 || TypeIndex == 5) {
                if (Scene.Paused) {
                    pauseTime += Engine.DeltaTime;

                    float time = pauseTime;
                    // The time is capped below 100 and then pauseTime jumps to 101, so the list is
                    // shown once per pause after 0.3 s rather than every frame.
                    if (time >= Pause_Text_Delay && time < 100) {
                        pauseTime = 101f;
                        showInfoText(0f);
                    }
                } else if (!Scene.Paused && pauseTime > 0f) {
                    pauseTime = 0f;
                    hideInfoText();
                }
            }
        }

        /// <summary>
        /// Runs when the berry is stored as carried. It records the berry, recomputes the shared
        /// challenge mode and task count, and colours this berry's slot.
        /// </summary>
        public override void AddStored() {
            CrossoverCollabModule.Session.StoredDeathBerries.Add(this);

            Depth = -1000000 + Follower.FollowIndex;
            challenge = TypeIndex >= 5;
            tasks = challenge ? Challenge_Length : Death_Length;

            if (TypeIndex == 0) {
                SceneAs<Level>().Session.SetFlag("Collapse", true);
            }
            else if (TypeIndex == 5) {
                SceneAs<Level>().Session.SetFlag("Deathwish_Challenge_xxx", true);
            }

            // Reallocates the colours only when the length differs. The null case also
            // reallocates, because null?.Length == tasks is false.
            if (!(textColors?.Length == tasks)) {
                textColors = new Color[tasks];
            }
            // A berry already present in the save's A-side strawberry list is shown in cyan;
            // otherwise it is shown in white.
            if (SaveData.Instance.GetAreaStatsFor(new AreaKey(SceneAs<Level>().Session.Area.ID)).Modes[0].Strawberries.Any(id => id.ID == ID.ID)) {
                textColors[TypeIndex - (challenge ? Challenge_Head : 0)] = Calc.HexToColor("5dffff");
            }
            else {
                textColors[TypeIndex - (challenge ? Challenge_Head : 0)] = Color.White;
            }

            if (TypeIndex == 0 || TypeIndex == 5) {
                SceneAs<Level>().ParticlesFG.Emit(deathBurst, 200, Center, Vector2.One * 6);
                // For a B-side head, tasks drops to 1 after textColors was sized. Only one text
                // slot is then allocated, which matches the single line showInfoText draws.
                if (bSide) {
                    tasks = 1;
                }
                text = new TextDisplayInLevel[tasks];
                completedPons = 0;
                showInfoText(5f);
                // Reversing the list changes the order in which OnPlayerAdded re-attaches clones,
                // and with it their follow indexes.
                CrossoverCollabModule.Session.StoredDeathBerries.Reverse();
            }
        }

        /// <summary>
        /// Replaces every current line with fresh ones, using textColors for each slot. The normal
        /// list sits at y 220 through 420 in 50-pixel steps, with the first line at scale 1 and the
        /// rest at 0.8. text must hold at least as many entries as the lines drawn.
        /// </summary>
        private void showInfoText(float duration = 5f) {
            Level level = SceneAs<Level>();
            for (int i = 0; i < tasks; i++) {
                text[i]?.RemoveSelf();
                text[i] = null;
            }
            if (bSide) {
                level.Add(text[0] = new TextDisplayInLevel("deathwish_0", Dialog.Clean("CC_Velletra_deathwish_berry0_bside"), 1f, 220f, true, duration, textColors[0]));
                return;
            }
            if (challenge) {
                level.Add(text[0] = new TextDisplayInLevel("deathwish_0", Dialog.Clean("CC_Velletra_deathwish_berryalt0"), 1f, 220f, true, duration, textColors[0]));
                level.Add(text[1] = new TextDisplayInLevel("deathwish_1", Dialog.Clean("CC_Velletra_deathwish_berryalt1"), 0.8f, 270f, true, duration, textColors[1]));
                level.Add(text[2] = new TextDisplayInLevel("deathwish_2", Dialog.Clean("CC_Velletra_deathwish_berryalt2"), 0.8f, 320f, true, duration, textColors[2]));
                level.Add(text[3] = new TextDisplayInLevel("deathwish_3", Dialog.Clean("CC_Velletra_deathwish_berryalt3"), 0.8f, 370f, true, duration, textColors[3]));
                return;
            }
            level.Add(text[0] = new TextDisplayInLevel("deathwish_0", Dialog.Clean("CC_Velletra_deathwish_berry0"), 1f, 220f, true, duration, textColors[0]));
            level.Add(text[1] = new TextDisplayInLevel("deathwish_1", Dialog.Clean("CC_Velletra_deathwish_berry1"), 0.8f, 270f, true, duration, textColors[1]));
            level.Add(text[2] = new TextDisplayInLevel("deathwish_2", Dialog.Clean("CC_Velletra_deathwish_berry2"), 0.8f, 320f, true, duration, textColors[2]));
            level.Add(text[3] = new TextDisplayInLevel("deathwish_3", Dialog.Clean("CC_Velletra_deathwish_berry3"), 0.8f, 370f, true, duration, textColors[3]));
            level.Add(text[4] = new TextDisplayInLevel("deathwish_4", Dialog.Clean("CC_Velletra_deathwish_berry4"), 0.8f, 420f, true, duration, textColors[4]));
        }

        private void hideInfoText() {
            for (int i = 0; i < tasks; i++) {
                if (text[i] is not null) {
                    // Calls the display's private transitionOut method by reflection and drops the
                    // reference, so a later show starts from empty slots.
                    DynamicData.For(text[i]).Invoke("transitionOut");
                    text[i] = null;
                }
            }
        }

        /// <summary>
        /// Collection marks the slot gold and increments completedPons, which also feeds the type 6
        /// threshold.
        /// </summary>
        public override void CollectBerry() {
            base.CollectBerry();
            RemoveStored();
            textColors[TypeIndex - (challenge ? Challenge_Head : 0)] = Color.Gold;
            completedPons++;
            showInfoText(5f);
        }

        /// <summary>
        /// Detour on Strawberry.OnCollect. A deathwish berry is only truly collected when
        /// collectOnLevelEnd is set or the level reports CanRetry. Any other strawberry adds ten
        /// seconds to a present countdown by raising ChapterTimerAtStart, then collects normally.
        /// </summary>
        private static void CollectHook(On.Celeste.Strawberry.orig_OnCollect orig, Strawberry s) {
            if (s is DeathwishBerry) {
                DeathwishBerry berry = s as DeathwishBerry;
                if (berry.collectOnLevelEnd || s.SceneAs<Level>()?.CanRetry == true) {
                    orig(s);
                    berry.RemoveStored();
                    textColors[berry.TypeIndex - (challenge ? Challenge_Head : 0)] = Color.Gold;
                }
                berry.showInfoText(5f);
            }
            else {
                CountdownDisplay display = s.SceneAs<Level>().Tracker.GetEntity<CountdownDisplay>();
                if (display != null) {
                    display.ChapterTimerAtStart += 10 * Second;
                    Audio.Play("event:/VelletraCollabs/VelletraCrossover_AHiT/Sounds/Timer/Increase");
                }
                orig(s);
            }

            // When a deathwish berry is not marked collected afterwards, such as when orig was
            // skipped, its running coroutine is replaced with CollectRoutine. That plays the
            // collect effect and removes the entity.
            if (s is DeathwishBerry && !s.collected) {
                s.Get<Coroutine>()?.RemoveSelf();
                s.Add(new Coroutine(CollectRoutine(s, s.SceneAs<Level>().Tracker.GetEntity<Player>()?.StrawberryCollectIndex ?? 0)));
            }
        }

        /// <summary>
        /// Only a carried berry can be lost. Dropping it from the leader and the stored list first
        /// keeps it from being re-cloned on the next respawn.
        /// </summary>
        public override void LoseBerry() {
            if (!Follower.HasLeader) {
                return;
            }
            Collidable = false;
            Follower.Leader.LoseFollower(Follower);
            RemoveStored();

            Add(new Coroutine(routineLose()));
            textColors[TypeIndex - (challenge ? Challenge_Head : 0)] = Color.Red;
            showInfoText(5f);
        }

        private IEnumerator routineLose() {
            wiggler.Start();

            // The delays stagger the wiggle, the laugh, and the final burst and fail sound before
            // the entity removes itself.
            yield return 0.1f;
            Audio.Play("event:/game/general/strawberry_laugh", Position);

            yield return 0.4f;
            SceneAs<Level>().ParticlesFG.Emit(deathBurst, 200, Center, Vector2.One);
            Audio.Play("event:/VelletraCollabs/VelletraCrossover_AHiT/Sounds/PonObjectiveFail", Position);
            RemoveSelf();
        }

        private IEnumerator routineDelayCollect(float delay) {
            yield return delay;
            CollectBerry();
        }

        public override void RemoveStored() {
            foreach (DeathwishBerry berry in CrossoverCollabModule.Session.StoredDeathBerries) {
                if (ID.Equals(berry.ID)) {
                    CrossoverCollabModule.Session.StoredDeathBerries.Remove(berry);
                    // The break is required: removing from the list while continuing the foreach
                    // would throw on the next iteration.
                    break;
                }
            }
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            // Save-and-return to lobby is re-enabled only while neither head flag is set in the
            // session.
            if (!SceneAs<Level>().Session.GetFlag("Collapse") && !SceneAs<Level>().Session.GetFlag("Deathwish_Challenge_xxx")) {
                CollabModule.Instance.Session.SaveAndReturnToLobbyAllowed = true;
            }
            Session sess = SceneAs<Level>().Session;
            // The berry only exists once the current chapter side has been completed in the save
            // data.
            if (!SaveData.Instance.Areas_Safe[sess.Area.ID].Modes[(int) sess.Area.Mode].Completed) {
                RemoveSelf();
                return;
            }
            if (CrossoverCollabModule.Session.StoredDeathBerries == null) {
                CrossoverCollabModule.Session.StoredDeathBerries = new List<DeathwishBerry>();
            }
            foreach (DeathwishBerry berry in CrossoverCollabModule.Session.StoredDeathBerries) {
                // A map copy whose ID is already carried removes itself. Clones built by AddClone
                // have hadLeader set, so they are kept.
                if (!hadLeader && ID.Equals(berry.ID)) {
                    RemoveSelf();
                    return;
                }
            }
            bool ghosting = SaveData.Instance.CheckStrawberry(ID);
            // The sprite follows the save state and type; for example, type 3 not yet collected
            // uses deathPonNormal_3. Ghost berries also dim the burst colours and set a per-type
            // ghost flag.
            string spriteName = "deathPon" + (ghosting ? "Ghost_" : "Normal_") + TypeIndex;
            Sprite sprite = CrossoverCollabModule.FlameSprites.Create(spriteName);
            Components.RemoveAll<Sprite>();
            Add(sprite);
            this.sprite = sprite;
            if (ghosting) {
                deathBurst.Color = Color.LightBlue * 0.6f;
                deathBurst.Color2 = Color.LightCyan * 0.6f;
                SceneAs<Level>().Session.SetFlag("deathwish_ghost_" + TypeIndex, true);
            }
        }

        /// <summary>
        /// Rebuilds a carried berry for a newly added player. It copies soundIndex so timer cues
        /// that already played are not repeated.
        /// </summary>
        public override void AddClone(Player p, Scene s) {
            DeathwishBerry clone = new DeathwishBerry(data, levelOffset, ID);
            s.Add(clone);
            p.Leader.GainFollower(clone.Follower);
            clone.hadLeader = true;
            clone.Depth = -1000000 + clone.Follower.FollowIndex;
            clone.Position = p.Center;
            clone.soundIndex = soundIndex;
        }

        private void OnPlayer(Player player) {
            // Grabbing is ignored while the berry is already following or has been collected.
            if (Follower.Leader != null || collected) {
                return;
            }
            CollabModule.Instance.Session.SaveAndReturnToLobbyAllowed = false;
            ReturnHomeWhenLost = true;
            if (TypeIndex == 0) {
                Audio.Play("event:/VelletraCollabs/VelletraCrossover_AHiT/Sounds/DeathPonGrab_Collapse");
            }
            else if (TypeIndex == 5) {
                Audio.Play("event:/VelletraCollabs/VelletraCrossover_AHiT/Sounds/DeathPonGrab_Candle");
            }
            player.Leader.GainFollower(Follower);
            wiggler.Start();
            Depth = -1000000;
        }

        public static void OnPlayerAdded(On.Celeste.Player.orig_Added orig, Player p, Scene s) {
            orig(p, s);
            // A player who already has followers is skipped, so berries are only cloned onto a
            // fresh player. AddClone does not modify the stored list, so iterating it here is
            // allowed.
            if (p.Leader.Followers.Count > 0) {
                return;
            }
            if (CrossoverCollabModule.Session.StoredDeathBerries == null) {
                CrossoverCollabModule.Session.StoredDeathBerries = new List<DeathwishBerry>();
            }
            foreach (DeathwishBerry berry in CrossoverCollabModule.Session.StoredDeathBerries) {
                berry.AddClone(p, s);
            }
        }

        /// <summary>
        /// TransitionUpdate keeps the animation running across room transitions. The entity is
        /// removed only after the collect animation finishes.
        /// </summary>
        public static IEnumerator CollectRoutine(Strawberry s, int collectIndex) {
            Sprite sprite = s.sprite;
            s.Tag = Tags.TransitionUpdate;
            s.Depth = -2000010;
            Audio.Play("event:/game/general/strawberry_get", s.Position, "colour", 4, "count", collectIndex);
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            sprite.Play("collect");
            while (sprite.Animating) {
                yield return null;
            }
            s.RemoveSelf();
        }

        public static void Hook() {
            On.Celeste.Player.Added += OnPlayerAdded;
            On.Celeste.Strawberry.OnCollect += CollectHook;
        }

        public static void Unhook() {
            On.Celeste.Player.Added -= OnPlayerAdded;
            On.Celeste.Strawberry.OnCollect -= CollectHook;
        }
    }

    /// <summary>
    /// On first entry, if any non-silver strawberry in the level is neither carried nor collected,
    /// the first tracked type 2 deathwish berry is lost. The trigger then disables itself.
    /// </summary>
    [CustomEntity("CrossoverCollab/DeathwishFcTrigger")]
    public class DeathwishFcTrigger : Trigger {
        public DeathwishFcTrigger(EntityData data, Vector2 levelOffset) : base(data, levelOffset) {
        }

        public override void OnEnter(Player player) {
            if (SceneAs<Level>().Entities.FindAll<Strawberry>().Any(s => !s.Follower.HasLeader && !s.collected && s is not SilverBerry)) {
                foreach (DeathwishBerry berry in SceneAs<Level>().Tracker.GetEntities<DeathwishBerry>()) {
                    if (berry.TypeIndex == 2) {
                        berry.LoseBerry();
                        break;
                    }
                }
            }

            Collidable = false;
        }
    }
}
