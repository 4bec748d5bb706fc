// Stand-in for Celeste's PlayerCollider, Leader, Follower and TransitionListener components and Everest's
// LevelEndingHook, plus Holdable and BeforeRenderHook: touching the player, followers trailing a leader, callbacks when
// leaving the room or the level, carrying, and drawing before the frame.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>Calls OnCollide when the player overlaps its collider (the entity's own when none is given).</summary>
[Tracked]
public partial class PlayerCollider : Component
{
    public Action<Player> OnCollide;
    public Collider Collider;

    public PlayerCollider(Action<Player> onCollide, Collider collider = null) : base(false, false)
    {
        OnCollide = onCollide;
        Collider = collider;
    }

    public bool Check(Player player)
    {
        if (Entity == null || !Entity.Collidable) return false;
        Collider own = Entity.Collider;
        if (Collider != null) Entity.Collider = Collider;
        bool hit = player.CollideCheck(Entity);
        Entity.Collider = own;
        if (hit) OnCollide?.Invoke(player);
        return hit;
    }
}

/// <summary>Leads followers: each one trails behind the leader's entity in the order they were gained.</summary>
public partial class Leader : Component
{
    public readonly List<Follower> Followers = new();

    public Leader() : base(true, false) { }

    public void GainFollower(Follower follower)
    {
        if (follower.Leader == this) return;
        follower.Leader?.LoseFollower(follower);
        Followers.Add(follower);
        follower.Leader = this;
    }

    public void LoseFollower(Follower follower)
    {
        if (!Followers.Remove(follower)) return;
        follower.Leader = null;
        follower.OnLoseLeader?.Invoke();
    }

    public void LoseFollowers()
    {
        foreach (Follower follower in Followers.ToArray())
            LoseFollower(follower);
    }

    public override void Update()
    {
        int behind = Entity is Player player ? -(int)player.Facing : -1;
        for (int i = 0; i < Followers.Count; i++)
        {
            Entity follower = Followers[i].Entity;
            if (follower == null) continue;
            Vector2 target = Entity.Position + new Vector2(behind * 10f * (i + 1), -12f);
            follower.Position = Calc.Approach(follower.Position, target, 240f * Engine.DeltaTime);
        }
    }
}

public partial class Follower : Component
{
    public Leader Leader;
    public Action OnLoseLeader;

    public Follower(Action onLoseLeader = null) : base(false, false) => OnLoseLeader = onLoseLeader;

    public bool HasLeader => Leader != null;

    public int FollowIndex => Leader?.Followers.IndexOf(this) ?? -1;

    /// <summary>An entity that leaves the scene (collected, say) stops following.</summary>
    public override void EntityRemoved(Scene scene)
    {
        Leader?.LoseFollower(this);
        base.EntityRemoved(scene);
    }
}

/// <summary>OnOutBegin runs when the player walks out of the room into another one.</summary>
[Tracked]
public partial class TransitionListener : Component
{
    public Action OnOutBegin;

    public TransitionListener() : base(false, false) { }
}

/// <summary>OnEnd runs when the level scene ends.</summary>
[Tracked]
public partial class LevelEndingHook : Component
{
    public Action OnEnd;

    public LevelEndingHook(Action onEnd) : base(false, false) => OnEnd = onEnd;
}

/// <summary>Makes its entity carriable; IsHeld while a player holds it.</summary>
public partial class Holdable : Component
{
    public Player Holder;

    public Holdable() : base(false, false) { }

    public bool IsHeld => Holder != null;
}

/// <summary>Callback runs (while visible) before the level draws, to draw into render targets.</summary>
[Tracked]
public partial class BeforeRenderHook : Component
{
    public Action Callback;

    public BeforeRenderHook(Action callback) : base(false, true) => Callback = callback;
}
