/*
 * Shows a talk prompt once a session flag is set, and on talking either shows a message or spawns
 * a Skeletron between the first two nodes, then removes itself.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrossoverCollab.Terraria;

[CustomEntity("CrossoverCollab/SkeletronTalker")]
public class SkeletronTalker : Trigger
{
    private readonly Vector2 offset;

    public SkeletronTalker(EntityData data, Vector2 offset) : base(data, offset)
    {
        Collider = new Hitbox(data.Width, data.Height, 0, 0);
        this.offset = offset;
        // Collidable starts false and is used as a marker, so the TalkComponent is added only
        // once.
        Collidable = false;
    }

    public override void Update()
    {
        base.Update();
        if (!Collidable && SceneAs<Level>().Session.GetFlag("DoNotLoadDungeon4-11:10004653"))
        {
            Add(new TalkComponent(new Rectangle(0, 0, SourceData.Width, SourceData.Height), new Vector2(SourceData.Width / 2, 0), OnTalk)
            {
                PlayerMustBeFacing = false,
            });
            // Setting Collidable to true stops Update from adding another TalkComponent on the
            // next frame.
            Collidable = true;
        }
    }

    public void OnTalk(Player player)
    {
        if (SceneAs<Level>().Session.GetFlag("canEnterInDungeon"))
        {
            SceneAs<Level>().Add(new MiniTextbox("CC_TordeRen_PileOfBonesF"));
        }
        else
        {
            // Needs at least two nodes; the node positions are room-relative, so offset is added
            // to place them in the level.
            SceneAs<Level>().Add(new Skeletron(SourceData.Nodes[0] + offset, SourceData.Nodes[1] + offset));
        }
        RemoveSelf();
    }
}
