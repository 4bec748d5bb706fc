// Stand-in for MonoMod's ModInterop: typeof(Imports).ModInterop() fills the static delegate fields of a [ModImportName]
// class from the same-named public static methods of the [ModExportName] classes in the loaded assemblies; a field with
// no such export stays null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MonoMod.ModInterop;

[AttributeUsage(AttributeTargets.Class)]
public partial class ModImportNameAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

[AttributeUsage(AttributeTargets.Class)]
public partial class ModExportNameAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public static partial class ModInteropManager
{
    public static void ModInterop(this Type type)
    {
        string name = type.GetCustomAttribute<ModImportNameAttribute>()?.Name;
        if (name == null) return;
        List<MethodInfo> exports = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(Types)
            .Where(t => t.GetCustomAttribute<ModExportNameAttribute>()?.Name == name)
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .ToList();
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
        {
            if (!typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
            Delegate export = exports.Where(m => m.Name == field.Name)
                .Select(m => Delegate.CreateDelegate(field.FieldType, m, false))
                .FirstOrDefault(d => d != null);
            if (export != null) field.SetValue(null, export);
        }
    }

    private static IEnumerable<Type> Types(Assembly assembly)
    {
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }
}
