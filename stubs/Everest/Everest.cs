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
        private static readonly Dictionary<string, ConstructorInfo> entityConstructors = new(), eventConstructors = new();
        private static bool helpersLoaded;

        /// <summary>Loads a mod as Everest does: its everest.yaml, every EverestModule in its assembly (after the helper
        /// mods' stand-in modules), their settings, save data and session, then Load, LoadContent and Initialize.</summary>
        public static List<EverestModule> LoadMod(string modRoot, Assembly assembly)
        {
            Content.ModRoot = modRoot;
            List<EverestModuleMetadata> entries = (List<EverestModuleMetadata>)YamlFile.Read(Path.Combine(modRoot, "everest.yaml"), typeof(List<EverestModuleMetadata>));
            string dll = Path.GetFileName(assembly.Location);
            EverestModuleMetadata meta = entries.FirstOrDefault(m => m.DLL != null && Path.GetFileName(m.DLL) == dll)
                ?? entries.FirstOrDefault() ?? new EverestModuleMetadata { Name = assembly.GetName().Name };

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
            entityConstructors.Clear();
            eventConstructors.Clear();
            helpersLoaded = false;
        }

        /// <summary>True when a loaded mod has the dependency's name and a version of the same major that is not older.</summary>
        public static bool DependencyLoaded(EverestModuleMetadata dependency) =>
            Modules.Any(m => m.Metadata?.Name == dependency.Name
                && (dependency.Version == null || (m.Metadata.Version.Major == dependency.Version.Major && m.Metadata.Version >= dependency.Version)));

        /// <summary>Builds the custom entity registered under data.Name with its constructor taking (EntityData, Vector2,
        /// EntityID), (EntityData, Vector2), (EntityData) or nothing; null for a name no type registered.</summary>
        public static Entity CreateCustomEntity(EntityData data, Vector2 offset, global::Celeste.Level level, LevelData levelData) =>
            Create(entityConstructors, data.Name, data, offset, new EntityID(levelData?.Name ?? data.Level?.Name, data.ID));

        /// <summary>Builds the cutscene registered under eventID with its constructor taking (EventTrigger, Player, string).</summary>
        public static Entity CreateCustomEvent(EventTrigger trigger, global::Celeste.Player player, string eventID) =>
            Create(eventConstructors, eventID, trigger, player, eventID);

        private static Entity Create(Dictionary<string, ConstructorInfo> constructors, string name, params object[] args) =>
            name != null && constructors.TryGetValue(name, out ConstructorInfo ctor) ? (Entity)ctor.Invoke(args[..ctor.GetParameters().Length]) : null;

        private static void RegisterCustomTypes(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                Register(entityConstructors, type, type.GetCustomAttributes<CustomEntityAttribute>().SelectMany(a => a.IDs),
                    [typeof(EntityData), typeof(Vector2), typeof(EntityID)], [typeof(EntityData), typeof(Vector2)], [typeof(EntityData)], Type.EmptyTypes);
                Register(eventConstructors, type, type.GetCustomAttributes<CustomEventAttribute>().SelectMany(a => a.IDs),
                    [typeof(EventTrigger), typeof(global::Celeste.Player), typeof(string)]);
            }
        }

        /// <summary>Registers the type under each ID with its first constructor whose parameters are one of the lists.</summary>
        private static void Register(Dictionary<string, ConstructorInfo> constructors, Type type, IEnumerable<string> ids, params Type[][] parameterLists)
        {
            const BindingFlags anyInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (string id in ids)
            {
                ConstructorInfo ctor = parameterLists.Select(list => type.GetConstructor(anyInstance, null, list, null)).FirstOrDefault(c => c != null);
                if (ctor != null) constructors[id] = ctor;
                else Logger.Warn("loader", $"Custom entity or event {id} ({type.FullName}) has no usable constructor");
            }
        }
    }

    public static partial class Events
    {
        public static partial class Level
        {
            public static event Action<global::Celeste.Level, TextMenu, bool> OnCreatePauseMenuButtons;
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
            public static event Action<OuiMainMenu, List<MenuButton>> OnCreateButtons;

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
            asset = new ModAsset(file);
            return true;
        }
    }
}

/// <summary>One file of the mod's folder.</summary>
public partial class ModAsset(string filePath)
{
    /// <summary>A new stream over the file's bytes at every call.</summary>
    public Stream Stream => new MemoryStream(File.ReadAllBytes(filePath), false);
}
