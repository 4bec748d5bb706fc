// Stand-in for VivHelper's shield: takes the player's next deadly hits (with a short grace time after each), then goes.
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;

namespace VivHelper.Entities;

[Tracked]
public partial class Shield : Entity
{
    public int Hits;
    private float grace;

    public Shield(int hits)
    {
        Hits = hits;
        Depth = -20000;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        On.Celeste.Player.Die += OnPlayerDie;
    }

    public override void Removed(Scene scene)
    {
        On.Celeste.Player.Die -= OnPlayerDie;
        base.Removed(scene);
    }

    private PlayerDeadBody OnPlayerDie(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats)
    {
        if (evenIfInvincible || self.Scene != Scene || Hits <= 0)
            return orig(self, direction, evenIfInvincible, registerDeathInStats);
        if (grace <= 0f)
        {
            grace = 1f;
            if (--Hits == 0)
                RemoveSelf();
        }
        return null;
    }

    public override void Update()
    {
        base.Update();
        grace -= Engine.DeltaTime;
        if (Scene.Tracker.GetEntity<Player>() is { } player)
            Position = player.Center;
    }

    public override void Render() => Draw.Circle(Position, 12f, Color.LightSkyBlue * (grace > 0f ? 0.3f : 0.8f), 16);
}
