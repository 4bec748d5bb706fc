// Stand-in for Monocle's Entity (Celeste's engine): position, components, tags, depth, colliders and the scene lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public partial class Entity : IEnumerable<Component>
{
    public bool Active = true;
    public bool Visible = true;
    public bool Collidable = true;
    public Vector2 Position;
    public Scene Scene { get; private set; }
    public ComponentList Components { get; private set; }
    public int Tag;
    public float ActualDepth;
    private int depth;
    private Collider collider;

    public Entity(Vector2 position)
    {
        Position = position;
        Components = new ComponentList(this);
    }

    public Entity() : this(Vector2.Zero) { }

    public int Depth
    {
        get => depth;
        // ActualDepth simply copies the depth here; Monocle's scene gives entities of equal depth
        // slightly different actual depths and re-sorts when a depth changes.
        set { depth = value; ActualDepth = value; }
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }

    public Collider Collider
    {
        get => collider;
        set
        {
            if (value == collider) return;
            collider?.Removed();
            collider = value;
            collider?.Added(this);
        }
    }

    public float Width => collider?.Width ?? 0f;
    public float Left => collider == null ? X : X + collider.Left;
    public float Right => collider == null ? X : X + collider.Right;
    public float Top => collider == null ? Y : Y + collider.Top;
    public float Bottom => collider == null ? Y : Y + collider.Bottom;
    public float CenterX { get => collider == null ? X : X + collider.CenterX; set => X = collider == null ? value : value - collider.CenterX; }
    public float CenterY { get => collider == null ? Y : Y + collider.CenterY; set => Y = collider == null ? value : value - collider.CenterY; }
    public Vector2 Center { get => new Vector2(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }

    public bool TagCheck(int tag) => (Tag & tag) != 0;
    /// <summary>
    /// Only the bit mask changes here; Monocle also files the entity in its scene's per-tag lists.
    /// </summary>
    public void AddTag(int tag) => Tag |= tag;

    public virtual void Added(Scene scene)
    {
        Scene = scene;
        foreach (Component component in Components.ToArray())
            component.EntityAdded(scene);
    }

    public virtual void Removed(Scene scene)
    {
        foreach (Component component in Components.ToArray())
            component.EntityRemoved(scene);
        Scene = null;
    }

    public virtual void Awake(Scene scene) { }

    public virtual void SceneEnd(Scene scene)
    {
        foreach (Component component in Components.ToArray())
            component.SceneEnd(scene);
    }

    public virtual void Update() => Components.Update();

    public virtual void Render() => Components.Render();

    /// <summary>
    /// Always red in this stub; Monocle draws a non-collidable entity's collider in a darker red.
    /// </summary>
    public virtual void DebugRender(Camera camera) => collider?.Render(camera, Color.Red);

    public void Add(params Component[] components) { foreach (Component c in components) Components.Add(c); }
    public void Remove(params Component[] components) { foreach (Component c in components) Components.Remove(c); }

    public T Get<T>() where T : Component => Components.Get<T>();

    public void RemoveSelf() => Scene?.Entities.Remove(this);

    public T SceneAs<T>() where T : Scene => Scene as T;

    public bool CollideCheck(Entity other) => Collide.Check(this, other);

    public bool CollideCheck<T>() where T : Entity => Scene != null && Scene.Tracker.GetEntities<T>().Any(e => e != this && Collide.Check(this, e));
    public bool CollideCheck<T>(Vector2 at) where T : Entity
    {
        Vector2 old = Position; Position = at;
        bool result = CollideCheck<T>();
        Position = old;
        return result;
    }

    public List<Entity> CollideAll<T>() where T : Entity =>
        Scene == null ? new List<Entity>() : Scene.Tracker.GetEntities<T>().Where(e => e != this && Collide.Check(this, e)).ToList();

    public IEnumerator<Component> GetEnumerator() => Components.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
