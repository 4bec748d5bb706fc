// Stand-in for MonoMod's ILHook: really rewrites the running method through a Harmony transpiler that gives its IL to
// the manipulator as an ILContext; Dispose takes the change back.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using MonoMod.Cil;

namespace MonoMod.RuntimeDetour;

public partial class ILHook : IDisposable
{
    private static readonly Harmony harmony = new("MonoMod.ILHook.stand-in");
    private static readonly Dictionary<MethodBase, List<ILHook>> hooks = new();

    public MethodBase Method { get; }
    public ILContext.Manipulator Manipulator { get; }
    public bool IsApplied { get; private set; }

    public ILHook(MethodBase method, ILContext.Manipulator manipulator)
    {
        Method = method ?? throw new ArgumentNullException(nameof(method));
        Manipulator = manipulator ?? throw new ArgumentNullException(nameof(manipulator));
        lock (hooks)
        {
            if (!hooks.TryGetValue(method, out List<ILHook> list)) hooks[method] = list = new List<ILHook>();
            list.Add(this);
            try
            {
                Repatch(method);
            }
            catch
            {
                list.Remove(this);
                Repatch(method);
                throw;
            }
        }
        IsApplied = true;
    }

    public void Dispose()
    {
        if (!IsApplied) return;
        IsApplied = false;
        lock (hooks)
        {
            hooks[Method].Remove(this);
            Repatch(Method);
        }
    }

    /// <summary>Rebuilds the method from its original IL with every ILHook still on it, in the order they were made.</summary>
    private static void Repatch(MethodBase method)
    {
        harmony.Unpatch(method, HarmonyPatchType.Transpiler, harmony.Id);
        if (hooks[method].Count > 0)
            harmony.Patch(method, transpiler: new HarmonyMethod(typeof(ILHook).GetMethod(nameof(Transpiler), BindingFlags.NonPublic | BindingFlags.Static)));
    }

    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator, MethodBase original)
    {
        ILContext context = new(instructions, generator);
        foreach (ILHook hook in hooks[original].ToArray())
            hook.Manipulator(context);
        return context.ToCodeInstructions();
    }
}
