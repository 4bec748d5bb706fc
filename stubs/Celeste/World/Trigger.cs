// Stand-in for Celeste's Trigger and EventTrigger: a map area that the player enters, stays in and leaves (checked by
// the player every frame); an event trigger starts the custom event named in its data once.
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

[Tracked(true)]
public partial class Trigger : Entity
{
    public bool Triggered;
    public EntityData SourceData;

    public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        SourceData = data;
        Collider = new Hitbox(data.Width, data.Height);
        Visible = false;
    }

    public virtual void OnEnter(Player player) { }
    public virtual void OnStay(Player player) { }
    public virtual void OnLeave(Player player) { }
}

public partial class EventTrigger : Trigger
{
    public readonly string Event;
    private bool started;

    public EventTrigger(EntityData data, Vector2 offset) : base(data, offset) => Event = data.Attr("event");

    public override void OnEnter(Player player)
    {
        if (started) return;
        started = true;
        Entity cutscene = Everest.Loader.CreateCustomEvent(this, player, Event);
        if (cutscene != null) Scene.Add(cutscene);
        else Logger.Warn("EventTrigger", $"No event named {Event}");
    }
}
