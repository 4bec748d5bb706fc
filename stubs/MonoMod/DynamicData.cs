// Stand-in for MonoMod's DynamicData: reads, writes and calls an object's members by name (private ones included) by
// reflection; a value set under a name the object has no member for is kept beside the object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MonoMod.Utils;

public partial class DynamicData
{
    private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
    private static readonly ConditionalWeakTable<object, Dictionary<string, object>> extraData = new();

    public object Target { get; }

    public DynamicData(object target) => Target = target ?? throw new ArgumentNullException(nameof(target));

    public static DynamicData For(object target) => new(target);

    private IEnumerable<Type> Hierarchy()
    {
        for (Type t = Target.GetType(); t != null; t = t.BaseType)
            yield return t;
    }

    private FieldInfo Field(string name) => Hierarchy().Select(t => t.GetField(name, Members)).FirstOrDefault(f => f != null);
    private PropertyInfo Property(string name) => Hierarchy().Select(t => t.GetProperty(name, Members)).FirstOrDefault(p => p != null);
    private Dictionary<string, object> Extra => extraData.GetOrCreateValue(Target);

    public object Get(string name)
    {
        if (Field(name) is { } field) return field.GetValue(Target);
        if (Property(name) is { CanRead: true } property) return property.GetValue(Target);
        return Extra.TryGetValue(name, out object value) ? value : null;
    }

    public T Get<T>(string name) => Get(name) is T value ? value : default;

    public void Set(string name, object value)
    {
        if (Field(name) is { } field) field.SetValue(Target, value);
        else if (Property(name) is { CanWrite: true } property) property.SetValue(Target, value);
        else Extra[name] = value;
    }

    public object Invoke(string name, params object[] args)
    {
        MethodInfo method = Hierarchy().SelectMany(t => t.GetMethods(Members))
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
        if (method != null) return method.Invoke(Target, args);
        if (Get(name) is Delegate callback) return callback.DynamicInvoke(args);
        throw new MissingMethodException(Target.GetType().FullName, name);
    }
}
