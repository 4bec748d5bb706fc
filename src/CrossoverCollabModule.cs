/*
 * Sets up the module: Load wires mod-interop imports, Everest menu events and game hooks, and
 * Unload removes that same set and disposes the IL hooks. Two pause-menu buttons are added on
 * demand, one to leave the computer state and one to teleport to a room set by a
 * ReturnToRoomController in the level. For maps whose SID contains both "Knight" and "Crossover",
 * a level-load hook and a flag hook install IL hooks on Nail methods. These hooks are kept in
 * static fields, so each reinstall first disposes the previous one. Static helpers build colliders
 * that call Lua functions and a coroutine that pins a player's vertical speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Kelper.Components;
using Celeste.Mod.Kelper.Mechanics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonoMod.Cil;
using MonoMod.ModInterop;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;
using Monocle;
using NLua;
using Celeste.Mod.CrossoverCollab.Deathwish;
using Celeste.Mod.CrossoverCollab.Terraria;
using Celeste.Mod.CrossoverCollab.Code.lobby;
using Celeste.Mod.CrossoverCollab.Code.Pets;
using Celeste.Mod.CrossoverCollab.Lobby;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;

namespace Celeste.Mod.CrossoverCollab;

public class CrossoverCollabModule : EverestModule {
    /// <summary>
    /// Set by the constructor; the static Settings and Session accessors read their values through
    /// it, so they only work once the module has been constructed.
    /// </summary>
    public static CrossoverCollabModule Instance;

    // init font that displays in the map
    public PixelFont CommodoreFont;

    internal static SpriteBank CyretixBossBank;
    internal static SpriteBank FlameSprites;

    public static TextMenu ExitBerryOSMenu;
    public static TextMenu ReturnToGDMenu;

    public override Type SettingsType => typeof(CrossoverCollabModuleSettings);
    public static CrossoverCollabModuleSettings Settings => (CrossoverCollabModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(CrossoverCollabModuleSession);
    public static CrossoverCollabModuleSession Session => (CrossoverCollabModuleSession) Instance._Session;

    /// <summary>
    /// Names from blacklist whose mods Load found loaded; Unload replaces it with an empty list.
    /// </summary>
    internal static List<string> EnabledBlacklistMods = new();

    // add more mods that you don't want this to interfere with? I honestly don't know if that will work properly, but it may??
    private readonly string[] blacklist = { "AltLevelsHelper", "LoungeMod" };

    public CrossoverCollabModule() {
        Instance = this;
        Logger.SetLogLevel("CrossoverCollab", LogLevel.Info);
    }

    public override void Load() {
        typeof(CollabUtils2Imports).ModInterop();
        typeof(GravityHelperImports).ModInterop();
        typeof(GameHelperImports).ModInterop();

        Everest.Events.MainMenu.OnCreateButtons += MainMenu_OnCreateButtons;
        Everest.Events.Level.OnCreatePauseMenuButtons += OnCreatePauseMenuButtons;

        DeathwishBerry.Hook();
        TerrariaHooks.Hook();
        YumeNikkiHooks.Hook();

        Pet.Load();

        On.Celeste.Level.LoadLevel += ApplyLengthIfHK;
        On.Celeste.Session.SetFlag += ChangeToFinalSwing;

        // A blacklisted mod counts as enabled if the dependency check passes at either version
        // 0.0.0 or 1.0.0; the continue keeps a name from being added twice.
        foreach (string s in blacklist)
        {
            Version someVersion = new Version(0, 0, 0);
            Version someVersion2 = new Version(1, 0, 0);
            if (Everest.Loader.DependencyLoaded(new EverestModuleMetadata {Name = s, Version = someVersion}))
            {
                EnabledBlacklistMods.Add(s);
                continue;
            }
            if (Everest.Loader.DependencyLoaded(new EverestModuleMetadata {Name = s, Version = someVersion2}))
            {
                EnabledBlacklistMods.Add(s);
            }
        }
    }

    private void OnCreatePauseMenuButtons(Level level, TextMenu menu, bool minimal) {
        // Everest can call this without a level, and then no buttons are added.
        if (level == null) {
            return;
        }
        // While the computer flag is set, an exit button goes at position 2. Pressing it releases
        // the computer audio snapshot, unlocks the player into the normal state, clears the flag
        // and moves the player 14 units down. It then removes the Lobby entity, ends any intro
        // cutscene, closes the menu and unpauses.
        if (Session.IsUsingComputer) {
            ExitBerryOSMenu = menu;
            menu.Insert(2, new TextMenu.Button(Dialog.Clean("CrossoverCollab_ExitBerryOS")) {
                OnPressed = () => {
                    Audio.ReleaseSnapshot(level.Tracker.GetEntity<LobbyEntity>().computerSnapshot);
                    if (PointsModule.SaveData.Settings_Sounds) {
                        Audio.Play("event:/CC/CC_Lobby/CC_ShuttingDown_Chime");
                    }
                    level.Tracker.GetEntity<Player>().StateMachine.Locked = false;
                    level.Tracker.GetEntity<Player>().StateMachine.State = Player.StNormal;
                    Session.IsUsingComputer = false;
                    level.Tracker.GetEntity<Player>().Position.Y += 14;
                    level.Tracker.GetEntity<Lobby.Lobby>().RemoveSelf();
                    level.Entities.FindFirst<CCIntroCutscene>()?.EndCutscene(level, true);
                    level.CanRetry = true;
                    ExitBerryOSMenu.Close();
                    level.Paused = false;
                }
            });
        }

        ReturnToRoomController controller = level.Tracker.GetEntity<ReturnToRoomController>();
        Player player = level.Tracker.GetEntity<Player>();

        // The room-return button needs both a controller and a player in the level, and is
        // withheld while the controller's prevention flag is set; that return only skips this
        // button, since the computer button above is already in the menu.
        if (controller is not null && player is not null) {
            if (!string.IsNullOrEmpty(controller.preventionFlag) && level.Session.GetFlag(controller.preventionFlag)) {
                return;
            }

            // Finds the save-and-quit button by its localized label, and nothing is added if it is
            // missing. The new button goes menuIndex places after that index, so with menuIndex 0
            // it takes the save-and-quit slot and pushes that button down one.
            int index = menu.Items.FindIndex(item =>
                item is TextMenu.Button btn && btn.Label == Dialog.Clean("menu_pause_savequit"));

            if (index >= 0) {
                ReturnToGDMenu = menu;
                menu.Insert(index + controller.menuIndex,
                    new TextMenu.Button(Dialog.Clean(controller.dialogID)) {
                        OnPressed = delegate {
                            // flagsToUnset is comma separated and empty pieces are skipped, so
                            // "a,,b" clears only a and b.
                            if (!string.IsNullOrEmpty(controller.flagsToUnset)) {
                                string[] flags = controller.flagsToUnset.Split(',');

                                foreach (string flag in flags) {
                                    if (!string.IsNullOrEmpty(flag)) {
                                        level.Session.SetFlag(flag, false);
                                    }
                                }
                            }
                            Audio.Play(controller.sound, player.Center);
                            if (controller.loseFollowers) {
                                player.Leader.LoseFollowers();
                            }
                            // The teleport is deferred to the end of the frame, so it runs after
                            // the button press and the unpause have been handled.
                            level.OnEndOfFrame += () => {
                                level.TeleportTo(
                                    player,
                                    controller.roomName,
                                    controller.introType,
                                    new Vector2(controller.closestSpawnX, controller.closestSpawnY)
                                );
                            };
                            level.Paused = false;
                        }
                    }
                );
            }
        }
    }

    /// <summary>
    /// Undoes what Load and the flag hooks set up. The IL hooks are disposed here because otherwise
    /// they are only removed on a later level load or flag change.
    /// </summary>
    public override void Unload() {
        Everest.Events.MainMenu.OnCreateButtons -= MainMenu_OnCreateButtons;
        Everest.Events.Level.OnCreatePauseMenuButtons -= OnCreatePauseMenuButtons;

        DeathwishBerry.Unhook();
        TerrariaHooks.Unhook();
        YumeNikkiHooks.Unhook();

        Pet.Unload();

        On.Celeste.Level.LoadLevel -= ApplyLengthIfHK;
        On.Celeste.Session.SetFlag -= ChangeToFinalSwing;

        longerSwing?.Dispose();
        finalSwing?.Dispose();

        EnabledBlacklistMods = new List<string>();
    }

    /// <summary>
    /// The font is loaded each time the main menu builds its buttons; a null reference during
    /// loading is logged as a warning and leaves CommodoreFont unchanged.
    /// </summary>
    private void MainMenu_OnCreateButtons(OuiMainMenu menu, List<MenuButton> buttons) {
        try {
            CommodoreFont = Fonts.Load("Commodore 64");
        }
        catch (NullReferenceException e)
        {
            Logger.Log(LogLevel.Warn, "Crossover Collab", $"Failed to load Commodore font for show room names: {e}");
        }
    }

    // load the sprite banks
    public override void LoadContent(bool firstLoad) {
        // Both banks read their sprite definitions from XML under Graphics/CCxmls with textures
        // from GFX.Game, and they are rebuilt on every content load.
        base.LoadContent(firstLoad);

        CyretixBossBank =
            new SpriteBank(GFX.Game, "Graphics/CCxmls/CyretixBoss/Sprites.xml");
        FlameSprites =
            new SpriteBank(GFX.Game, "Graphics/CCxmls/Ralnotro/Sprites.xml");
    }

    /// <summary>
    /// ModInterop in Load fills these delegate fields from the exports of the named mods, so
    /// calling one runs that mod's code.
    /// </summary>
    [ModImportName("GameHelper")]
    public static class GameHelperImports
    {
        public static Action<Func<Session, LevelData, EntityData, Dictionary<string, object>>> AddGenerateDebugDecalEvent,
            RemoveGenerateDebugDecalEvent;
    }

    [ModImportName("GravityHelper")]
    public static class GravityHelperImports {
        public static Func<TalkComponent, TalkComponent.TalkComponentUI> CreateUpsideDownTalkComponentUI;
    }

    [ModImportName("CollabUtils2.ReturnToLobbyHelper")]
    public static class CollabUtils2Imports
    {
        public static Func<string, bool> HasSavedState;
        public static Action<string, string, int, bool, bool> TeleportToMapWithReturnToLobby;
        public static Action<string, string, int, bool, bool, string, bool> TeleportToMapWithReturnToLobbyAndGym;
        public static Func<IEnumerator> DisplayCollabMapEndScreenIfEnabled;
        public static Action TriggerReturnToLobby;
    }

    /// <summary>
    /// Returns an EntityData with a fresh, empty Values dictionary, so callers can add keys at
    /// once.
    /// </summary>
    public static EntityData MakeEntityData()
    {
        return new EntityData {
            Values = new Dictionary<string, object>()
        };
    }

    // what a mess lol
    private static void ApplyLengthIfHK(On.Celeste.Level.orig_LoadLevel orig, Level self, Player.IntroTypes playerIntro, bool isFromLoader) {
        // Only loads that come from the level loader act here. A matching map installs the
        // longer-swing IL hook and adds a level flag, and any other map removes the hook. Room
        // transitions inside a map leave the hook as it is.
        string currentMap = self.Session.Area.SID;

        if (isFromLoader && currentMap.Contains("Knight") && currentMap.Contains("Crossover")) {
            // Disposing first keeps a reload of the same map from stacking a second hook on
            // SwingBegin.
            longerSwing?.Dispose();
            longerSwing = new ILHook(typeof(Nail).GetMethod("SwingBegin", BindingFlags.Public | BindingFlags.Static),
                MakeLongerSwing);

            self.Session.LevelFlags.Add("elvabex_sj/custom_dusties_outline_DO_NOT_USE_I_WILL_NOT_SUPPORT");
        } else if (isFromLoader) {
            longerSwing?.Dispose();
        }

        // orig runs after the hook is in place, so the level being loaded already uses the changed
        // swing.
        orig(self, playerIntro, isFromLoader);
    }

    private static ILHook longerSwing;

    /// <summary>
    /// Rewrites every 0.1f constant in Nail.SwingBegin: after each such load, the pushed 0.1 is
    /// popped and 0.3 is pushed instead, so each of those values triples.
    /// </summary>
    private static void MakeLongerSwing(ILContext il) {
        ILCursor cursor = new ILCursor(il);

        while (cursor.TryGotoNext(MoveType.After, instr => instr.MatchLdcR4(0.1f))) {
            cursor.EmitPop();
            cursor.EmitLdcR4(0.3f);
        }
    }

    /// <summary>
    /// Reacts only to the giant-nail flag in a matching map: setting it true installs the hook on
    /// Nail.NailCollide, and setting it false disposes it. orig runs afterwards, so the flag is
    /// stored after the hook changes; ChangeNailHitbox reads the flag when the nail collides, not
    /// here.
    /// </summary>
    private static void ChangeToFinalSwing(On.Celeste.Session.orig_SetFlag orig, Session self, string flag, bool setTo) {
        if (self.Area.SID.Contains("Knight") && self.Area.SID.Contains("Crossover") && flag == "MakePlayerNailGiantWowSoSuchSize500pix") {
            if (setTo) {
                finalSwing?.Dispose();
                finalSwing =
                    new ILHook(typeof(Nail).GetMethod("NailCollide", BindingFlags.Public | BindingFlags.Static),
                        MakeFinalSwing);
            } else {
                finalSwing?.Dispose();
            }
        }

        orig(self, flag, setTo);
    }

    private static ILHook finalSwing;

    /// <summary>
    /// Only the first set_Collider call in NailCollide is patched. Right after it, argument 0 is
    /// passed to ChangeNailHitbox, which may replace the collider just assigned; because the
    /// delegate takes a Player, argument 0 must be the player.
    /// </summary>
    private static void MakeFinalSwing(ILContext il) {
        ILCursor cursor = new ILCursor(il);

        if (cursor.TryGotoNext(MoveType.After, instr => instr.MatchCallvirt<Entity>("set_Collider"))) {
            cursor.EmitLdarg0();
            cursor.EmitDelegate<Action<Player>>(ChangeNailHitbox);
        }
    }

    /// <summary>
    /// One shared hitbox 500 wide and 14 tall, offset by (1, -14), so relative to its entity it
    /// spans x 1 to 501 and y -14 to 0.
    /// </summary>
    private static Hitbox giantHitbox = new Hitbox(500, 14, 1, -14);

    /// <summary>
    /// Checks the flag on each call, so while the flag is cleared the collider set by NailCollide
    /// stays in place even if the hook is still installed.
    /// </summary>
    private static void ChangeNailHitbox(Player self) {
        if (self.level.Session.GetFlag("MakePlayerNailGiantWowSoSuchSize500pix")) {
            self.Collider = giantHitbox;
        }
    }

    /// <summary>
    /// The Lua function receives only the nail direction, not the player. Its first return value is
    /// cast to bool as the hit result, so it must return a boolean first.
    /// </summary>
    public static KelperNailCollider CreateNailColliderDelegate(LuaFunction action, Collider hitbox = null)
    {
        KelperNailCollider collider = KelperNailCollider.CreateCollider(null, hitbox);
        collider.HitAction = (Player player, Vector2 nailDir) =>
            (bool) ((object[]) action.Call(nailDir)).First();
        return collider;
    }

    /// <summary>
    /// Each collision with a player calls the Lua function with that player; an omitted hitbox is
    /// passed through as null.
    /// </summary>
    public static PlayerCollider CreatePlayerCollider(LuaFunction action, Collider hitbox = null)
    {
        return new PlayerCollider(entity =>
        {
            action.Call(entity);
        }, hitbox);
    }

    /// <summary>
    /// Sets the player's vertical speed to value every frame with no exit; it stops only when the
    /// coroutine is no longer updated.
    /// </summary>
    private static IEnumerator KeepPlayerSpeed(Player player, int value) {
        while (true) {
            player.Speed.Y = value;
            yield return null;
        }
    }

    /// <summary>
    /// Wraps KeepPlayerSpeed in a Coroutine, which has no effect until it is added to an entity.
    /// </summary>
    public static Coroutine PlayerSpeedCoroutine(Player player, int value) {
        return new Coroutine(KeepPlayerSpeed(player, value));
    }
}
