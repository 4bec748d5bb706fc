/*
 * A pet that follows the player between rooms, walking along the ground or flying to a spot beside
 * them when they leave it. Update reads the player's distance and grounded state each frame and
 * picks one of two paths. On the ground it walks toward the player and, once close, either eats
 * stored berries or drifts toward sleep. In the air it first waits for the patience window, then
 * flies. Static hooks on strawberry and heart collection feed the berry counter and the
 * level-complete animation, and the sprite callbacks clear the idle state whenever the walk
 * animation resumes.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using MonoMod.Cil;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Code.Pets {

    [CustomEntity("CrossoverCollab/Pet")]
    [Tracked()]
    public class Pet : Actor {
        /// <summary>
        /// Per-frame speed multiplier applied to baseSpeed, recomputed from the distance at the
        /// start of every Update and then nudged up while moving.
        /// </summary>
        float deFactoSpeed;
        private readonly float baseSpeed = 90f;
        private readonly float weight = 200f;
        private Sprite sprite;
        /// <summary>
        /// Seconds the player has spent airborne, capped near four times patience; it decays back
        /// to zero while the player is grounded.
        /// </summary>
        float waitTime;
        /// <summary>
        /// Seconds spent standing still next to the player; sleep starts at 8.
        /// </summary>
        float timeToSleep;
        /// <summary>
        /// Strawberries collected and not yet eaten; each StrawberryLoop cycle consumes one.
        /// </summary>
        int berries;
        float patience = 0.65f;
        /// <summary>
        /// True while the pet is eating or sleeping, so the start animation is not replayed every
        /// frame.
        /// </summary>
        bool idling;
        /// <summary>
        /// The Persistent tag keeps the pet alive across room transitions instead of being unloaded
        /// with the room.
        /// </summary>
        public Pet(Vector2 position, Player player, float baseSpeed = 90f, float weight = 200f, float patience = 0.65f) : base(position) {
            AddTag(Tags.Persistent);
            this.patience = patience;
            this.baseSpeed = baseSpeed;
            this.weight = weight;
            position = player.Position;
            Depth = 1;
            Collider = new Hitbox(8, 11, -4, -3);
            sprite = new Sprite(GFX.Game, "objects/CC/Pets/Slime/");
            sprite.Justify = new Vector2(0.5f, 0.5f);
            sprite.AddLoop("Walk", "Walk/Walk", 0.2f);
            sprite.AddLoop("Fly", "Fly/Fly", 0.2f);
            // Sleep, strawberry and level-complete each run as start, loop and end, chained
            // through each Add's follow-up animation ID; the end animations return to Walk.
            sprite.Add("SleepStart", "Sleep/SleepStart", 0.1f, "SleepMiddle");
            sprite.AddLoop("SleepMiddle", "Sleep/SleepMiddle", 0.1f);
            sprite.Add("SleepEnd", "Sleep/SleepEnd", 0.1f, "Walk");
            sprite.Add("StrawberryStart", "Strawberry/StrawberryStart", 0.2f, "StrawberryLoop");
            sprite.AddLoop("StrawberryLoop", "Strawberry/StrawberryLoop", 0.1f);
            sprite.Add("StrawberryEnd", "Strawberry/StrawberryEnd", 0.1f, "Walk");
            sprite.Add("LevelComplete", "LevelComplete/LevelComplete", 0.1f, "LevelCompleteLoop");
            sprite.AddLoop("LevelCompleteLoop", "LevelComplete/LevelCompleteLoop", 0.1f);
            Add(sprite);
            sprite.Play("Walk");
            // OnLastFrame fires at the end of each animation cycle, which is what lets a looping
            // animation count berries eaten.
            sprite.OnLastFrame += AnimLoopCheck;
            sprite.OnChange += AnimChange;
        }
        #region Hooks
        /// <summary>
        /// Load and Unload must be called in pairs, or the hooks stay attached or are removed
        /// twice.
        /// </summary>
        public static void Load() {
            On.Celeste.Strawberry.OnCollect += StrawberryCollection;
            On.Celeste.HeartGem.RegisterAsCollected += HeartGemCollection;
        }
        public static void Unload() {
            On.Celeste.Strawberry.OnCollect -= StrawberryCollection;
            On.Celeste.HeartGem.RegisterAsCollected -= HeartGemCollection;
        }
        #endregion
        /// <summary>
        /// Any return to Walk from another animation, such as SleepEnd or StrawberryEnd finishing,
        /// clears the sleep timer and the idle flag.
        /// </summary>
        void AnimChange(string oldAnim , string newAnim) {
            if(oldAnim != "Walk" && newAnim == "Walk") {
                timeToSleep = 0;
                idling = false;
            }
        }
        /// <summary>
        /// With 3 berries, StrawberryLoop plays three full cycles; after the third, berries reaches
        /// 0 and StrawberryEnd plays, then Walk.
        /// </summary>
        void AnimLoopCheck(string anim) {
            if(berries > 0 && sprite.CurrentAnimationID == "StrawberryLoop") {
                berries--;
                if(berries == 0) {
                    timeToSleep = 0;
                    sprite.Play("StrawberryEnd");
                }
            }
        }
        /// <summary>
        /// Only the first Pet the tracker returns reacts, and it does so before the original
        /// collection logic runs.
        /// </summary>
        static void HeartGemCollection(On.Celeste.HeartGem.orig_RegisterAsCollected orig, Celeste.HeartGem self, Level level, string poemID) {
            level.Tracker.GetEntity<Pet>()?.sprite.Play("LevelComplete", false, false);
            orig(self, level, poemID);
        }
        /// <summary>
        /// Golden strawberries are ignored; every other collected berry queues one more eating
        /// cycle.
        /// </summary>
        static void StrawberryCollection(On.Celeste.Strawberry.orig_OnCollect orig, Celeste.Strawberry self) {
            if(!self.Golden) { 
                var pet = self.SceneAs<Level>().Tracker.GetEntity<Pet>();
                if(pet != null)
                    pet.berries++;
            }
            orig(self);
        }
        public override void Update() {
            base.Update();
            var player = SceneAs<Level>().Tracker.GetEntity<Player>();
            if(player != null) {
                float distance = Vector2.Distance(player.Center, Center);
                // For example, at a distance of 50 the multiplier is 1 and the pet moves at
                // baseSpeed (90 px/s by default); under 24 px it stands still.
                if(distance >= 24)
                    deFactoSpeed = distance / 50;
                else
                    deFactoSpeed = 0;
                // Walks when the player is grounded within 92 px, or while the airborne wait is
                // still under patience, and never while overlapping a solid.
                if( (player.onGround && distance <= 92 && !CollideCheck<Solid>()) || (waitTime < patience && !CollideCheck<Solid>())) {
                    if(sprite.CurrentAnimationID == "Fly")
                        sprite.Play("Walk", false, false);
                    if(deFactoSpeed > 0 && idling) {
                        idling = false;
                        if(sprite.CurrentAnimationID == "SleepMiddle") {
                            timeToSleep = 0;
                            sprite.Play("SleepEnd", false, false);
                        }
                    }  
                    if(deFactoSpeed > 0)
                        timeToSleep = 0;
                    
                    // While falling, the pet can still step sideways, then gravity is applied
                    // through MoveV at weight px/s.
                    if(!OnGround()) {
                        if(Position.X <= player.Position.X - 16f) {
                             // A step is taken only if the spot after the step still has ground
                             // under it, so the pet stops at ledges; an unblocked step below full
                             // speed adds 0.01 to the multiplier.
                             if(OnGround(new Vector2(X + (baseSpeed * Engine.DeltaTime * deFactoSpeed), Position.Y)) && (!MoveH(baseSpeed * Engine.DeltaTime * deFactoSpeed) && deFactoSpeed < 1))
                                deFactoSpeed += 0.01f;
                        } else if(Position.X >= player.Position.X + 16f) {
                             if(OnGround(new Vector2(X - (baseSpeed * Engine.DeltaTime * deFactoSpeed), Position.Y)) && (!MoveH(-baseSpeed * Engine.DeltaTime * deFactoSpeed) && deFactoSpeed < 1))
                                deFactoSpeed += 0.01f;
                        } else
                            deFactoSpeed = 0;
                        MoveV(weight * Engine.DeltaTime);
                    } else if(Position.X <= player.Position.X - 16f) {
                            if(OnGround(new Vector2(X + (baseSpeed * Engine.DeltaTime * deFactoSpeed), Position.Y)) && (!MoveH(baseSpeed * Engine.DeltaTime * deFactoSpeed) && deFactoSpeed < 1))
                            deFactoSpeed += 0.01f;
                    } else if(Position.X >= player.Position.X + 16f) {
                            if(OnGround(new Vector2(X - (baseSpeed * Engine.DeltaTime * deFactoSpeed), Position.Y)) && (!MoveH(-baseSpeed * Engine.DeltaTime * deFactoSpeed) && deFactoSpeed < 1))
                            deFactoSpeed += 0.01f;
                    } else {
                        // Within 16 px horizontally of the player, the pet stops and becomes idle.
                        deFactoSpeed = 0;
                        if(berries > 0) {
                            if(!idling) {
                                idling = true;
                                sprite.Play("StrawberryStart");
                            }
                        } else {
                            // A random factor of 0.95 to 1.05 makes the 8-second sleep delay vary
                            // slightly each time.
                            timeToSleep += Engine.DeltaTime * (0.95f + (float)new System.Random().NextDouble() * 0.1f);
                            if(timeToSleep >= 8 && !idling) {
                                idling = true;
                                sprite.Play("SleepStart");
                            }
                        }
                    }
                }
                // Eating is never interrupted by the player leaving the ground.
                if(!player.onGround && !sprite.CurrentAnimationID.Contains("Strawberry")) {
                    // For the first patience seconds airborne, within 100 px, the pet freezes
                    // where it is and the rest of Update is skipped.
                    if(waitTime < patience && distance <= 100) {
                        waitTime += Engine.DeltaTime;
                        return;
                    }
                    // Flies when outside the perch box (8 px either side of the player, 10 px
                    // above to 4 px below), inside a solid, or once patience has run out.
                    if(Position.Y > player.Y + 4 || Position.Y < player.Y - 10 || Position.X < player.X - 8 || Position.X > player.X + 8 || CollideCheck<Solid>() || waitTime >= patience) {
                        if(waitTime < patience * 4)
                            waitTime += Engine.DeltaTime;
                        sprite.Play("Fly", false, false);
                        if(deFactoSpeed < 1)
                            deFactoSpeed += 0.1f;
                        // Approaches a point 12 px left of and 10 px above the player; the 0.1
                        // added per frame while below 1 makes the flight speed up quickly.
                        Position = new Vector2(Calc.Approach(Position.X, player.X - 12, baseSpeed * Engine.DeltaTime * deFactoSpeed), Calc.Approach(Position.Y, player.Y - 10, baseSpeed * Engine.DeltaTime * deFactoSpeed));
                        idling = false;
                        timeToSleep = 0;
                        return;
                    }
                } else {
                    // While the player is grounded the wait drains at real time, so after a long
                    // flight the pet pauses at more than 92 px until the wait falls back under
                    // patience.
                    waitTime -= Engine.DeltaTime;
                    if(waitTime < 0)
                        waitTime = 0;
                }
            }
        }
    }
}
