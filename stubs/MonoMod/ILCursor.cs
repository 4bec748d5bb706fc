// Stand-in for MonoMod.Cil's ILContext, ILCursor and instruction matchers: a method's IL as a list of Mono.Cecil
// instructions that a manipulator searches and emits into; ILHook turns it back into the running method's IL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Mono.Cecil;
using Mono.Cecil.Cil;
using CecilOpCode = Mono.Cecil.Cil.OpCode;
using CecilOpCodes = Mono.Cecil.Cil.OpCodes;
using EmitOpCode = System.Reflection.Emit.OpCode;

namespace MonoMod.Cil;

/// <summary>
/// Unlike MonoMod's MoveType, which also has AfterLabel, this stub offers only Before and After.
/// </summary>
public enum MoveType
{
    Before,
    After
}

public partial class ILContext
{
    public delegate void Manipulator(ILContext il);

    private static readonly ModuleDefinition scratch = ModuleDefinition.CreateModule("ILContext", ModuleKind.Dll);
    private static readonly Dictionary<short, CecilOpCode> cecilOpCodes = typeof(CecilOpCodes).GetFields()
        .Select(f => (CecilOpCode)f.GetValue(null)).ToDictionary(o => o.Value);
    private static readonly Dictionary<short, EmitOpCode> emitOpCodes = typeof(System.Reflection.Emit.OpCodes).GetFields()
        .Select(f => (EmitOpCode)f.GetValue(null)).GroupBy(o => o.Value).ToDictionary(g => g.Key, g => g.First());
    internal static readonly List<Delegate> Delegates = new();

    public List<Instruction> Instrs { get; } = new();
    internal ILGenerator Generator { get; }
    private readonly Dictionary<Instruction, (CodeInstruction code, object operand)> originals = new();
    private readonly Dictionary<object, object> reflectionOf = new();

    internal ILContext(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
    {
        Generator = generator;
        foreach (CodeInstruction code in instructions)
        {
            Instruction instr = Create(cecilOpCodes[code.opcode.Value], code.operand);
            originals[instr] = (code, instr.Operand);
            Instrs.Add(instr);
        }
    }

    /// <summary>A Cecil instruction; reflection members become Cecil references, other operands are kept as they are.</summary>
    internal Instruction Create(CecilOpCode opcode, object operand)
    {
        Instruction instr = Instruction.Create(CecilOpCodes.Nop);
        instr.OpCode = opcode;
        instr.Operand = Import(operand);
        return instr;
    }

    private object Import(object operand)
    {
        object reference = operand switch
        {
            MethodBase method => scratch.ImportReference(method),
            FieldInfo field => scratch.ImportReference(field),
            Type type => scratch.ImportReference(type),
            _ => null
        };
        if (reference == null) return operand;
        reflectionOf[reference] = operand;
        return reference;
    }

    internal IEnumerable<CodeInstruction> ToCodeInstructions()
    {
        foreach (Instruction instr in Instrs)
        {
            bool known = originals.TryGetValue(instr, out (CodeInstruction code, object operand) original);
            if (known && original.code.opcode.Value == instr.OpCode.Value && ReferenceEquals(original.operand, instr.Operand))
            {
                yield return original.code;
                continue;
            }
            object operand = instr.Operand != null && reflectionOf.TryGetValue(instr.Operand, out object member) ? member : instr.Operand;
            yield return new CodeInstruction(emitOpCodes[instr.OpCode.Value], operand)
            {
                labels = known ? original.code.labels : new List<Label>(),
                blocks = known ? original.code.blocks : new List<ExceptionBlock>()
            };
        }
    }
}

public partial class ILCursor(ILContext context)
{
    public ILContext Context { get; } = context;
    public int Index { get; set; }
    public Instruction Next => Index < Context.Instrs.Count ? Context.Instrs[Index] : null;
    private bool atMatch;

    /// <summary>Finds the next run of instructions matching the predicates in order and moves before or after it.</summary>
    public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
    {
        List<Instruction> instrs = Context.Instrs;
        for (int i = Index + (atMatch ? 1 : 0); i + predicates.Length <= instrs.Count; i++)
        {
            int k = 0;
            while (k < predicates.Length && predicates[k](instrs[i + k])) k++;
            if (k < predicates.Length) continue;
            Index = moveType == MoveType.After ? i + predicates.Length : i;
            atMatch = moveType == MoveType.Before;
            return true;
        }
        return false;
    }

    private ILCursor Emit(CecilOpCode opcode, object operand = null)
    {
        Context.Instrs.Insert(Index++, Context.Create(opcode, operand));
        atMatch = false;
        return this;
    }

    public ILCursor EmitPop() => Emit(CecilOpCodes.Pop);
    public ILCursor EmitLdarg0() => Emit(CecilOpCodes.Ldarg_0);
    public ILCursor EmitLdcR4(float value) => Emit(CecilOpCodes.Ldc_R4, value);

    /// <summary>Calls the delegate with the values on the stack as its arguments (its result, if any, is left on the stack).</summary>
    public ILCursor EmitDelegate<T>(T callback) where T : Delegate
    {
        // Unlike MonoMod, which emits a plain call for a delegate that has a single method and no
        // target, this stub always stores the delegate in Delegates. It then reaches it through
        // GetDelegate, a cast and Invoke, with the arguments moved through new locals.
        int id;
        lock (ILContext.Delegates)
        {
            id = ILContext.Delegates.Count;
            ILContext.Delegates.Add(callback);
        }
        MethodInfo invoke = typeof(T).GetMethod("Invoke");
        LocalBuilder[] args = invoke.GetParameters().Select(p => Context.Generator.DeclareLocal(p.ParameterType)).ToArray();
        for (int i = args.Length - 1; i >= 0; i--)
            Emit(CecilOpCodes.Stloc, args[i]);
        Emit(CecilOpCodes.Ldc_I4, id);
        Emit(CecilOpCodes.Call, typeof(ILCursor).GetMethod(nameof(GetDelegate)));
        Emit(CecilOpCodes.Castclass, typeof(T));
        foreach (LocalBuilder arg in args)
            Emit(CecilOpCodes.Ldloc, arg);
        return Emit(CecilOpCodes.Callvirt, invoke);
    }

    /// <summary>Called by the IL EmitDelegate writes.</summary>
    public static Delegate GetDelegate(int id)
    {
        lock (ILContext.Delegates) return ILContext.Delegates[id];
    }
}

public static partial class ILPatternMatchingExt
{
    public static bool MatchLdcR4(this Instruction instr, float value) =>
        instr.OpCode == CecilOpCodes.Ldc_R4 && instr.Operand is float f && f == value;

    public static bool MatchCallvirt<T>(this Instruction instr, string name) =>
        instr.OpCode == CecilOpCodes.Callvirt && instr.Operand is MethodReference method && method.Name == name
        && method.DeclaringType.FullName == typeof(T).FullName?.Replace('+', '/');
}
