// Stand-in for Celeste's Player, PlayerSprite and PlayerDeadBody: Madeline with a state machine (normal walking,
// dash, swim, dummy for cutscenes), no gravity or jumping: she moves by her Speed and stops at solids.  She touches
// PlayerColliders and triggers, talks, carries followers, dies (the room then reloads) and raises Everest's after-update event.
using System;
using System.Collections;
using System.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

[Tracked]
public partial class Player : Actor
{
    public enum IntroTypes { Transition, Respawn, WalkInRight, WalkInLeft, Jump, WakeUp, Fall, TempleMirrorVoid, None, ThinkForABit }

    public const int StNormal = 0, StDash = 2, StSwim = 3, StDummy = 11;
    public const float MaxRun = 90f, DashSpeed = 240f, SwimSpeed = 60f, DummyWalkSpeed = 64f;

    public Vector2 Speed;
    public Facings Facing = Facings.Right;
    public readonly StateMachine StateMachine = new StateMachine(26);
    public readonly Leader Leader = new Leader();
    public readonly PlayerSprite Sprite = new PlayerSprite();
    public Level level;
    public int Dashes = 1;
    public int MaxDashes = 1;
    public bool Dead;
    public bool onGround;
    public bool DummyMoving;
    public bool DummyAutoAnimate = true;
    public bool ForceCameraUpdate;
    public float idleTimer;
    public int StrawberryCollectIndex;
    private float strawberryCollectResetTimer;
    private float dashTimer;
    private float dashAttackTimer;
    private readonly Hitbox normalHitbox = new Hitbox(8f, 11f, -4f, -11f);
    private readonly Hitbox duckHitbox = new Hitbox(8f, 6f, -4f, -6f);

    public Player(Vector2 position) : base(position)
    {
        Collider = normalHitbox;
        StateMachine.SetCallbacks(StNormal, NormalUpdate);
        StateMachine.SetCallbacks(StDash, DashUpdate, null, DashBegin);
        StateMachine.SetCallbacks(StSwim, SwimUpdate);
        StateMachine.SetCallbacks(StDummy, DummyUpdate);
        Add(StateMachine, Leader, Sprite);
    }

    public bool DashAttacking => dashAttackTimer > 0f;

    public bool Ducking
    {
        get => Collider == duckHitbox;
        set => Collider = value ? duckHitbox : normalHitbox;
    }

    /// <summary>Whether she can stand up: not ducking, or no solid where her standing hitbox would be.</summary>
    public bool CanUnDuck
    {
        get
        {
            if (!Ducking) return true;
            Collider = normalHitbox;
            bool free = !CollideCheck<Solid>();
            Collider = duckHitbox;
            return free;
        }
    }

    public bool SwimCheck() => CollideCheck<Water>();

    public bool RefillDash()
    {
        if (Dashes >= MaxDashes) return false;
        Dashes = MaxDashes;
        return true;
    }

    public override void Added(Scene scene) => On.Celeste.Player.Added_Hooks.Chain((self, s) => self.AddedBody(s))(this, scene);

    private void AddedBody(Scene scene)
    {
        base.Added(scene);
        level = scene as Level;
        Dead = false;
    }

    public override void Update()
    {
        float dt = Engine.DeltaTime;
        if (strawberryCollectResetTimer > 0f && (strawberryCollectResetTimer -= dt) <= 0f) StrawberryCollectIndex = 0;
        dashAttackTimer = Math.Max(0f, dashAttackTimer - dt);
        base.Update();
        if (MoveH(Speed.X * dt)) Speed.X = 0f;
        if (MoveV(Speed.Y * dt)) Speed.Y = 0f;
        onGround = OnGround();
        idleTimer = StateMachine.State == StNormal && Speed == Vector2.Zero ? idleTimer + dt : 0f;
        Animate();
        foreach (PlayerCollider collider in Scene.Tracker.GetComponents<PlayerCollider>().Cast<PlayerCollider>().ToArray())
            if (!Dead && Scene != null) collider.Check(this);
        if (Scene != null && !Dead)
        {
            foreach (Trigger trigger in Scene.Tracker.GetEntities<Trigger>().Cast<Trigger>().ToArray())
            {
                if (Scene == null || Dead) break;
                if (CollideCheck(trigger))
                {
                    if (!trigger.Triggered)
                    {
                        trigger.Triggered = true;
                        trigger.OnEnter(this);
                    }
                    trigger.OnStay(this);
                }
                else if (trigger.Triggered)
                {
                    trigger.Triggered = false;
                    trigger.OnLeave(this);
                }
            }
        }
        Everest.Events.Player.AfterUpdate(this);
    }

    private void Animate()
    {
        int state = StateMachine.State;
        Sprite.Scale.X = Math.Abs(Sprite.Scale.X) * (int)Facing;
        // Only the normal and dummy states choose an animation here, and only by whether
        // horizontal speed is zero; Celeste's player also picks ducking, falling, dashing,
        // climbing and other animations by state, ground and speed.
        if (state == StNormal) Sprite.Play(Speed.X == 0f ? "idle" : "runSlow");
        else if (state == StDummy && DummyAutoAnimate) Sprite.Play(Speed.X == 0f ? "idle" : "walk");
    }

    private int NormalUpdate()
    {
        if (SwimCheck()) return StSwim;
        if (Input.Dash.Pressed && Dashes > 0 && !(TalkComponent.PlayerOver != null && Input.Talk.Check)) return StDash;
        float move = Math.Sign(Input.Aim.Value.X);
        if (move != 0f) Facing = (Facings)(int)move;
        Speed.X = Calc.Approach(Speed.X, move * MaxRun, 1000f * Engine.DeltaTime);
        return StNormal;
    }

    private void DashBegin()
    {
        Input.Dash.ConsumePress();
        Dashes--;
        if (level != null) level.Session.Dashes++;
        dashTimer = 0.15f;
        dashAttackTimer = 0.3f;
        Vector2 aim = Input.Aim.Value;
        Speed = (aim == Vector2.Zero ? new Vector2((int)Facing, 0f) : aim.SafeNormalize()) * DashSpeed;
    }

    private int DashUpdate()
    {
        if ((dashTimer -= Engine.DeltaTime) > 0f) return StDash;
        Speed.Y = 0f;
        return StNormal;
    }

    private int SwimUpdate() => On.Celeste.Player.SwimUpdate_Hooks.Chain(self => self.SwimUpdateBody())(this);

    private int SwimUpdateBody()
    {
        if (!SwimCheck()) return StNormal;
        Speed = Calc.Approach(Speed, Input.Feather.Value.SafeNormalize() * SwimSpeed, 600f * Engine.DeltaTime);
        return StSwim;
    }

    private int DummyUpdate()
    {
        if (!DummyMoving) Speed.X = Calc.Approach(Speed.X, 0f, 400f * Engine.DeltaTime);
        return StDummy;
    }

    /// <summary>Walks (in the dummy state) to x, stopping at a wall unless keepWalkingIntoWalls.</summary>
    public IEnumerator DummyWalkTo(float x, bool walkBackwards = false, float speedMultiplier = 1f, bool keepWalkingIntoWalls = false)
    {
        StateMachine.State = StDummy;
        if (Math.Abs(X - x) <= 4f || Dead) yield break;
        DummyMoving = true;
        int direction = Math.Sign(x - X);
        Facing = (Facings)(walkBackwards ? -direction : direction);
        while (Math.Abs(x - X) > 4f && Scene != null && (keepWalkingIntoWalls || !CollideCheck<Solid>(Position + Vector2.UnitX * direction)))
        {
            Speed.X = Calc.Approach(Speed.X, direction * DummyWalkSpeed * speedMultiplier, 1000f * Engine.DeltaTime);
            yield return null;
        }
        Speed.X = 0f;
        DummyMoving = false;
    }

    /// <summary>Kills her (unless invincible by assist, when not forced): followers are lost, the death counted, and a
    /// dead body reloads the room.</summary>
    public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) =>
        On.Celeste.Player.Die_Hooks.Chain((self, d, e, r) => self.DieBody(d, e, r))(this, direction, evenIfInvincible, registerDeathInStats);

    private PlayerDeadBody DieBody(Vector2 direction, bool evenIfInvincible, bool registerDeathInStats)
    {
        if (Dead || Scene == null || (!evenIfInvincible && SaveData.Instance.Assists.Invincible)) return null;
        Dead = true;
        Leader.LoseFollowers();
        if (registerDeathInStats && level != null)
        {
            level.Session.Deaths++;
            SaveData.Instance.AddDeath(level.Session.Area);
        }
        PlayerDeadBody body = new PlayerDeadBody(this);
        Scene.Add(body);
        RemoveSelf();
        return body;
    }

    internal void CollectedStrawberry()
    {
        StrawberryCollectIndex++;
        strawberryCollectResetTimer = 2.5f;
    }
}

/// <summary>Madeline's sprite: the animations the game plays on her (frames from characters/player/ in the Gameplay atlas).</summary>
public partial class PlayerSprite : Sprite
{
    /// <summary>
    /// Only four looping animations are set up here, read straight from the atlas path; Celeste's
    /// PlayerSprite builds its animations from the sprite bank, chosen by the sprite's mode.
    /// </summary>
    public PlayerSprite() : base(GFX.Game, "characters/player/")
    {
        AddLoop("idle", "idle", 0.1f);
        AddLoop("walk", "walk", 0.08f);
        AddLoop("runSlow", "runSlow", 0.07f);
        AddLoop("runFast", "runFast", 0.05f);
        Justify = new Vector2(0.5f, 1f);
        Play("idle");
    }
}

/// <summary>What is left when the player dies: after a moment it reloads the room.</summary>
public partial class PlayerDeadBody : Entity
{
    public PlayerDeadBody(Player player) : base(player.Position) => Add(new Coroutine(Routine()));

    private IEnumerator Routine()
    {
        yield return 0.8f;
        Level level = SceneAs<Level>();
        RemoveSelf();
        level?.Reload();
    }
}
