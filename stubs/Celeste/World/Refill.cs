// Stand-in for Celeste's Refill: a crystal that refills the player's dash when touched, then is not collidable until
// it respawns (or, one-use, is gone).
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public partial class Refill : Entity
{
    public const float RespawnTime = 2.5f;
    public readonly bool OneUse;
    private readonly Image image;
    private float respawnTimer;

    public Refill(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        OneUse = data.Bool("oneUse");
        Collider = new Hitbox(16f, 16f, -8f, -8f);
        Add(image = new Image(GFX.Game["objects/refill/idle00"]).CenterOrigin());
        Add(new PlayerCollider(OnPlayer));
    }

    private void OnPlayer(Player player)
    {
        if (!player.RefillDash()) return;
        Audio.Play("event:/game/general/diamond_touch", Position);
        Collidable = false;
        image.Visible = false;
        if (OneUse) RemoveSelf();
        else respawnTimer = RespawnTime;
    }

    public override void Update()
    {
        base.Update();
        if (respawnTimer > 0f && (respawnTimer -= Engine.DeltaTime) <= 0f)
        {
            Collidable = true;
            image.Visible = true;
            Audio.Play("event:/game/general/diamond_return", Position);
        }
    }
}
