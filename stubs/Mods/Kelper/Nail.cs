// Stand-in for Kelper's nail (Hollow Knight's sword): while a swing lasts, its hitbox hits the KelperNailColliders it overlaps.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Celeste.Mod.Kelper.Components;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Kelper.Mechanics;

public partial class Nail : Component
{
    public float SwingDuration;
    public float SwingTimer;
    public Vector2 SwingDir;
    public readonly List<KelperNailCollider> Hit = new();

    public Nail() : base(true, false) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SwingBegin(Player player, Vector2 dir)
    {
        Nail nail = player.Get<Nail>();
        if (nail == null)
            player.Add(nail = new Nail());
        nail.SwingDir = dir;
        nail.SwingDuration = nail.SwingTimer = 0.1f;
        nail.Hit.Clear();
    }

    public override void Update()
    {
        if (SwingTimer <= 0f)
            return;
        SwingTimer -= Engine.DeltaTime;
        NailCollide((Player)Entity, SwingDir);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool NailCollide(Player player, Vector2 nailDir)
    {
        Nail nail = player.Get<Nail>();
        Collider playerCollider = player.Collider;
        player.Collider = nailDir.X != 0f ? new Hitbox(24f, 14f, nailDir.X > 0f ? 1f : -25f, -14f)
            : new Hitbox(16f, 24f, -8f, nailDir.Y < 0f ? -35f : 0f);
        bool hit = false;
        foreach (KelperNailCollider collider in player.Scene.Tracker.GetComponents<KelperNailCollider>().ToArray())
        {
            if (nail?.Hit.Contains(collider) == true || !collider.Check(player))
                continue;
            nail?.Hit.Add(collider);
            hit |= collider.HitAction?.Invoke(player, nailDir) ?? false;
        }
        player.Collider = playerCollider;
        return hit;
    }
}
