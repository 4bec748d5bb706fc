// Stand-in for Everest's Celeste.Mod.Entities attributes: the map entities and cutscene events a type is built for, by name.
using System;

namespace Celeste.Mod.Entities;

/// <summary>Names the map entities a type is built for (by its constructor).</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public partial class CustomEntityAttribute(params string[] ids) : Attribute
{
    public string[] IDs { get; } = ids;
}

/// <summary>Names the cutscene event (of an EventTrigger) a type is built for.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public partial class CustomEventAttribute(params string[] ids) : Attribute
{
    public string[] IDs { get; } = ids;
}
