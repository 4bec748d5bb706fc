// Stand-in for Monocle's Scene, EntityList and Tracker (Celeste's engine): the entities of a scene, added and
// removed between frames, updated and rendered in depth order, and found by their [Tracked] type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public partial class Scene
{
    public bool Paused;
    public float TimeActive;
    public EntityList Entities { get; }
    public Tracker Tracker { get; }
    public readonly List<Renderer> Renderers = new();
    public event Action OnEndOfFrame;

    public Scene()
    {
        Tracker = new Tracker();
        Entities = new EntityList(this);
    }

    public virtual void Begin() { }

    public virtual void End()
    {
        foreach (Entity entity in Entities.ToArray())
            entity.SceneEnd(this);
    }

    public virtual void BeforeUpdate()
    {
        if (!Paused) TimeActive += Engine.DeltaTime;
        Entities.UpdateLists();
    }

    public virtual void Update()
    {
        if (!Paused) Entities.Update();
        // Renderers update even while paused in this stub; Monocle's Scene updates them, like the
        // entities, only when not paused.
        foreach (Renderer renderer in Renderers.ToArray())
            renderer.Update(this);
    }

    public virtual void AfterUpdate()
    {
        if (OnEndOfFrame != null)
        {
            Action action = OnEndOfFrame;
            OnEndOfFrame = null;
            action();
        }
    }

    public virtual void BeforeRender()
    {
        foreach (Renderer renderer in Renderers.ToArray())
            renderer.BeforeRender(this);
    }

    /// <summary>Entities in one SpriteBatch in Engine.ScreenMatrix space, then the visible renderers.</summary>
    public virtual void Render()
    {
        // Monocle's Scene renders only through its renderers; this stub draws every visible entity
        // itself first, in one batch scaled by Engine.ScreenMatrix, and the renderers after.
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
            RasterizerState.CullNone, null, Engine.ScreenMatrix);
        Entities.Render();
        Draw.SpriteBatch.End();
        foreach (Renderer renderer in Renderers.ToArray())
            if (renderer.Visible)
                renderer.Render(this);
    }

    public virtual void AfterRender()
    {
        foreach (Renderer renderer in Renderers.ToArray())
            renderer.AfterRender(this);
    }

    public void Add(Renderer renderer) => Renderers.Add(renderer);
    public void Remove(Renderer renderer) => Renderers.Remove(renderer);

    public bool OnInterval(float interval) =>
        (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);

    public void Add(params Entity[] entities) { foreach (Entity e in entities) Entities.Add(e); }
    public void Remove(Entity entity) => Entities.Remove(entity);
}

public partial class EntityList : IEnumerable<Entity>
{
    public Scene Scene { get; }
    private readonly List<Entity> entities = new();
    private readonly List<Entity> toAdd = new();
    private readonly List<Entity> toRemove = new();

    internal EntityList(Scene scene) => Scene = scene;

    public void Add(Entity entity)
    {
        if (entity != null && !toAdd.Contains(entity) && !entities.Contains(entity))
            toAdd.Add(entity);
    }

    public void Remove(Entity entity)
    {
        if (entity == null) return;
        // Removing an entity still waiting to be added cancels the add here; Monocle's EntityList
        // ignores that removal, so the entity is added anyway.
        if (toAdd.Remove(entity)) return;
        if (!toRemove.Contains(entity) && entities.Contains(entity))
            toRemove.Add(entity);
    }

    /// <summary>Adds and removes the waiting entities: Added for each new one, then Awake, as Monocle does between frames.</summary>
    public void UpdateLists()
    {
        if (toAdd.Count > 0)
        {
            List<Entity> added = toAdd.ToList();
            toAdd.Clear();
            foreach (Entity entity in added)
            {
                entities.Add(entity);
                Scene.Tracker.EntityAdded(entity);
                entity.Added(Scene);
            }
            SortByDepth();
            foreach (Entity entity in added)
                if (entity.Scene == Scene)
                    entity.Awake(Scene);
        }
        if (toRemove.Count > 0)
        {
            List<Entity> removed = toRemove.ToList();
            toRemove.Clear();
            foreach (Entity entity in removed)
            {
                if (!entities.Remove(entity)) continue;
                entity.Removed(Scene);
                Scene.Tracker.EntityRemoved(entity);
            }
        }
    }

    private void SortByDepth() => entities.Sort((a, b) => Math.Sign(b.ActualDepth - a.ActualDepth));

    public void Update()
    {
        foreach (Entity entity in entities.ToArray())
            if (entity.Active && entity.Scene == Scene)
                entity.Update();
    }

    public void Render()
    {
        // Sorted on every render here; Monocle sorts only when the list has been marked unsorted.
        SortByDepth();
        foreach (Entity entity in entities.ToArray())
            if (entity.Visible)
                entity.Render();
    }

    public void RenderOnly(int matchTags)
    {
        foreach (Entity entity in entities.ToArray())
            if (entity.Visible && entity.TagCheck(matchTags))
                entity.Render();
    }

    public void RenderExcept(int excludeTags)
    {
        foreach (Entity entity in entities.ToArray())
            if (entity.Visible && !entity.TagCheck(excludeTags))
                entity.Render();
    }

    public T FindFirst<T>() where T : Entity => entities.OfType<T>().FirstOrDefault();
    public List<T> FindAll<T>() where T : Entity => entities.OfType<T>().ToList();

    public IEnumerator<Entity> GetEnumerator() => entities.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public partial class TrackedAttribute(bool inherited = false) : Attribute
{
    public bool Inherited = inherited;
}

/// <summary>Keeps the scene's entities and components of every [Tracked] type (and of the types deriving from an inherited one).</summary>
public partial class Tracker
{
    public readonly Dictionary<Type, List<Entity>> Entities = new();
    public readonly Dictionary<Type, List<Component>> Components = new();

    private static IEnumerable<Type> TrackedAs(Type type)
    {
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            TrackedAttribute attribute = t.GetCustomAttribute<TrackedAttribute>(false);
            if (attribute != null && (t == type || attribute.Inherited))
                yield return t;
        }
    }

    private static void Track<T>(Dictionary<Type, List<T>> lists, T item)
    {
        foreach (Type t in TrackedAs(item.GetType()))
        {
            if (!lists.TryGetValue(t, out List<T> list)) lists[t] = list = new List<T>();
            if (!list.Contains(item)) list.Add(item);
        }
    }

    private static void Untrack<T>(Dictionary<Type, List<T>> lists, T item)
    {
        foreach (Type t in TrackedAs(item.GetType()))
            if (lists.TryGetValue(t, out List<T> list)) list.Remove(item);
    }

    internal void EntityAdded(Entity entity) => Track(Entities, entity);
    internal void EntityRemoved(Entity entity) => Untrack(Entities, entity);
    internal void ComponentAdded(Component component) => Track(Components, component);
    internal void ComponentRemoved(Component component) => Untrack(Components, component);

    /// <summary>
    /// An untracked type gives a new empty list here; Monocle's Tracker looks the type up in its
    /// table and throws for one it does not track.
    /// </summary>
    public List<Entity> GetEntities<T>() where T : Entity =>
        Entities.TryGetValue(typeof(T), out List<Entity> list) ? list : new List<Entity>();

    public T GetEntity<T>() where T : Entity => GetEntities<T>().OfType<T>().FirstOrDefault();

    public List<Component> GetComponents<T>() where T : Component =>
        Components.TryGetValue(typeof(T), out List<Component> list) ? list : new List<Component>();
}
