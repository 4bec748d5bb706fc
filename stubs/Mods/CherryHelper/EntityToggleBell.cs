// Stand-in for CherryHelper's entity toggle bell: touching it toggles its flag; it cannot toll again until its cooldown passes.
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CherryHelper;

[Tracked]
[CustomEntity("CherryHelper/EntityToggleBell")]
public partial class EntityToggleBell : Entity
{
    public readonly string Flag;
    public readonly float Cooldown;
    private bool canToll = true;
    private float cooldownTimer;

    public EntityToggleBell(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Flag = data.Attr("flag");
        Cooldown = data.Float("cooldown", 1f);
        Collider = new Hitbox(16f, 16f, -8f, -8f);
        Add(new PlayerCollider(OnPlayer));
    }

    private void OnPlayer(Player player)
    {
        if (!canToll)
            return;
        canToll = false;
        cooldownTimer = Cooldown;
        Session session = SceneAs<Level>().Session;
        session.SetFlag(Flag, !session.GetFlag(Flag));
    }

    public override void Update()
    {
        base.Update();
        if (!canToll && (cooldownTimer -= Engine.DeltaTime) <= 0f)
            canToll = true;
    }
}
