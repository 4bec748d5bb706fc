// Stand-in for Everest itself: the loaded modules, the mod loader (everest.yaml, EverestModule creation, custom entities
// and events built by name), the events the mod subscribes to, and the mod's content folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod;

public static partial class Everest
{
    public static string SavePath = Path.Combine(Environment.CurrentDirectory, "Saves");
    public static readonly List<EverestModule> Modules = new();

    public static partial class Loader
    {
        private delegate Entity EntityLoader(global::Celeste.Level level, LevelData levelData, Vector2 offset, EntityData data);
        private delegate Entity EventLoader(EventTrigger trigger, global::Celeste.Player player, string eventID);

        private static readonly Dictionary<string, EntityLoader> entityLoaders = new();
        private static readonly Dictionary<string, EventLoader> eventLoaders = new();
        private static bool helpersLoaded;

        /// <summary>Loads a mod as Everest does: its everest.yaml, every EverestModule in its assembly (after the helper
        /// mods' stand-in modules), their settings, save data and session, then Load, LoadContent and Initialize.</summary>
        public static List<EverestModule> LoadMod(string modRoot, Assembly assembly)
        {
            Content.ModRoot = modRoot;
            EverestModuleMetadata[] entries = ReadMetadata(Path.Combine(modRoot, "everest.yaml"));
            string dll = Path.GetFileName(assembly.Location);
            EverestModuleMetadata meta = entries.FirstOrDefault(m => m.DLL != null && Path.GetFileName(m.DLL) == dll)
                ?? entries.FirstOrDefault() ?? new EverestModuleMetadata { Name = assembly.GetName().Name };
            meta.PathDirectory = modRoot;

            List<EverestModule> created = new();
            if (!helpersLoaded)
            {
                helpersLoaded = true;
                created.AddRange(CreateModules(typeof(Everest).Assembly, null));
                RegisterCustomTypes(typeof(Everest).Assembly);
            }
            created.AddRange(CreateModules(assembly, meta));
            RegisterCustomTypes(assembly);

            foreach (EverestModule module in created)
            {
                module.LoadSettings();
                module.LoadSaveData(0);
                module.LoadSession(0, true);
                Modules.Add(module);
                module.Load();
            }
            foreach (EverestModule module in created)
                module.LoadContent(true);
            foreach (EverestModule module in created)
                module.Initialize();
            return created;
        }

        private static EverestModuleMetadata[] ReadMetadata(string path)
        {
            if (!File.Exists(path)) return Array.Empty<EverestModuleMetadata>();
            using StreamReader reader = new(path);
            return YamlFile.Deserializer.Deserialize<EverestModuleMetadata[]>(reader) ?? Array.Empty<EverestModuleMetadata>();
        }

        private static IEnumerable<EverestModule> CreateModules(Assembly assembly, EverestModuleMetadata meta)
        {
            foreach (Type type in assembly.GetTypes().Where(t => typeof(EverestModule).IsAssignableFrom(t) && !t.IsAbstract))
            {
                if (Modules.Any(m => m.GetType() == type)) continue;
                EverestModule module = (EverestModule)Activator.CreateInstance(type);
                // a helper stand-in is named after its namespace (Celeste.Mod.<ModName>) unless it names itself
                module.Metadata ??= meta ?? new EverestModuleMetadata { Name = type.Namespace?.Split('.').Last() ?? type.Name };
                yield return module;
            }
        }

        /// <summary>Unloads every module, last loaded first, and forgets the custom entities and events.</summary>
        public static void UnloadMods()
        {
            for (int i = Modules.Count - 1; i >= 0; i--)
            {
                Modules[i].Unload();
                Modules.RemoveAt(i);
            }
            entityLoaders.Clear();
            eventLoaders.Clear();
            helpersLoaded = false;
        }

        /// <summary>True when a loaded mod has the dependency's name and a version of the same major that is not older.</summary>
        public static bool DependencyLoaded(EverestModuleMetadata dependency) =>
            Modules.Any(m => m.Metadata?.Name == dependency.Name
                && (dependency.Version == null || (m.Metadata.Version.Major == dependency.Version.Major && m.Metadata.Version >= dependency.Version)));

        public static Entity CreateCustomEntity(EntityData data, Vector2 offset, global::Celeste.Level level, LevelData levelData) =>
            data?.Name != null && entityLoaders.TryGetValue(data.Name, out EntityLoader loader) ? loader(level, levelData, offset, data) : null;

        public static Entity CreateCustomEvent(EventTrigger trigger, global::Celeste.Player player, string eventID) =>
            eventID != null && eventLoaders.TryGetValue(eventID, out EventLoader loader) ? loader(trigger, player, eventID) : null;

        private static void RegisterCustomTypes(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                foreach (CustomEntityAttribute attribute in type.GetCustomAttributes<CustomEntityAttribute>())
                foreach (string id in attribute.IDs)
                {
                    (string name, string generator) = SplitID(id);
                    EntityLoader loader = generator != null ? EntityGenerator(type, generator) : EntityConstructor(type);
                    if (loader != null) entityLoaders[name] = loader;
                    else Logger.Warn("loader", $"Custom entity {name} ({type.FullName}) has no usable constructor or generator");
                }
                foreach (CustomEventAttribute attribute in type.GetCustomAttributes<CustomEventAttribute>())
                foreach (string id in attribute.IDs)
                {
                    (string name, string generator) = SplitID(id);
                    EventLoader loader = generator != null ? EventGenerator(type, generator) : EventConstructor(type);
                    if (loader != null) eventLoaders[name] = loader;
                    else Logger.Warn("loader", $"Custom event {name} ({type.FullName}) has no usable constructor or generator");
                }
            }
        }

        private static (string, string) SplitID(string id)
        {
            string[] parts = id.Split('=');
            return (parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : null);
        }

        private const BindingFlags AnyInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private const BindingFlags AnyStatic = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        private static EntityLoader EntityConstructor(Type type)
        {
            if (type.GetConstructor(AnyInstance, null, [typeof(EntityData), typeof(Vector2), typeof(EntityID)], null) is { } withID)
                return (_, levelData, offset, data) => (Entity)withID.Invoke([data, offset, new EntityID(levelData?.Name ?? data.Level?.Name, data.ID)]);
            if (type.GetConstructor(AnyInstance, null, [typeof(EntityData), typeof(Vector2)], null) is { } withOffset)
                return (_, _, offset, data) => (Entity)withOffset.Invoke([data, offset]);
            if (type.GetConstructor(AnyInstance, null, [typeof(EntityData)], null) is { } withData)
                return (_, _, _, data) => (Entity)withData.Invoke([data]);
            if (type.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) is { } plain)
                return (_, _, _, _) => (Entity)plain.Invoke([]);
            return null;
        }

        private static EntityLoader EntityGenerator(Type type, string name)
        {
            MethodInfo method = type.GetMethod(name, AnyStatic, null,
                [typeof(global::Celeste.Level), typeof(LevelData), typeof(Vector2), typeof(EntityData)], null);
            return method == null ? null : (level, levelData, offset, data) => (Entity)method.Invoke(null, [level, levelData, offset, data]);
        }

        private static EventLoader EventConstructor(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(AnyInstance, null, [typeof(EventTrigger), typeof(global::Celeste.Player), typeof(string)], null);
            return ctor == null ? null : (trigger, player, eventID) => (Entity)ctor.Invoke([trigger, player, eventID]);
        }

        private static EventLoader EventGenerator(Type type, string name)
        {
            MethodInfo method = type.GetMethod(name, AnyStatic, null, [typeof(EventTrigger), typeof(global::Celeste.Player), typeof(string)], null);
            return method == null ? null : (trigger, player, eventID) => (Entity)method.Invoke(null, [trigger, player, eventID]);
        }
    }

    public static partial class Events
    {
        public static partial class Level
        {
            public delegate void CreatePauseMenuButtonsHandler(global::Celeste.Level level, TextMenu menu, bool minimal);
            public static event CreatePauseMenuButtonsHandler OnCreatePauseMenuButtons;
            public static event Action<global::Celeste.Level> OnAfterUpdate;

            public static void CreatePauseMenuButtons(global::Celeste.Level level, TextMenu menu, bool minimal) =>
                OnCreatePauseMenuButtons?.Invoke(level, menu, minimal);

            public static void AfterUpdate(global::Celeste.Level level) => OnAfterUpdate?.Invoke(level);
        }

        public static partial class Player
        {
            public static event Action<global::Celeste.Player> OnAfterUpdate;

            public static void AfterUpdate(global::Celeste.Player player) => OnAfterUpdate?.Invoke(player);
        }

        public static partial class MainMenu
        {
            public delegate void CreateButtonsHandler(OuiMainMenu menu, List<MenuButton> buttons);
            public static event CreateButtonsHandler OnCreateButtons;

            public static void CreateButtons(OuiMainMenu menu, List<MenuButton> buttons) => OnCreateButtons?.Invoke(menu, buttons);
        }
    }

    public static partial class Content
    {
        /// <summary>The mod's folder (set by Loader.LoadMod); its files are the mod's assets.</summary>
        public static string ModRoot;

        /// <summary>Finds a mod file by its path in the mod folder, with or without its extension.</summary>
        public static bool TryGet(string path, out ModAsset asset)
        {
            asset = null;
            if (ModRoot == null || string.IsNullOrEmpty(path)) return false;
            string relative = path.Replace('\\', '/').TrimStart('/');
            string file = Path.Combine(ModRoot, relative);
            if (!File.Exists(file))
            {
                string directory = Path.GetDirectoryName(file);
                file = Directory.Exists(directory)
                    ? Directory.GetFiles(directory, Path.GetFileName(file) + ".*").OrderBy(f => f).FirstOrDefault()
                    : null;
            }
            if (file == null) return false;
            asset = new ModAsset(Path.ChangeExtension(relative, null), file);
            return true;
        }
    }
}

/// <summary>One file of the mod's folder.</summary>
public partial class ModAsset(string pathVirtual, string filePath)
{
    public string PathVirtual { get; } = pathVirtual;
    public string FilePath { get; } = filePath;

    /// <summary>A new stream over the file's bytes at every call.</summary>
    public Stream Stream => new MemoryStream(File.ReadAllBytes(FilePath), false);
}
