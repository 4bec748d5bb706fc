/*
 * Draws a screen wipe as a 20 by 20 grid of small right triangles whose size follows a circle that
 * grows from the screen centre. The constructor lays the grid points out once in a -1 to 1 space.
 * Each Update rebuilds one triangle per point from the current circle radius, and Render maps that
 * space to screen pixels and draws the triangles, or a solid fill on the first frame of a wipe-in.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste;
using Monocle;
using MonoMod.Utils;
using System.Runtime.CompilerServices;
namespace Celeste.Mod.CrossoverCollab.Wipes;

public class DadishWipe : ScreenWipe
{
    private const int TRIANGLE_RESOLUTION = 20;
    private const int TRIANGLE_COUNT = TRIANGLE_RESOLUTION * TRIANGLE_RESOLUTION;
    /// <summary>
    /// Spacing between neighbouring grid points: 2/19, so 20 points span exactly -1 to 1.
    /// </summary>
    private const float TRIANGLE_INTERVAL = 2f / (TRIANGLE_RESOLUTION - 1f);

    /// <summary>
    /// Scales both axes by half the viewport width, with Y negated so +Y points up, then moves the
    /// origin to the screen centre. Using the width for Y keeps the circle round, so rows near ±1
    /// land beyond the top and bottom edges.
    /// </summary>
    private Matrix SCR_SPACE_MATRIX = Matrix.CreateScale(Engine.Graphics.GraphicsDevice.Viewport.Width / 2f, -Engine.Graphics.GraphicsDevice.Viewport.Width / 2f, 1)
        * Matrix.CreateTranslation(Engine.Graphics.GraphicsDevice.Viewport.Width / 2f, Engine.Graphics.GraphicsDevice.Viewport.Height / 2f, 0);


    private readonly Vector2[] trianglePositions = new Vector2[TRIANGLE_COUNT];
    private VertexPositionColor[] vertexBuffer = new VertexPositionColor[TRIANGLE_COUNT * 3];
    private Ease.Easer Easer
    {
        get
        {
            return Ease.QuadIn;
        }
    }
    private float CircleRadius
    {
        get
        {
            // Goes from -TRIANGLE_INTERVAL at Percent 0 to 1.5855263 - TRIANGLE_INTERVAL at
            // Percent 1.
            return Easer.Invoke(Percent) * 1.5855263f - TRIANGLE_INTERVAL;
        }
    }

    public DadishWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete)
    {
        var i = 0;
        for (int y = 0; y < TRIANGLE_RESOLUTION; y++)
        {
            for (int x = 0; x < TRIANGLE_RESOLUTION; x++)
            {
                trianglePositions[i] = new(x * TRIANGLE_INTERVAL - 1, (-y * TRIANGLE_INTERVAL) + 1);
                i++;
            }
        }

    }
    /// <summary>
    /// Signed distance: negative inside the circle, positive outside it.
    /// </summary>
    private float CircleSDF(Vector2 pos, float circleRadius)
    {
        return (float)Math.Sqrt(Math.Pow(pos.X, 2) + Math.Pow(pos.Y, 2)) - circleRadius;
    }

    public override void Update(Scene scene)
    {
        base.Update(scene);
        ConstructVertBuffer();
    }
    /// <summary>
    /// Fills three vertices per grid point, 1200 in all, so Render draws whatever the last Update
    /// built.
    /// </summary>
    private void ConstructVertBuffer()
    {
        var x = 0;
        for (int i = 0; i < TRIANGLE_COUNT; i++)
        {
            var tripos = trianglePositions[i];
            // Leg length, clamped to 0 through two grid steps. Wiping in, a point at distance d
            // gets (d - r + I)/2. For example, d - r = -I gives 0, and d - r = 3I reaches the 2I
            // cap. Wiping out flips the sign, so triangles grow inside the circle instead.
            float boi = Calc.Clamp((((WipeIn ? 1 : -1) * CircleSDF(tripos, CircleRadius) + TRIANGLE_INTERVAL) * 0.5f), 0, TRIANGLE_INTERVAL * 2);

            vertexBuffer[x].Position = new Vector3(tripos, 0);
            vertexBuffer[x++].Color = WipeColor;
            // Each leg points back toward the centre along its own axis.
            vertexBuffer[x].Position = new Vector3(tripos + Math.Sign(tripos.X) * -Vector2.UnitX * boi, 0);
            vertexBuffer[x++].Color = WipeColor;
            vertexBuffer[x].Position = new Vector3(tripos + Math.Sign(tripos.Y) * -Vector2.UnitY * boi, 0);
            vertexBuffer[x++].Color = WipeColor;


        }
    }
    public override void Render(Scene scene)
    {

        // At Percent 0 the radius equals -TRIANGLE_INTERVAL, so this covers the screen with a
        // solid rectangle one pixel past each edge instead of the triangles.
        if (CircleRadius <= -1 * TRIANGLE_INTERVAL && WipeIn)
        {
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, Engine.ScreenMatrix);
            Draw.Rect(-1, -1, Engine.Width + 2, Engine.Height + 2, WipeColor);
            Draw.SpriteBatch.End();
            return;
        }



        GFX.DrawVertices(SCR_SPACE_MATRIX, vertexBuffer, vertexBuffer.Length);
    }
}
