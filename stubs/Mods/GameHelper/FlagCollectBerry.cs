// Stand-in for GameHelper's flag collect berry: a strawberry collected by its own rules (its flag, once) instead of on the ground.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.GameHelper.Entities;

public abstract partial class FlagCollectBerry : Strawberry
{
    protected EntityData data;
    protected Vector2 levelOffset;
    protected bool hadLeader;
    private readonly string flag;
    private bool flagCollected;

    public FlagCollectBerry(EntityData data, Vector2 levelOffset, EntityID id) : base(data, levelOffset, id)
    {
        this.data = data;
        this.levelOffset = levelOffset;
        flag = data.Attr("flag");
    }

    protected override bool CollectsOnGround => false;

    public override void Update()
    {
        base.Update();
        if (!Follower.HasLeader || collected)
            return;
        if (!hadLeader)
        {
            hadLeader = true;
            AddStored();
        }
        if (flag != "" && !flagCollected && SceneAs<Level>().Session.GetFlag(flag))
        {
            flagCollected = true;
            CollectBerry();
        }
    }

    public virtual void CollectBerry() => OnCollect();

    public virtual void LoseBerry()
    {
        Follower.Leader?.LoseFollower(Follower);
        RemoveStored();
    }

    public abstract void AddStored();
    public abstract void RemoveStored();
    public abstract void AddClone(Player player, Scene scene);
}
