// Stand-in for Celeste's TalkComponent: an area of its entity where the player, in her normal state, can press Talk
// to call OnTalk; its TalkComponentUI shows the talk icon over the entity while she is in range.
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

[Tracked]
public partial class TalkComponent : Component
{
    /// <summary>The talk component the player is in range of (so that the Talk press does not also dash).</summary>
    public static TalkComponent PlayerOver;

    public Rectangle Bounds;
    public Vector2 DrawAt;
    public Action<Player> OnTalk;
    public bool Enabled = true;
    public bool PlayerMustBeFacing = true;
    public TalkComponentUI UI;

    public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk, HoverDisplay hoverDisplay = null) : base(true, true)
    {
        Bounds = bounds;
        DrawAt = drawAt;
        OnTalk = onTalk;
    }

    /// <summary>Whether the player's hitbox overlaps the bounds, in her normal state, facing the entity when she must.</summary>
    public bool PlayerInRange(Player player)
    {
        if (!Enabled || player == null || player.Dead || player.StateMachine.State != Player.StNormal) return false;
        Rectangle area = new Rectangle((int)Entity.X + Bounds.X, (int)Entity.Y + Bounds.Y, Bounds.Width, Bounds.Height);
        if (!player.Collider.Collide(area)) return false;
        float toEntity = Entity.X + DrawAt.X - player.X;
        return !PlayerMustBeFacing || Math.Abs(toEntity) < 16f || Math.Sign(toEntity) == (int)player.Facing;
    }

    public override void Update()
    {
        if (UI == null) Scene.Add(UI = new TalkComponentUI(this));
        Player player = Scene.Tracker.GetEntity<Player>();
        bool inRange = PlayerInRange(player);
        UI.Highlighted = inRange;
        if (inRange) PlayerOver = this;
        else if (PlayerOver == this) PlayerOver = null;
        if (inRange && Input.Talk.Pressed)
        {
            Input.Talk.ConsumePress();
            OnTalk?.Invoke(player);
        }
    }

    public override void Removed(Entity entity)
    {
        if (PlayerOver == this) PlayerOver = null;
        UI?.RemoveSelf();
        base.Removed(entity);
    }

    public override void EntityRemoved(Scene scene)
    {
        if (PlayerOver == this) PlayerOver = null;
        UI?.RemoveSelf();
        base.EntityRemoved(scene);
    }

    public partial class HoverDisplay
    {
    }

    /// <summary>The talk icon over the entity, drawn in HUD space while the player can talk.</summary>
    public partial class TalkComponentUI : Entity
    {
        public TalkComponent Handler;
        public bool Highlighted;

        public TalkComponentUI(TalkComponent handler)
        {
            Handler = handler;
            Tag = Tags.HUD;
        }

        public override void Update()
        {
            base.Update();
            if (Handler.Entity == null) RemoveSelf();
        }

        public override void Render()
        {
            if (!Highlighted || !Handler.Visible || Handler.Entity is not { Visible: true } || Scene is not Level level) return;
            Vector2 at = (Handler.Entity.Position + Handler.DrawAt - level.Camera.Position) * (Engine.Width / (float)Level.GameWidth);
            DrawIcon(GFX.Gui["hover/highlight"], at);
        }

        /// <summary>The icon above its point (GravityHelper's upside-down one flips it below).</summary>
        protected virtual void DrawIcon(MTexture icon, Vector2 at) => icon.DrawJustified(at, new Vector2(0.5f, 1f));
    }
}
