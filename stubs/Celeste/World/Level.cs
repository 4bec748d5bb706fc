// Stand-in for Celeste's Level: the scene of one chapter.  It loads the session's room from the map (entities built by
// name through Everest, the player at the respawn point), follows the player with the camera, moves between rooms,
// pauses with Celeste's pause menu, runs cutscenes, and completes and saves the area.
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste;

public partial class Level : Scene
{
    public const int GameWidth = 320, GameHeight = 180;

    public Session Session;
    public Camera Camera = new Camera(GameWidth, GameHeight);
    public ParticleSystem ParticlesFG = new ParticleSystem(-50000, 800) { Tag = Tags.Persistent };
    public FormationBackdrop FormationBackdrop = new FormationBackdrop();
    public bool PauseLock;
    public bool CanRetry = true;
    public bool Completed;
    public bool InCutscene;
    public bool SkippingCutscene;
    public PlayerDeadBody RetryPlayerCorpse;
    private Action<Level> onCutsceneSkip;
    private TextMenu pauseMenu;
    private bool registeredComplete;
    private bool keepPlayerPosition;

    public Level() => Add(ParticlesFG);

    public Rectangle Bounds => Session.LevelData?.Bounds ?? Rectangle.Empty;

    public bool FrozenOrPaused => Paused;

    public bool IsInCamera(Vector2 position, float expand) =>
        position.X >= Camera.Left - expand && position.X <= Camera.Right + expand
        && position.Y >= Camera.Top - expand && position.Y <= Camera.Bottom + expand;

    public override void Begin() => On.Celeste.Level.Begin_Hooks.Chain(self => self.BeginBody())(this);

    private void BeginBody()
    {
        base.Begin();
        Session.Audio.Apply();
    }

    /// <summary>Runs every LevelEndingHook when the level scene ends.</summary>
    public override void End()
    {
        base.End();
        foreach (LevelEndingHook hook in Tracker.GetComponents<LevelEndingHook>().ToArray())
            hook.OnEnd?.Invoke();
    }

    public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) =>
        On.Celeste.Level.LoadLevel_Hooks.Chain((self, intro, fromLoader) => self.LoadLevelBody(intro))(this, playerIntro, isFromLoader);

    private void LoadLevelBody(Player.IntroTypes playerIntro)
    {
        LevelData room = Session.LevelData;
        if (room == null)
        {
            Session.Level = Session.MapData?.StartLevel()?.Name;
            room = Session.LevelData ?? throw new InvalidOperationException($"The map of {Session.Area} has no room '{Session.Level}'");
        }
        Session.RespawnPoint ??= Session.GetSpawnPoint(room.Position);
        foreach (EntityData data in room.Entities.Concat(room.Triggers))
        {
            if (Session.DoNotLoad.Contains(new EntityID(room.Name, data.ID))) continue;
            Entity entity = Everest.Loader.CreateCustomEntity(data, room.Position, this, room) ?? CreateCelesteEntity(data, room);
            if (entity != null) Add(entity);
            else Logger.Warn("Level", $"No entity named {data.Name} (room {room.Name})");
        }
        Player player = Tracker.GetEntity<Player>();
        if (player == null) Add(player = new Player(Session.RespawnPoint.Value));
        else if (!keepPlayerPosition) player.Position = Session.RespawnPoint.Value;
        if (playerIntro == Player.IntroTypes.WalkInLeft) player.Facing = Facings.Right;
        if (playerIntro == Player.IntroTypes.WalkInRight) player.Facing = Facings.Left;
        Entities.UpdateLists();
        UpdateCamera(player);
        Session.JustStarted = false;
    }

    /// <summary>The entities Celeste itself builds from map data (the mod's and helpers' ones are built by Everest).</summary>
    private static Entity CreateCelesteEntity(EntityData data, LevelData room)
    {
        EntityID id = new EntityID(room.Name, data.ID);
        return data.Name switch
        {
            "strawberry" or "goldenBerry" => new Strawberry(data, room.Position, id),
            "blackGem" => new HeartGem(data, room.Position, id),
            "refill" => new Refill(data, room.Position),
            "eventTrigger" => new EventTrigger(data, room.Position),
            "cutsceneNode" => new CutsceneNode(data, room.Position),
            _ => null
        };
    }

    /// <summary>Removes the room's entities, keeping persistent ones and those given.</summary>
    private void UnloadLevel(ICollection<Entity> keep)
    {
        foreach (Entity entity in Entities)
            if (!entity.TagCheck(Tags.Persistent) && !keep.Contains(entity))
                Remove(entity);
        Entities.UpdateLists();
    }

    private static List<Entity> WithFollowers(Player player) =>
        player == null ? new List<Entity>() : player.Leader.Followers.Select(f => f.Entity).Where(e => e != null).Append(player).ToList();

    /// <summary>Reloads the room (after a death): the room's entities and a new player at the respawn point.</summary>
    public void Reload()
    {
        if (Completed) return;
        RetryPlayerCorpse = null;
        UnloadLevel(Array.Empty<Entity>());
        LoadLevel(Player.IntroTypes.Respawn);
    }

    /// <summary>Moves the player (and the strawberries following it) to the spawn of another room nearest to
    /// nearestSpawn, given relative to that room.  Arriving by any intro but Transition, she starts afresh (normal state).</summary>
    public void TeleportTo(Player player, string nextLevel, Player.IntroTypes introType, Vector2? nearestSpawn = null)
    {
        UnloadLevel(WithFollowers(player));
        if (introType != Player.IntroTypes.Transition) player.StateMachine.State = Player.StNormal;
        Session.Level = nextLevel;
        Session.FirstLevel = false;
        LevelData room = Session.LevelData ?? throw new InvalidOperationException($"No room '{nextLevel}'");
        Session.RespawnPoint = Session.GetSpawnPoint(room.Position + (nearestSpawn ?? Vector2.Zero));
        LoadLevel(introType);
    }

    /// <summary>The player walked out of the room into another one: transition listeners hear it, the new room loads.</summary>
    private void TransitionTo(LevelData next, Player player)
    {
        foreach (TransitionListener listener in Tracker.GetComponents<TransitionListener>().ToArray())
            listener.OnOutBegin?.Invoke();
        UnloadLevel(WithFollowers(player));
        Session.Level = next.Name;
        Session.FirstLevel = false;
        Session.RespawnPoint = Session.GetSpawnPoint(player.Position);
        keepPlayerPosition = true;
        LoadLevel(Player.IntroTypes.Transition);
        keepPlayerPosition = false;
    }

    public override void Update() => On.Celeste.Level.Update_Hooks.Chain(self => self.UpdateBody())(this);

    private void UpdateBody()
    {
        if (Paused)
        {
            if (pauseMenu != null && Input.Pause.Pressed) pauseMenu.OnCancel?.Invoke();
            foreach (Entity entity in Entities)
                if (entity.Active && entity.Scene == this && entity.TagCheck(Tags.PauseUpdate))
                    entity.Update();
        }
        else
        {
            if (!PauseLock && !Completed && (Input.Pause.Pressed || Input.ESC.Pressed))
            {
                Input.Pause.ConsumePress();
                Input.ESC.ConsumePress();
                Pause();
            }
            else
            {
                if (!Completed)
                {
                    long ticks = TimeSpan.FromSeconds(Engine.RawDeltaTime).Ticks;
                    Session.Time += ticks;
                    SaveData.Instance.AddTime(Session.Area, ticks);
                }
                Entities.Update();
                Player player = Tracker.GetEntity<Player>();
                if (player != null && !Bounds.Contains((int)player.X, (int)player.Y))
                {
                    LevelData next = Session.MapData?.Levels.FirstOrDefault(l => l != Session.LevelData && l.Bounds.Contains((int)player.X, (int)player.Y));
                    if (next != null) TransitionTo(next, player);
                }
                // a cutscene holding the player (dummy state) keeps the camera where it puts it, unless it forces the follow
                if (player?.StateMachine.State != Player.StDummy || player.ForceCameraUpdate) UpdateCamera(player);
            }
        }
        foreach (Renderer renderer in Renderers.ToArray())
            renderer.Update(this);
        Everest.Events.Level.AfterUpdate(this);
    }

    private void UpdateCamera(Player player)
    {
        if (player == null) return;
        Rectangle bounds = Bounds;
        Camera.Position = new Vector2(
            Math.Clamp(player.X - GameWidth / 2f, bounds.Left, Math.Max(bounds.Left, bounds.Right - GameWidth)),
            Math.Clamp(player.Y - GameHeight / 2f, bounds.Top, Math.Max(bounds.Top, bounds.Bottom - GameHeight)));
    }

    /// <summary>Opens the pause menu: Resume, Skip Cutscene (in a cutscene) or Retry, Save &amp; Quit, then the mods' buttons.</summary>
    public void Pause()
    {
        Paused = true;
        TextMenu menu = pauseMenu = new TextMenu();
        void Unpause()
        {
            menu.Close();
            if (pauseMenu == menu) pauseMenu = null;
            Paused = false;
        }
        menu.OnCancel = Unpause;
        menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_resume")) { OnPressed = Unpause });
        if (InCutscene && !SkippingCutscene)
            menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_skip_cutscene")) { OnPressed = () => { Unpause(); SkipCutscene(); } });
        else if (CanRetry)
            menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_retry")) { OnPressed = () => { Unpause(); RetryPlayerCorpse = Tracker.GetEntity<Player>()?.Die(Vector2.Zero, true); } });
        menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_savequit")) { OnPressed = () => { Unpause(); Engine.Scene = new LevelExit(LevelExit.Mode.SaveAndQuit, Session); } });
        Everest.Events.Level.CreatePauseMenuButtons(this, menu, false);
        Add(menu);
    }

    public void StartCutscene(Action<Level> onSkip)
    {
        InCutscene = true;
        onCutsceneSkip = onSkip;
    }

    public void SkipCutscene()
    {
        if (!InCutscene || SkippingCutscene) return;
        SkippingCutscene = true;
        onCutsceneSkip?.Invoke(this);
    }

    public void EndCutscene()
    {
        InCutscene = false;
        SkippingCutscene = false;
        onCutsceneSkip = null;
    }

    public void RegisterAreaComplete()
    {
        if (registeredComplete) return;
        registeredComplete = true;
        SaveData.Instance.RegisterCompletion(Session);
    }

    /// <summary>Ends the chapter: registers the completion, then (after a wipe) leaves for the LevelExit scene.</summary>
    public void CompleteArea(bool spotlightWipe = true, bool skipScreenWipe = false, bool skipCompleteScreen = false)
    {
        if (Completed) return;
        Completed = true;
        PauseLock = true;
        RegisterAreaComplete();
        void Exit() => Engine.Scene = new LevelExit(LevelExit.Mode.Completed, Session);
        if (skipScreenWipe) Exit();
        else if (spotlightWipe) new SpotlightWipe(this, false, Exit);
        else new FadeWipe(this, false, Exit);
    }

    /// <summary>Saves the file (and every mod's save data and session) with this session as the one in progress.</summary>
    public void AutoSave()
    {
        SaveData.Instance.CurrentSession = Session;
        SaveData.Instance.Save();
    }

    /// <summary>Runs the BeforeRenderHooks (which draw into their render targets) before the frame is drawn.</summary>
    public override void BeforeRender()
    {
        foreach (BeforeRenderHook hook in Tracker.GetComponents<BeforeRenderHook>().ToArray())
            if (hook.Visible && hook.Entity?.Visible == true)
                hook.Callback?.Invoke();
        base.BeforeRender();
    }

    /// <summary>Gameplay in the 320x180 camera view scaled to the screen, then SubHUD and HUD entities in HUD space, then wipes.</summary>
    public override void Render()
    {
        SpriteBatch batch = Draw.SpriteBatch;
        Matrix game = Camera.Matrix * Matrix.CreateScale(Engine.Width / (float)GameWidth) * Engine.ScreenMatrix;
        batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, game);
        Entities.RenderExcept(Tags.HUD | TagsExt.SubHUD);
        batch.End();
        batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, Engine.ScreenMatrix);
        if (FormationBackdrop.Display) Draw.Rect(0, 0, Engine.Width, Engine.Height, Color.Black * FormationBackdrop.Alpha);
        Entities.RenderOnly(TagsExt.SubHUD);
        Entities.RenderOnly(Tags.HUD);
        batch.End();
        foreach (Renderer renderer in Renderers.ToArray())
            if (renderer.Visible)
                renderer.Render(this);
    }
}

/// <summary>Stand-in for Celeste's FormationBackdrop: a black screen over the gameplay, shown with an alpha.</summary>
public partial class FormationBackdrop
{
    public bool Display;
    public float Alpha = 1f;
}

/// <summary>Stand-in for Celeste's LevelExit: the scene after leaving a level, which saves the file.</summary>
public partial class LevelExit : Scene
{
    public enum Mode { SaveAndQuit, Completed }

    public readonly Mode ExitMode;
    public readonly Session Session;

    public LevelExit(Mode mode, Session session)
    {
        ExitMode = mode;
        Session = session;
    }

    public override void Begin()
    {
        base.Begin();
        SaveData.Instance.CurrentSession = ExitMode == Mode.SaveAndQuit ? Session : null;
        SaveData.Instance.Save();
    }
}
