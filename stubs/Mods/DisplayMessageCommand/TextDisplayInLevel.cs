// Stand-in for DisplayMessageCommand's in-level text: HUD text with an id that slides in, and out after its duration or transitionOut.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.DisplayMessageCommand;

[Tracked]
public partial class TextDisplayInLevel : Entity
{
    public readonly string Id;
    public readonly string Text;
    public readonly float Scale;
    public readonly bool Left;
    public readonly Color Color;
    public float Duration;
    public float Appear;
    public bool Leaving;

    public TextDisplayInLevel(string id, string text, float scale, float y, bool left, float duration, Color color, bool removeOnTransition = true)
        : base(new Vector2(0f, y))
    {
        Id = id;
        Text = text;
        Scale = scale;
        Left = left;
        Duration = duration;
        Color = color;
        Tag = Tags.HUD | Tags.PauseUpdate | (removeOnTransition ? 0 : Tags.Persistent);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        foreach (TextDisplayInLevel other in scene.Tracker.GetEntities<TextDisplayInLevel>().ToArray())
            if (other != this && other.Id == Id)
                other.RemoveSelf();
    }

    public override void Update()
    {
        base.Update();
        Appear = Calc.Approach(Appear, Leaving ? 0f : 1f, Engine.RawDeltaTime * 4f);
        if (Leaving && Appear <= 0f)
            RemoveSelf();
        else if (!Leaving && Duration > 0f && (Duration -= Engine.RawDeltaTime) <= 0f)
            transitionOut();
    }

    private void transitionOut() => Leaving = true;

    public override void Render()
    {
        float width = ActiveFont.Measure(Text).X * Scale;
        float x = Left ? MathHelper.Lerp(-width, 32f, Ease.CubeOut(Appear)) : MathHelper.Lerp(Engine.Width, Engine.Width - 32f - width, Ease.CubeOut(Appear));
        ActiveFont.DrawOutline(Text, new Vector2(x, Y), new Vector2(0f, 0.5f), Vector2.One * Scale, Color, 2f, Color.Black);
    }
}
