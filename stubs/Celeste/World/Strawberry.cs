// Stand-in for Celeste's Strawberry and HeartGem: a berry follows the player once touched and is collected when she
// stands on the ground (golden ones stay following); a heart is collected when touched and registers itself.
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public partial class Strawberry : Entity
{
    public readonly EntityID ID;
    public readonly bool Golden;
    public readonly Follower Follower;
    public Sprite sprite;
    public Wiggler wiggler;
    public bool collected;
    public bool ReturnHomeWhenLost = true;
    private readonly Vector2 start;
    private float collectTimer;

    public Strawberry(EntityData data, Vector2 offset, EntityID gid) : base(data.Position + offset)
    {
        ID = gid;
        Golden = data.Name == "goldenBerry";
        start = Position;
        Depth = -100;
        Collider = new Hitbox(14f, 14f, -7f, -7f);
        sprite = new Sprite(GFX.Game, Golden ? "collectables/goldberry/" : "collectables/strawberry/");
        sprite.AddLoop("idle", "idle", 0.1f);
        sprite.Add("collect", "collect", 0.05f);
        sprite.Justify = new Vector2(0.5f, 0.5f);
        sprite.Play("idle");
        Add(sprite);
        Add(wiggler = Wiggler.Create(0.4f, 4f, v => sprite.Scale = Vector2.One * (1f + v * 0.35f)));
        Add(Follower = new Follower(OnLoseLeader));
        Add(new PlayerCollider(OnPlayer));
    }

    private void OnPlayer(Player player)
    {
        if (Follower.Leader != null || collected) return;
        Audio.Play(Golden ? "event:/game/general/goldberry_touch" : "event:/game/general/strawberry_touch", Position);
        player.Leader.GainFollower(Follower);
        wiggler.Start();
    }

    private void OnLoseLeader()
    {
        collectTimer = 0f;
        if (!collected && ReturnHomeWhenLost) Position = start;
    }

    /// <summary>Whether standing on the ground collects it (golden berries and berries with their own rules say no).</summary>
    protected virtual bool CollectsOnGround => !Golden;

    public override void Update()
    {
        base.Update();
        if (collected || !CollectsOnGround || Follower.FollowIndex != 0 || Follower.Leader.Entity is not Player player) return;
        collectTimer = player.OnGround() && !player.Dead ? collectTimer + Engine.DeltaTime : 0f;
        if (collectTimer > 0.15f) OnCollect();
    }

    /// <summary>Collects the berry: kept in the session (not loaded again) and the save file, then the collect animation removes it.</summary>
    public void OnCollect() => On.Celeste.Strawberry.OnCollect_Hooks.Chain(self => self.OnCollectBody())(this);

    private void OnCollectBody()
    {
        if (collected) return;
        collected = true;
        Level level = SceneAs<Level>();
        Player player = Follower.Leader?.Entity as Player ?? Scene?.Tracker.GetEntity<Player>();
        int index = player?.StrawberryCollectIndex ?? 0;
        player?.CollectedStrawberry();
        Follower.Leader?.LoseFollower(Follower);
        if (level != null)
        {
            level.Session.Strawberries.Add(ID);
            level.Session.DoNotLoad.Add(ID);
            SaveData.Instance.AddStrawberry(level.Session.Area, ID, Golden);
        }
        Add(new Coroutine(CollectRoutine(index)));
    }

    private IEnumerator CollectRoutine(int collectIndex)
    {
        Tag = Tags.TransitionUpdate;
        Audio.Play("event:/game/general/strawberry_get", Position, "colour", Golden ? 1 : 0, "count", collectIndex);
        sprite.Play("collect");
        while (sprite.Animating)
            yield return null;
        RemoveSelf();
    }
}

public partial class HeartGem : Entity
{
    public readonly EntityID ID;
    public string PoemID;
    public bool Collected;

    public HeartGem(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
    {
        ID = id;
        PoemID = data.Attr("poem", null);
        Collider = new Hitbox(16f, 16f, -8f, -8f);
        Add(new Image(GFX.Game["collectables/heartGem/0/00"]).CenterOrigin());
        Add(new PlayerCollider(OnPlayer));
    }

    private void OnPlayer(Player player)
    {
        // Any touch collects the heart in this stub; in Celeste, the player must be dash-attacking
        // to collect it, and otherwise she is bounced off it.
        if (Collected || SceneAs<Level>() is not { } level) return;
        Collected = true;
        Collidable = false;
        Audio.Play("event:/game/general/crystalheart_pulse", Position);
        RegisterAsCollected(level, PoemID);
        // The heart is removed at once here, while Celeste plays a collect sequence with its
        // animation and poem before the heart goes away.
        RemoveSelf();
    }

    /// <summary>The heart counts for the session (not loaded again) and the save file.</summary>
    public void RegisterAsCollected(Level level, string poemID) =>
        On.Celeste.HeartGem.RegisterAsCollected_Hooks.Chain((self, l, poem) => self.RegisterAsCollectedBody(l))(this, level, poemID);

    private void RegisterAsCollectedBody(Level level)
    {
        level.Session.HeartGem = true;
        level.Session.DoNotLoad.Add(ID);
        SaveData.Instance.RegisterHeartGem(level.Session.Area);
    }
}
