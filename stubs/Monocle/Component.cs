// Stand-in for Monocle's Component and ComponentList (Celeste's engine): parts of an entity that update and render with it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Monocle;

public partial class Component
{
    public Entity Entity { get; private set; }
    public bool Active;
    public bool Visible;

    public Component(bool active, bool visible)
    {
        Active = active;
        Visible = visible;
    }

    public Scene Scene => Entity?.Scene;

    public virtual void Added(Entity entity)
    {
        Entity = entity;
        if (Scene != null) Scene.Tracker.ComponentAdded(this);
    }

    public virtual void Removed(Entity entity)
    {
        if (Scene != null) Scene.Tracker.ComponentRemoved(this);
        Entity = null;
    }

    public virtual void EntityAdded(Scene scene) => scene.Tracker.ComponentAdded(this);
    public virtual void EntityRemoved(Scene scene) => scene.Tracker.ComponentRemoved(this);
    public virtual void SceneEnd(Scene scene) { }
    public virtual void Update() { }
    public virtual void Render() { }

    public void RemoveSelf() => Entity?.Remove(this);

}

public partial class ComponentList : IEnumerable<Component>
{
    public Entity Entity { get; }
    private readonly List<Component> components = new();

    internal ComponentList(Entity entity) => Entity = entity;

    /// <summary>
    /// Adding and removing act at once in this stub, even during ComponentList.Update; Monocle's
    /// ComponentList holds them back while it is locked for an update and applies them afterwards.
    /// </summary>
    public void Add(Component component)
    {
        if (component == null || components.Contains(component)) return;
        components.Add(component);
        component.Added(Entity);
    }

    public void Remove(Component component)
    {
        if (component == null || !components.Remove(component)) return;
        component.Removed(Entity);
    }

    public void Update()
    {
        foreach (Component component in components.ToArray())
            if (component.Active && component.Entity == Entity)
                component.Update();
    }

    public void Render()
    {
        foreach (Component component in components.ToArray())
            if (component.Visible)
                component.Render();
    }

    public void RemoveAll<T>() where T : Component
    {
        foreach (T component in components.OfType<T>().ToList())
            Remove(component);
    }

    public T Get<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public IEnumerator<Component> GetEnumerator() => components.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
