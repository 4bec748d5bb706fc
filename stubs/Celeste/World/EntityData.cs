// Stand-in for Celeste's EntityID and EntityData: an entity's identity (room + id) and its placement data from the map
// (position, size, nodes and the attribute values read with Attr/Bool/Int/Float).
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Celeste;

public partial struct EntityID : IEquatable<EntityID>
{
    public string Level;
    public int ID;

    public EntityID(string level, int entityID)
    {
        Level = level;
        ID = entityID;
    }

    public string Key => $"{Level}:{ID}";

    public bool Equals(EntityID other) => Level == other.Level && ID == other.ID;
    public override bool Equals(object obj) => obj is EntityID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Level, ID);
    public override string ToString() => Key;
}

public partial class EntityData
{
    public int ID;
    public string Name;
    public LevelData Level;
    public Vector2 Position;
    public int Width;
    public int Height;
    public Vector2[] Nodes = Array.Empty<Vector2>();
    public Dictionary<string, object> Values = new();

    public string Attr(string key, string defaultValue = "") =>
        Values != null && Values.TryGetValue(key, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;

    /// <summary>
    /// A value that does not parse gives defaultValue in this stub and in Int and Float below,
    /// unlike Celeste, which parses it and throws.
    /// </summary>
    public bool Bool(string key, bool defaultValue = false)
    {
        if (Values == null || !Values.TryGetValue(key, out object value)) return defaultValue;
        return value is bool b ? b : bool.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out bool parsed) ? parsed : defaultValue;
    }

    public int Int(string key, int defaultValue = 0)
    {
        if (Values == null || !Values.TryGetValue(key, out object value)) return defaultValue;
        return value is int i ? i : int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : defaultValue;
    }

    public float Float(string key, float defaultValue = 0f)
    {
        if (Values == null || !Values.TryGetValue(key, out object value)) return defaultValue;
        return value is float f ? f : float.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed) ? parsed : defaultValue;
    }
}
