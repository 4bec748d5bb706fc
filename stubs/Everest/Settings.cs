// Stand-in for Everest's settings attributes and ButtonBinding: how a module's settings are named in the mod options,
// and a rebindable button whose default keys come from [DefaultButtonBinding].
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Monocle;
using YamlDotNet.Serialization;

namespace Celeste.Mod;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
public partial class SettingNameAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public partial class SettingSubTextAttribute(string description) : Attribute
{
    public string Description { get; } = description;
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public partial class SettingNumberInputAttribute(bool allowNegatives, int maxLength) : Attribute
{
    public bool AllowNegatives { get; } = allowNegatives;
    public int MaxLength { get; } = maxLength;
}

[AttributeUsage(AttributeTargets.Property)]
public partial class DefaultButtonBindingAttribute(Buttons button, Keys key) : Attribute
{
    public Buttons Button { get; } = button;
    public Keys Key { get; } = key;
}

/// <summary>A bindable button: its gamepad buttons and keys are saved with the settings; Button checks the keys.</summary>
public partial class ButtonBinding
{
    public List<Buttons> Buttons { get; set; } = new();
    public List<Keys> Keys { get; set; } = new();
    [YamlIgnore]
    public VirtualButton Button { get; private set; }

    /// <summary>Gives every unset ButtonBinding property its [DefaultButtonBinding] and builds each binding's VirtualButton.</summary>
    internal static void ApplyDefaults(EverestModuleSettings settings)
    {
        foreach (PropertyInfo property in settings.GetType().GetProperties())
        {
            if (property.PropertyType != typeof(ButtonBinding) || !property.CanWrite) continue;
            if (property.GetValue(settings) is not ButtonBinding binding)
            {
                binding = new ButtonBinding();
                if (property.GetCustomAttribute<DefaultButtonBindingAttribute>() is { } defaults)
                {
                    binding.Buttons.Add(defaults.Button);
                    binding.Keys.Add(defaults.Key);
                }
                property.SetValue(settings, binding);
            }
            binding.Button = new VirtualButton(binding.Keys.ToArray());
        }
    }
}
