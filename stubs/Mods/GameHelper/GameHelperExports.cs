// Stand-in for GameHelper's "GameHelper" export: functions that turn a room's map entities into debug-map decals.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.ModInterop;

namespace Celeste.Mod.GameHelper;

[ModExportName("GameHelper")]
public static partial class GameHelperExports
{
    private static readonly List<Func<Session, LevelData, EntityData, Dictionary<string, object>>> DebugDecalEvents = new();

    public static void AddGenerateDebugDecalEvent(Func<Session, LevelData, EntityData, Dictionary<string, object>> generate) =>
        DebugDecalEvents.Add(generate);

    public static void RemoveGenerateDebugDecalEvent(Func<Session, LevelData, EntityData, Dictionary<string, object>> generate) =>
        DebugDecalEvents.Remove(generate);

    public static List<Dictionary<string, object>> GenerateDebugDecals(Session session, LevelData level) =>
        level.Entities.SelectMany(entity => DebugDecalEvents.Select(generate => generate(session, level, entity)))
            .Where(decal => decal != null).ToList();
}
