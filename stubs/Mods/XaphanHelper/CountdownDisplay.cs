// Stand-in for XaphanHelper's countdown display: time left since a chapter time, drawn on the HUD; the player dies at zero.
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.XaphanHelper.UI_Elements;

[Tracked]
public partial class CountdownDisplay : Entity
{
    public long ChapterTimerAtStart;
    public long Duration;
    private bool expired;

    public CountdownDisplay(float seconds)
    {
        Duration = TimeSpan.FromSeconds(seconds).Ticks;
        Tag = Tags.HUD;
    }

    public long GetRemainingTime()
    {
        Level level = SceneAs<Level>();
        return level == null ? Duration : Math.Max(0, ChapterTimerAtStart + Duration - level.Session.Time);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        ChapterTimerAtStart = SceneAs<Level>().Session.Time;
    }

    public override void Update()
    {
        base.Update();
        if (!expired && GetRemainingTime() == 0)
        {
            expired = true;
            SceneAs<Level>().Tracker.GetEntity<Player>()?.Die(Vector2.Zero, true);
        }
    }

    public override void Render() =>
        ActiveFont.DrawOutline(TimeSpan.FromTicks(GetRemainingTime()).ToString(@"m\:ss\.ff"), new Vector2(Engine.Width / 2f, 60f),
            new Vector2(0.5f, 0.5f), Vector2.One, Color.White, 2f, Color.Black);
}
