// Stand-in for Everest's EverestModule and its settings, session and save data bases: a mod's entry point, whose
// settings, save data and session are kept as YAML files (fields and properties, [YamlIgnore] left out) under Everest.SavePath.
using System;
using System.IO;
using YamlDotNet.Serialization;

namespace Celeste.Mod;

public abstract partial class EverestModule
{
    public EverestModuleMetadata Metadata;

    public virtual Type SettingsType => null;
    public virtual Type SessionType => null;
    public virtual Type SaveDataType => null;

    public EverestModuleSettings _Settings;
    public EverestModuleSession _Session;
    public EverestModuleSaveData _SaveData;

    public abstract void Load();
    public abstract void Unload();
    public virtual void Initialize() { }
    public virtual void LoadContent(bool firstLoad) { }

    private string SaveFile(string kind) => Path.Combine(Everest.SavePath, $"{kind}-{Metadata?.Name ?? GetType().Name}.celeste");

    public virtual void LoadSettings()
    {
        if (SettingsType == null) return;
        _Settings = (EverestModuleSettings)YamlFile.Read(SaveFile("modsettings"), SettingsType);
        ButtonBinding.ApplyDefaults(_Settings);
    }

    public virtual void SaveSettings()
    {
        if (_Settings != null) YamlFile.Write(SaveFile("modsettings"), _Settings);
    }

    public virtual void LoadSaveData(int index)
    {
        if (SaveDataType == null) return;
        _SaveData = (EverestModuleSaveData)YamlFile.Read(SaveFile($"{index}-modsave"), SaveDataType);
    }

    public virtual void WriteSaveData(int index)
    {
        if (_SaveData != null) YamlFile.Write(SaveFile($"{index}-modsave"), _SaveData);
    }

    public virtual void LoadSession(int index, bool forceNew)
    {
        if (SessionType == null) return;
        _Session = forceNew
            ? (EverestModuleSession)Activator.CreateInstance(SessionType)
            : (EverestModuleSession)YamlFile.Read(SaveFile($"{index}-modsession"), SessionType);
    }

    public virtual void SaveSession(int index)
    {
        if (_Session != null) YamlFile.Write(SaveFile($"{index}-modsession"), _Session);
    }
}

public partial class EverestModuleSettings { }

public partial class EverestModuleSession { }

public partial class EverestModuleSaveData { }

/// <summary>A mod's entry in everest.yaml: name, version and its DLL (other keys are not read).</summary>
public partial class EverestModuleMetadata
{
    public string Name { get; set; }
    [YamlIgnore]
    public Version Version { get; set; } = new(1, 0, 0);
    [YamlMember(Alias = "Version")]
    public string VersionString
    {
        get => Version?.ToString();
        set => Version = new Version(value);
    }
    public string DLL { get; set; }
}

/// <summary>Reads and writes one object as a YAML file; a missing file gives a new object of the type.</summary>
internal static class YamlFile
{
    private static readonly ISerializer serializer = new SerializerBuilder().Build();
    private static readonly IDeserializer deserializer = new DeserializerBuilder().IgnoreUnmatchedProperties().Build();

    public static object Read(string path, Type type)
    {
        if (!File.Exists(path)) return Activator.CreateInstance(type);
        using StreamReader reader = new(path);
        return deserializer.Deserialize(reader, type) ?? Activator.CreateInstance(type);
    }

    public static void Write(string path, object value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, serializer.Serialize(value));
    }
}
