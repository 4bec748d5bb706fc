// Stand-in for MonoMod's generated On.Celeste.* hook events (orig_/hook_ delegate pairs) of the Celeste methods the
// mod hooks; the stand-in methods call through *_Hooks.Chain so the hooks run exactly where Celeste runs the method.
using Microsoft.Xna.Framework;
using Monocle;

namespace On.Celeste;

public static partial class Level
{
    public delegate void orig_Begin(global::Celeste.Level self);
    public delegate void hook_Begin(orig_Begin orig, global::Celeste.Level self);
    public delegate void orig_Update(global::Celeste.Level self);
    public delegate void hook_Update(orig_Update orig, global::Celeste.Level self);
    public delegate void orig_LoadLevel(global::Celeste.Level self, global::Celeste.Player.IntroTypes playerIntro, bool isFromLoader);
    public delegate void hook_LoadLevel(orig_LoadLevel orig, global::Celeste.Level self, global::Celeste.Player.IntroTypes playerIntro, bool isFromLoader);

    internal static readonly HookList<hook_Begin, orig_Begin> Begin_Hooks = new((hook, next) => s => hook(next, s));
    internal static readonly HookList<hook_Update, orig_Update> Update_Hooks = new((hook, next) => s => hook(next, s));
    internal static readonly HookList<hook_LoadLevel, orig_LoadLevel> LoadLevel_Hooks = new((hook, next) => (s, i, l) => hook(next, s, i, l));

    public static event hook_Begin Begin { add => Begin_Hooks.Add(value); remove => Begin_Hooks.Remove(value); }
    public static event hook_Update Update { add => Update_Hooks.Add(value); remove => Update_Hooks.Remove(value); }
    public static event hook_LoadLevel LoadLevel { add => LoadLevel_Hooks.Add(value); remove => LoadLevel_Hooks.Remove(value); }
}

public static partial class LevelLoader
{
    public delegate void orig_ctor(global::Celeste.LevelLoader self, global::Celeste.Session session, Vector2? startPosition);
    public delegate void hook_ctor(orig_ctor orig, global::Celeste.LevelLoader self, global::Celeste.Session session, Vector2? startPosition);

    internal static readonly HookList<hook_ctor, orig_ctor> ctor_Hooks = new((hook, next) => (s, se, p) => hook(next, s, se, p));

    public static event hook_ctor ctor { add => ctor_Hooks.Add(value); remove => ctor_Hooks.Remove(value); }
}

public static partial class Player
{
    public delegate void orig_Added(global::Celeste.Player self, Scene scene);
    public delegate void hook_Added(orig_Added orig, global::Celeste.Player self, Scene scene);
    public delegate int orig_SwimUpdate(global::Celeste.Player self);
    public delegate int hook_SwimUpdate(orig_SwimUpdate orig, global::Celeste.Player self);
    public delegate global::Celeste.PlayerDeadBody orig_Die(global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public delegate global::Celeste.PlayerDeadBody hook_Die(orig_Die orig, global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);

    internal static readonly HookList<hook_Added, orig_Added> Added_Hooks = new((hook, next) => (s, sc) => hook(next, s, sc));
    internal static readonly HookList<hook_SwimUpdate, orig_SwimUpdate> SwimUpdate_Hooks = new((hook, next) => s => hook(next, s));
    internal static readonly HookList<hook_Die, orig_Die> Die_Hooks = new((hook, next) => (s, d, e, r) => hook(next, s, d, e, r));

    public static event hook_Added Added { add => Added_Hooks.Add(value); remove => Added_Hooks.Remove(value); }
    public static event hook_SwimUpdate SwimUpdate { add => SwimUpdate_Hooks.Add(value); remove => SwimUpdate_Hooks.Remove(value); }
    public static event hook_Die Die { add => Die_Hooks.Add(value); remove => Die_Hooks.Remove(value); }
}

public static partial class SaveData
{
    public delegate void orig_RegisterHeartGem(global::Celeste.SaveData self, global::Celeste.AreaKey area);
    public delegate void hook_RegisterHeartGem(orig_RegisterHeartGem orig, global::Celeste.SaveData self, global::Celeste.AreaKey area);

    internal static readonly HookList<hook_RegisterHeartGem, orig_RegisterHeartGem> RegisterHeartGem_Hooks = new((hook, next) => (s, a) => hook(next, s, a));

    public static event hook_RegisterHeartGem RegisterHeartGem { add => RegisterHeartGem_Hooks.Add(value); remove => RegisterHeartGem_Hooks.Remove(value); }
}

public static partial class Session
{
    public delegate void orig_SetFlag(global::Celeste.Session self, string flag, bool setTo);
    public delegate void hook_SetFlag(orig_SetFlag orig, global::Celeste.Session self, string flag, bool setTo);

    internal static readonly HookList<hook_SetFlag, orig_SetFlag> SetFlag_Hooks = new((hook, next) => (s, f, t) => hook(next, s, f, t));

    public static event hook_SetFlag SetFlag { add => SetFlag_Hooks.Add(value); remove => SetFlag_Hooks.Remove(value); }
}

public static partial class Strawberry
{
    public delegate void orig_OnCollect(global::Celeste.Strawberry self);
    public delegate void hook_OnCollect(orig_OnCollect orig, global::Celeste.Strawberry self);

    internal static readonly HookList<hook_OnCollect, orig_OnCollect> OnCollect_Hooks = new((hook, next) => s => hook(next, s));

    public static event hook_OnCollect OnCollect { add => OnCollect_Hooks.Add(value); remove => OnCollect_Hooks.Remove(value); }
}

public static partial class HeartGem
{
    public delegate void orig_RegisterAsCollected(global::Celeste.HeartGem self, global::Celeste.Level level, string poemID);
    public delegate void hook_RegisterAsCollected(orig_RegisterAsCollected orig, global::Celeste.HeartGem self, global::Celeste.Level level, string poemID);

    internal static readonly HookList<hook_RegisterAsCollected, orig_RegisterAsCollected> RegisterAsCollected_Hooks = new((hook, next) => (s, l, p) => hook(next, s, l, p));

    public static event hook_RegisterAsCollected RegisterAsCollected { add => RegisterAsCollected_Hooks.Add(value); remove => RegisterAsCollected_Hooks.Remove(value); }
}
