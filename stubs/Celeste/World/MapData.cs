// Stand-in for Celeste's MapData and LevelData: a chapter's rooms (name, bounds, spawns, entities and triggers) and the
// strawberries found in them.  Built in code by whoever registers the area (no .bin map reader).
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Celeste;

public partial class LevelData
{
    public string Name;
    public Rectangle Bounds;
    public List<Vector2> Spawns = new();
    public List<EntityData> Entities = new();
    public List<EntityData> Triggers = new();

    public LevelData(string name, Rectangle bounds)
    {
        Name = name;
        Bounds = bounds;
    }

    public Vector2 Position => new Vector2(Bounds.X, Bounds.Y);

    /// <summary>Adds an entity (or a trigger) placed relative to the room, giving it this room as its Level.</summary>
    public EntityData Add(EntityData data, bool trigger = false)
    {
        data.Level = this;
        (trigger ? Triggers : Entities).Add(data);
        return data;
    }
}

public partial class MapData
{
    public AreaKey Area;
    public List<LevelData> Levels = new();

    public MapData(AreaKey area) => Area = area;

    public LevelData Get(string levelName) => Levels.FirstOrDefault(level => level.Name == levelName);

    public LevelData StartLevel() => Levels.FirstOrDefault();

    private IEnumerable<EntityData> AllEntities => Levels.SelectMany(level => level.Entities);

    public List<EntityData> Strawberries => AllEntities.Where(e => e.Name == "strawberry").ToList();

    public List<EntityData> Goldenberries => AllEntities.Where(e => e.Name == "goldenBerry").ToList();
}
