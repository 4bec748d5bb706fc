// Stand-in for GravityHelper's "GravityHelper" export: a talker's icon for an upside-down player, flipped below its point.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.GravityHelper;

[ModExportName("GravityHelper")]
public static partial class GravityHelperExports
{
    public static TalkComponent.TalkComponentUI CreateUpsideDownTalkComponentUI(TalkComponent talkComponent) =>
        new UpsideDownTalkComponentUI(talkComponent);
}

public partial class UpsideDownTalkComponentUI(TalkComponent handler) : TalkComponent.TalkComponentUI(handler)
{
    protected override void DrawIcon(MTexture icon, Vector2 at) =>
        icon.Draw(at, new Vector2(icon.Width / 2f, 0f), Color.White, 1f, 0f, SpriteEffects.FlipVertically);
}
