/*
 * Runs a hand hazard that lines up with the player vertically, flashes, then sweeps left, killing
 * a player it touches unless they are dash attacking. HandRoutine sets speed, which Update reads:
 * while speed is zero the hand follows the player's Y, and once it is nonzero the hand moves left
 * by speed pixels each frame. Hit switches the hand to a shake-and-vanish routine and removes it
 * later.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.CrossoverCollab.Terraria;

public class SkeletronHand : Entity
{
    private float speed;
    private readonly Color IceColor = new Color(103, 193, 255);
    private Sprite sprite;

    public SkeletronHand(Vector2 position)
    {
        Center = position;
        // A 16 by 32 box offset 8 pixels right and down from the entity position.
        Collider = new Hitbox(16, 32, 8, 8);
        Add(new PlayerCollider(onPlayer));
        Add(new Coroutine(HandRoutine(), true));
        Add(sprite = CrossoverCollabModule.CyretixBossBank.Create("skeletron_hand"));
        Depth = -10001;
        speed = 0;
    }

    public override void Update()
    {
        base.Update();
        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();
        if (player == null)
        {
            return;
        }
        // Once speed leaves zero the Y tracking stops, so the hand keeps the height it had when it
        // started moving.
        if (speed == 0)
        {
            CenterY = player.CenterY;
        }
        else if (Collidable)
        {
            CenterX -= speed;
        }
    }

    private IEnumerator HandRoutine()
    {
        yield return 1.2f;
        for (int i = 0; i < 4; i++)
        {
            sprite.Color = IceColor;
            yield return 0.1f;
            sprite.Color = Color.White;
            yield return 0.1f;
        }
        sprite.Color = IceColor;
        // Adding 0.03 per frame takes about 200 frames to reach 6, after which the speed stays at
        // about 6 until removal.
        while (speed < 6)
        {
            speed += 0.03f;
            yield return null;
        }
        yield return 1.2f;
        RemoveSelf();
    }

    private IEnumerator HitRoutine()
    {
        for (int i = 0; i < 6; i++)
        {
            X += 2;
            yield return 1f / 15;
            X -= 2;
            yield return 1f / 15;
        }
        Visible = false;
        yield return 2.5f;
        RemoveSelf();
    }

    public void Hit()
    {
        Collidable = false;
        // Get returns the first Coroutine, which is HandRoutine, so the sweep and the scheduled
        // removal stop before the hit routine starts.
        Get<Coroutine>().RemoveSelf();
        Add(new Coroutine(HitRoutine(), true));
    }

    private void onPlayer(Player p)
    {
        // A dash attack passes through harmlessly; any other contact kills the player.
        if (!p.DashAttacking)
        {
            p.Die(Vector2.Zero, false, true);
        }
    }
}
