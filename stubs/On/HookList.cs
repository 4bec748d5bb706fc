// Stand-in for MonoMod's generated On.* hooks: each hook event keeps its subscribers in a HookList, and the
// hooked stand-in method runs through them, the last added hook outermost, down to the original body.
using System;
using System.Collections.Generic;
using System.Linq;

namespace On;

public abstract class HookList
{
    private static readonly List<HookList> all = new();

    public string Name { get; }
    public abstract int Count { get; }

    protected HookList(string name)
    {
        Name = name;
        lock (all) all.Add(this);
    }

    /// <summary>How many hooks are subscribed over every On.Celeste event.</summary>
    public static int TotalCount
    {
        get { lock (all) return all.Sum(list => list.Count); }
    }

    /// <summary>The names of the events that still have subscribers, with their count.</summary>
    public static IEnumerable<string> Subscribed
    {
        get { lock (all) return all.Where(list => list.Count > 0).Select(list => $"{list.Name} ({list.Count})").ToList(); }
    }
}

public sealed class HookList<THook, TOrig> : HookList where THook : Delegate where TOrig : Delegate
{
    private readonly List<THook> hooks = new();
    private readonly Func<THook, TOrig, TOrig> wrap;

    /// <param name="wrap">wrap(hook, next) makes the orig-shaped call of one hook around next.</param>
    /// <remarks>The list's name comes from the hook type: "Level.Begin" for On.Celeste.Level.hook_Begin.</remarks>
    public HookList(Func<THook, TOrig, TOrig> wrap) : base(typeof(THook).DeclaringType.Name + "." + typeof(THook).Name["hook_".Length..]) =>
        this.wrap = wrap;

    public override int Count => hooks.Count;

    public void Add(THook hook)
    {
        if (hook != null) hooks.Add(hook);
    }

    public void Remove(THook hook)
    {
        int index = hooks.LastIndexOf(hook);
        if (index >= 0) hooks.RemoveAt(index);
    }

    /// <summary>The original wrapped by every hook, the last added outermost.</summary>
    public TOrig Chain(TOrig orig)
    {
        TOrig call = orig;
        foreach (THook hook in hooks.ToArray())
            call = wrap(hook, call);
        return call;
    }
}
