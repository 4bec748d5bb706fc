// Stand-in for Monocle's debug console (Celeste's engine): runs [Command] static methods by name with arguments
// converted from strings, and prints what they log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace Monocle;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public partial class Command(string name, string help) : Attribute
{
    public string Name = name;
    public string Help = help;
}

public partial class Commands
{
    private Dictionary<string, MethodInfo> commands;

    public void Log(object text, Color color) => Console.WriteLine(text?.ToString() ?? "null");

    /// <summary>Finds every [Command] static method in the loaded assemblies that can have one (again, so mods loaded later are seen).</summary>
    private void BuildCommandsList()
    {
        commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        string host = typeof(Command).Assembly.GetName().Name;
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.GetName().Name != host && !assembly.GetReferencedAssemblies().Any(a => a.Name == host)) continue;
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type type in types)
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (method.GetCustomAttribute<Command>() is Command attribute)
                        commands[attribute.Name] = method;
        }
    }

    /// <summary>Runs the command named <paramref name="name"/> as if typed in the console; unknown names are logged.</summary>
    public void ExecuteCommand(string name, string[] args)
    {
        if (commands == null || !commands.ContainsKey(name)) BuildCommandsList();
        if (!commands.TryGetValue(name, out MethodInfo method))
        {
            Log($"Command '{name}' not found! Type 'help' for list of commands", Color.Yellow);
            return;
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            if (i >= args.Length || string.IsNullOrEmpty(args[i]))
                values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : type.IsValueType ? Activator.CreateInstance(type) : null;
            else
            {
                try { values[i] = Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture); }
                catch (Exception) { Log($"Argument {i + 1} needs to be a {type.Name}", Color.Yellow); return; }
            }
        }
        try { method.Invoke(null, values); }
        catch (TargetInvocationException e) { Log(e.InnerException?.ToString(), Color.Yellow); }
    }
}
