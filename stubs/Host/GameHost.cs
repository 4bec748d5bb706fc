// Stand-in for Celeste's game class with Everest: the Engine that, once its window and GraphicsDevice exist, loads the
// game's content (atlases, dialog, input), Celeste's save file and the mod like Everest, builds the main menu, enters
// levels, and saves and unloads on exit.
using System;
using System.IO;
using System.Reflection;
using Celeste.Mod;
using Monocle;

namespace Celeste;

public partial class GameHost : Engine
{
    public readonly string ModRoot;
    private readonly Assembly mod;

    public GameHost(string modRoot, Assembly mod)
    {
        ModRoot = modRoot;
        this.mod = mod;
    }

    protected override void Initialize()
    {
        base.Initialize();
        ContentDirectory = ModRoot;
        GFX.Load(ModRoot);
        Dialog.Load(ModRoot);
        Input.Initialize();
        LoadSaveAndMod(ModRoot, mod);
        new OuiMainMenu().CreateButtons();
    }

    /// <summary>Starts the area's session at the given room, as choosing a chapter does.</summary>
    public static Session Enter(AreaData area, string room = null)
    {
        Session session = new Session(new AreaKey(area.ID), room);
        Scene = new LevelLoader(session);
        return session;
    }

    /// <summary>Reads Celeste's save file of slot 0 under Everest.SavePath (a new file when there is none), then loads the
    /// mod like Everest.</summary>
    public static void LoadSaveAndMod(string modRoot, Assembly mod)
    {
        SaveData.Instance = (SaveData)YamlFile.Read(Path.Combine(Everest.SavePath, "0.celeste"), typeof(SaveData));
        Everest.Loader.LoadMod(modRoot, mod);
    }

    /// <summary>Writes Celeste's save file and every module's settings, save data and session, then unloads the mods.</summary>
    public static void SaveAndUnload()
    {
        SaveData.Instance.Save();
        foreach (EverestModule module in Everest.Modules)
            module.SaveSettings();
        Everest.Loader.UnloadMods();
    }

    protected override void OnExiting(object sender, Microsoft.Xna.Framework.ExitingEventArgs args)
    {
        SaveAndUnload();
        base.OnExiting(sender, args);
    }
}
