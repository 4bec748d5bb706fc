// Stand-in for Celeste's ScreenWipe and the two wipes the mod names (FadeWipe, SpotlightWipe): a full-screen
// transition drawn over the scene, whose Percent runs from 0 to 1 over Duration, then waits EndTimer and calls OnComplete.
using System;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste;

/// <summary>A renderer of the scene, so it draws after the entities, outside their SpriteBatch, and updates even while
/// the scene is paused. A new wipe cancels the scene's earlier ones; a finished wipe stays one more frame.</summary>
public abstract partial class ScreenWipe : Renderer
{
    public static Color WipeColor = Color.Black;
    public Scene Scene { get; private set; }
    public bool WipeIn;
    public float Percent;
    public float Duration = 0.5f;
    public float EndTimer;
    public Action OnComplete;
    public bool Completed { get; private set; }

    protected ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null)
    {
        Scene = scene;
        WipeIn = wipeIn;
        OnComplete = onComplete;
        foreach (ScreenWipe other in scene.Renderers.OfType<ScreenWipe>().ToArray())
            other.Cancel();
        scene.Add(this);
    }

    public override void Update(Scene scene)
    {
        if (Completed)
            scene.Remove(this);
        else if (Percent < 1f)
            Percent = Calc.Approach(Percent, 1f, Engine.DeltaTime / Duration);
        else if (EndTimer > 0f)
            EndTimer -= Engine.DeltaTime;
        else
        {
            Completed = true;
            OnComplete?.Invoke();
        }
    }

    public IEnumerator Wait()
    {
        while (!Completed) yield return null;
    }

    /// <summary>Takes the wipe away without calling OnComplete.</summary>
    public void Cancel()
    {
        Completed = true;
        Scene.Remove(this);
    }
}

public partial class FadeWipe : ScreenWipe
{
    public FadeWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }

    public override void Render(Scene scene)
    {
        float alpha = WipeIn ? 1f - Percent : Percent;
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Engine.ScreenMatrix);
        Draw.Rect(-1f, -1f, Engine.Width + 2, Engine.Height + 2, WipeColor * alpha);
        Draw.SpriteBatch.End();
    }
}

/// <summary>A circle around FocusPoint (gameplay pixels, 6x in HUD space) closes to black or opens from it.</summary>
public partial class SpotlightWipe : ScreenWipe
{
    private const int Segments = 48;
    private const float MaxRadius = 2300f;
    private const float OuterRadius = 4000f;
    public static Vector2 FocusPoint;
    private readonly VertexPositionColor[] vertices = new VertexPositionColor[Segments * 6];

    public SpotlightWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }

    public override void Render(Scene scene)
    {
        float radius = Ease.CubeInOut(WipeIn ? Percent : 1f - Percent) * MaxRadius;
        Vector2 center = FocusPoint * 6f;
        for (int i = 0; i < Segments; i++)
        {
            float angleA = i * MathHelper.TwoPi / Segments, angleB = (i + 1) * MathHelper.TwoPi / Segments;
            Vector2 a = new((float)Math.Cos(angleA), (float)Math.Sin(angleA));
            Vector2 b = new((float)Math.Cos(angleB), (float)Math.Sin(angleB));
            Vector2[] corners = [center + a * radius, center + a * OuterRadius, center + b * OuterRadius,
                center + a * radius, center + b * OuterRadius, center + b * radius];
            for (int v = 0; v < 6; v++)
                vertices[i * 6 + v] = new VertexPositionColor(new Vector3(corners[v], 0f), WipeColor);
        }
        GFX.DrawVertices(Engine.ScreenMatrix, vertices, vertices.Length);
    }
}
