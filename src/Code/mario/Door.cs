/*
 * A door entity that, when talked to, opens (after unlocking if it has a lock and the key flag is
 * set), walks the player to it, closes the screen with a spotlight wipe and teleports the player
 * to a target room. During the sequence the player is made invincible, the pause menu is locked
 * and the player is put in the dummy state; Transition restores both settings. Unlocked doors are
 * remembered in a session flag built from the entity ID. On a plain transition, any door
 * overlapping the player in the target room plays an open-and-close animation around them and is
 * unlocked as well. Flipped doors are drawn upside down and use an upside-down talk prompt.
 */
using System.Collections;
using FMOD.Studio;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Code.mario {
    /// <summary>
    /// Container class whose only member is the PMDoor entity.
    /// </summary>
    public class MarioDoor {

        [CustomEntity("CrossoverCollab/PMDoor")]
        [Tracked]
        public class PMDoor : Entity
        {
            private TalkComponent talker;
            /// <summary>
            /// Session flag that acts as the key; the lock opens only while it is set.
            /// </summary>
            private string flag;
            private string TProom;
            private float tpX;
            private float tpY;
            private Sprite Door;
            private Sprite Lock;
            private Player player;
            private string dialogID;
            private bool lockEnabled;
            private bool transitionLeft;
            private bool transitionRight;
            private bool flip;
            private bool redColor;
            private EntityID id;
            /// <summary>
            /// Ensures the upside-down talk prompt is created only once.
            /// </summary>
            private bool _addedUI;
            private string lockSound;
            private string openSound;
            private string closeSound;
            /// <summary>
            /// Holds the player's own invincibility assist setting so it can be restored after the
            /// sequence forces it on.
            /// </summary>
            private bool wasInvincible;

            public PMDoor(EntityData data, Vector2 offset, EntityID id)
                : base(data.Position + offset)
            {
                this.id = id;
                this.flag = data.Attr("Flag", "PMKey");
                this.TProom = data.Attr("Target_Room", "");
                this.tpX = data.Float("Target_X", 0);
                this.tpY = data.Float("Target_Y", 0);
                this.dialogID = data.Attr("Dialog_ID", "");
                this.lockEnabled = data.Bool("Lock_Enabled", false);
                this.transitionLeft = data.Bool("Transition_From_Left_Side", false);
                this.transitionRight = data.Bool("Transition_From_Right_Side", false);
                this.flip = data.Bool("Flipped", false);
                this.redColor = data.Bool("Red", false);
                this.lockSound = data.Attr("LockSound", "event:/lannemex/DoorLock");
                this.openSound = data.Attr("OpenSound", "event:/lannemex/DoorOpen");
                this.closeSound = data.Attr("CloseSound", "event:/lannemex/DoorClose");
                Depth = 100;
                Collider = new Hitbox(48f, 40f, -24f, -40f);
                // The prompt sits lower on flipped doors (-14 instead of -26).
                Add(talker = new TalkComponent(new Rectangle(-24, -40, 48, 40), new Vector2(0, this.flip ? -14 : -26), Interact, null));
                talker.PlayerMustBeFacing = false;
                Door = new Sprite(GFX.Game, redColor ? "decals/CC/Belvinix/PMDoor/Red/" : "decals/CC/Belvinix/PMDoor/Door/");
                Door.AddLoop("Idle", "Door", 0.05f);
                Door.Add("Close", "Closed", 0.05f, "Idle");
                Door.Add("Open", "Open", 0.05f);
                Door.Add("Opened", "Opened", 0.05f);
                Door.FlipY = this.flip;
                Door.JustifyOrigin(0.5f, 1f);
                Door.Play("Idle");
                Add(Door);

                if (this.lockEnabled)
                {
                    Lock = new Sprite(GFX.Game, "decals/CC/Belvinix/PMDoor/Lock/");
                    Lock.Add("Locked", "Locked");
                    Lock.Add("Unlock", "Unlock", 0.1f);
                    Lock.FlipY = this.flip;
                    Lock.JustifyOrigin(0.3f, 0.25f);
                    // The lock is moved up 32 px on flipped doors and 20 px otherwise, plus 1 px
                    // left, to sit on the door.
                    Lock.Position.Y -= (flip ? 32 : 20);
                    Lock.Position.X--;
                    Lock.Play("Locked");
                    Add(Lock);
                }
            }
            public override void Added(Scene scene)
            {
                base.Added(scene);
                // A door already unlocked earlier in this session loses its lock when the room is
                // loaded again.
                if(SceneAs<Level>().Session.GetFlag("PMDoor_" + id.Key)) {
                    lockEnabled = false;
                    Remove(Lock);
                }
            }
            public override void Update() {
                // Only flipped doors get the prompt, and only once the gravity import is available
                // and no prompt UI exists yet.
                if(!_addedUI && flip) {
                    var talkComponent = Get<TalkComponent>();
                    if(talkComponent.UI == null && CrossoverCollabModule.GravityHelperImports.CreateUpsideDownTalkComponentUI != null) {
                        _addedUI = true;
                        Scene.Add(talkComponent.UI = CrossoverCollabModule.GravityHelperImports.CreateUpsideDownTalkComponentUI(talkComponent));
                    }
                }
                base.Update();
            }
            /// <summary>
            /// Entry point of the sequence: Interact, then UnlockRoutine if locked, then
            /// OpenDoorRoutine, Walk, the wipe and finally Transition.
            /// </summary>
            private void Interact(Player player)
            {                this.player = player;
                wasInvincible = SaveData.Instance.Assists.Invincible;
                var level = base.SceneAs<Level>();

                if (lockEnabled)
                {
                    // With the key flag set, the door unlocks; without it, only the optional
                    // dialog is shown, and with no dialog ID nothing happens.
                    if(level.Session.GetFlag(flag)) {
                        SaveData.Instance.Assists.Invincible = true;
                        level.PauseLock = true;
                        player.StateMachine.State = Player.StDummy;
                        Add(new Coroutine(UnlockRoutine()));
                        return;
                    }
                    
                    else if(!string.IsNullOrEmpty(dialogID)) {
                        Scene.Add(new MiniTextbox(dialogID));
                    }
                }
                else {
                    SaveData.Instance.Assists.Invincible = true;
                    level.PauseLock = true;
                    player.StateMachine.State = Player.StDummy;      
                    Add(new Coroutine(OpenDoorRoutine()));
                    return;
                }

            }

            /// <summary>
            /// Waits 1.5 s for the unlock animation and sound before the lock sprite is removed and
            /// the door opens.
            /// </summary>
            IEnumerator UnlockRoutine() {
                Audio.Play(lockSound);
                Lock.Play("Unlock");
                yield return 1.5f;
                lockEnabled = false;
                Remove(Lock);
                Add(new Coroutine(OpenDoorRoutine()));
            }
            IEnumerator OpenDoorRoutine() {
                // A door that is not in Idle skips the opening animation and goes straight to the
                // walk.
                if (Door.CurrentAnimationID == "Idle") {
                    Audio.Play(openSound);
                    Door.Play("Open");
                    yield return 0.40f;
                    Door.Play("Opened");
                }
                Add(new Coroutine(Walk()));
            }
            /// <summary>
            /// Runs on the destination door: it opens, returns to depth 100 so the player draws in
            /// front, closes, then hands control back to the player.
            /// </summary>
            public IEnumerator OpenClose()   {
                Player player = (this.Scene as Level).Tracker.GetEntity<Player>();
                player.StateMachine.State = Player.StDummy;
                Audio.Play(closeSound);
                Door.Play("Open");
                yield return 0.35f;
                Door.Play("Opened");
                yield return 0.05f;
                Depth = 100;
                yield return 0.05f;
                Door.Play("Close");
                yield return 0.40f;
                Door.Play("Idle");
                player.StateMachine.State = Player.StNormal;
            }
            /// <summary>
            /// The door's own session flag is set before teleporting, so it stays unlocked when the
            /// player comes back.
            /// </summary>
            private void Transition() {
                bool doorFound = false;
                var level = base.SceneAs<Level>();

                SaveData.Instance.Assists.Invincible = true;
                level.PauseLock = true;
                level.Session.SetFlag("PMDoor_" + id.Key, true);
                // Left or right transitions use the walk-in intro and skip the repositioning and
                // destination-door handling below.
                if(transitionRight) {
                    SaveData.Instance.Assists.Invincible = wasInvincible;
                    level.PauseLock = false;
                    level.TeleportTo(player, TProom, Player.IntroTypes.WalkInRight, new Vector2(tpX, tpY));
                    return;
                } if(transitionLeft) {
                    SaveData.Instance.Assists.Invincible = wasInvincible;
                    level.PauseLock = false;
                    level.TeleportTo(player, TProom, Player.IntroTypes.WalkInLeft, new Vector2(tpX, tpY));
                    return;
                }

                SaveData.Instance.Assists.Invincible = wasInvincible;
                level.PauseLock = false;
                level.TeleportTo(player, TProom, Player.IntroTypes.Transition, new Vector2(tpX, tpY));
				// Places the player at tpX and tpY, measured from the level's top-left bounds.
				player.Position = new Vector2(level.Bounds.X + tpX, level.Bounds.Y + tpY);
                // The destination gravity follows this door's flip setting, through the flag that
                // GravityHelper reads.
                level.Session.SetFlag("GravityHelper_PlayerInverted", flip);
                // Every door overlapping the player here is unlocked, remembered, drawn in front
                // at depth -13000 and animated open then closed.
                foreach (PMDoor door in level.Tracker.GetEntities<PMDoor>()) {
                    if (door.CollideCheck(player)) {
                                doorFound = true;
                                if(door.lockEnabled) {
                                    door.Remove(door.Lock);
                                    door.lockEnabled = false;
                                    level.Session.SetFlag("PMDoor_" + door.id.Key, true);
                                }
                                door.Depth = -13000;
                                door.Add(new Coroutine(door.OpenClose()));
                            }
                        }
                // Without a destination door no OpenClose runs, so the player leaves the dummy
                // state here.
                if(!doorFound) {
                    player.StateMachine.State = Player.StNormal;
                }
            }
            public IEnumerator Walk() {
                yield return player.DummyWalkTo(X, walkBackwards: false, 1f, false);
                // The wipe is centred 16 px above the door's position in screen space, and
                // Transition runs when the wipe-out finishes.
                SpotlightWipe.FocusPoint = Position - Calc.Floor(SceneAs<Level>().Camera.Position) - new Vector2(0f, 16f);
                new SpotlightWipe(base.Scene, wipeIn: false, delegate
                {
                    Transition();
                });
            }
        }
    }
}
