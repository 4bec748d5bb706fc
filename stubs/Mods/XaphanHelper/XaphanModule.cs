// Stand-in for XaphanHelper's module and save data: the flags Xaphan keeps across sessions, saved with the game.
using System;
using System.Collections.Generic;

namespace Celeste.Mod.XaphanHelper;

public partial class XaphanModule : EverestModule
{
    public static XaphanModule Instance;

    public XaphanModule() => Instance = this;

    public override Type SaveDataType => typeof(XaphanModuleSaveData);
    public static XaphanModuleSaveData ModSaveData => (XaphanModuleSaveData)Instance._SaveData;

    public override void Load() { }
    public override void Unload() { }
}

public partial class XaphanModuleSaveData : EverestModuleSaveData
{
    public HashSet<string> SavedFlags = new();
}
