/*
 * A paint window for the lobby. The constructor builds a toolbar whose button handlers set shared
 * drawing state (colour, mode, thickness, alpha), clear the drawing or save it. Each frame
 * InnerRender draws the toolbar and the white canvas and reads the mouse inside a scissored canvas
 * batch. It appends finished strokes to drawnLines, redraws every stored segment plus a
 * half-opacity preview of the shape being dragged, and then renders the buttons. Every shape is
 * stored only as straight segments in canvas-local coordinates, and SaveCanvasAsPng replays those
 * segments into an offscreen target that it writes out as a timestamped PNG.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using static Celeste.Mod.CrossoverCollab.Lobby.Framework;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps;

public class BerryPaint : LobbyApp {
    /// <summary>
    /// Free adds a segment on every frame the button is held; the other modes record a start point
    /// on press and commit one shape on release.
    /// </summary>
    private enum DrawMode {
        Free,
        Line,
        Circle,
        Rectangle
    }
    /// <summary>
    /// Previous frame's canvas-local mouse position during a freehand stroke; null means no stroke
    /// is running, so the first held frame only records a position and adds no segment.
    /// </summary>
    private Vector2? lastMousePos = null;
    private Button buttonClearDrawing;
    /// <summary>
    /// Holds the colour swatches and the four mode buttons; clear, save, thickness and transparency
    /// are kept in their own fields.
    /// </summary>
    private List<Button> buttons = [];
    private Button buttonThickness;
    private Button buttonTransparency;
    private Button buttonSaveDrawing;
    private DrawMode currentMode = DrawMode.Free;
    /// <summary>
    /// Canvas-local press point for Line, Circle and Rectangle; while it is non-null, a preview is
    /// drawn and the release commits the shape.
    /// </summary>
    private Vector2? lineStart = null;

    /// <summary>
    /// Every committed segment, with the colour already scaled by alpha and the thickness taken at
    /// commit time, so later toolbar changes never alter existing strokes; only Clear removes them.
    /// </summary>
    private List<(Vector2 From, Vector2 To, Color color, int thickness)> drawnLines = [];

    private Color currentColor = Color98.Black;
    private int lineThickness = 2;
    /// <summary>
    /// Multiplied into the colour (XNA Color * float scales all four channels), so it fades
    /// premultiplied colour rather than only setting A.
    /// </summary>
    private float currentAlpha = 1f;

    public BerryPaint(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions) {
        WindowTitle = "Berry Paint";
        WindowIcon = GetTexture("icons/berryPaint");
        MinimumSize = new Point(376, 200);
        MaximumSize = new Point(532, 369);
        // The default size equals MinimumSize.
        WindowDimensions = windowDimensions ?? new Rectangle(4, 4, 376, 200);
        buttonClearDrawing = new Button(this, new Rectangle(0, 0, 32, 16), "Clear");
        buttonClearDrawing.OnReleased += () => {
            drawnLines.Clear();
        };
        buttonSaveDrawing = new Button(this, new Rectangle(0, 18, 32, 16), "Save");
        buttonSaveDrawing.OnReleased += () => SaveCanvasAsPng();
        Color[] predefinedColors = new Color[] {
            Color98.Black, Color98.DarkGray, Color98.DarkCream, Color98.DarkRed, Color98.DarkOrange, Color98.DarkYellow,
            Color98.DarkGreen, Color98.DarkCyan, Color98.DarkBlue, Color98.DarkMagenta, Color98.DarkBrown,
            Color98.White, Color98.LightGray, Color98.Cream, Color98.Red, Color98.Orange, Color98.Yellow,
            Color98.Green, Color98.Cyan, Color98.Blue, Color98.Magenta, Color98.Brown
        };
        // Swatch grid: 22 colours at 11 per row give two rows. For example, index 13 gives row 1
        // and col 2, so x = 40 + 17*2 = 74 and y = 17.
        int buttonLength = 16;
        int buttonPad = 1;
        int buttonStep = buttonLength + buttonPad;
        int buttonsPerRow = 11;
        for (int i = 0; i < predefinedColors.Length; i++) {
            int row = i / buttonsPerRow;
            int col = i % buttonsPerRow;
            int x = 40 + buttonStep * col;
            int y = row * buttonStep;
            Rectangle buttonRect = new Rectangle(x, y, buttonLength, buttonLength);
            var color = predefinedColors[i];
            // The same colour set is passed for both button states, so a swatch always shows its
            // own colour.
            var colorButton = new Button(this, buttonRect, "", null,
                new Button.Colors { RectColors = new RectColors(color, Color98.Black, Color.Transparent, Color.Transparent), FillColor = color }, new Button.Colors { RectColors = new RectColors(color, Color98.Black, Color.Transparent, Color.Transparent), FillColor = color });
            // Copies the loop variable, because a C# for-loop variable is shared by all closures
            // and would read 22 (out of range) when clicked.
            int colorIndex = i;
            colorButton.OnReleased += () => {
                currentColor = predefinedColors[colorIndex];
            };

            buttons.Add(colorButton);
        }
        int drawModeButtonWidth = 40;
        // 16*2 + 1 = 33, which halves to 16 by integer division, so the second mode row sits at y
        // = 17 and lines up with the second swatch row.
        int drawModeButtonHeight = buttonLength * 2 + buttonPad;
        // x = 40 + 17*11 + 10 = 237, just past the eleventh swatch.
        var buttonModeFreeHand = new Button(this, new Rectangle(40 + buttonStep * 11 + 10, 0, drawModeButtonWidth, drawModeButtonHeight / 2), "Free");
        var buttonModeLine = new Button(this, new Rectangle(40 + buttonStep * 11 + 10, drawModeButtonHeight / 2 + buttonPad, drawModeButtonWidth, drawModeButtonHeight / 2), "Line");
        buttonModeFreeHand.OnReleased += () => currentMode = DrawMode.Free;
        buttonModeLine.OnReleased += () => currentMode = DrawMode.Line;
        buttons.Add(buttonModeFreeHand);
        buttons.Add(buttonModeLine);

        // Second mode column: 237 + 40 + 5 = 282.
        var buttonModeCircle = new Button(this, new Rectangle(40 + buttonStep * 11 + 10 + drawModeButtonWidth + 5, 0, drawModeButtonWidth, drawModeButtonHeight / 2), "Circle");
        var buttonModeRectangle = new Button(this, new Rectangle(40 + buttonStep * 11 + 10 + drawModeButtonWidth + 5, drawModeButtonHeight / 2 + buttonPad, drawModeButtonWidth, drawModeButtonHeight / 2), "Rect");
        buttonModeCircle.OnReleased += () => currentMode = DrawMode.Circle;
        buttonModeRectangle.OnReleased += () => currentMode = DrawMode.Rectangle;
        buttons.Add(buttonModeCircle);
        buttons.Add(buttonModeRectangle);

        buttonThickness = new Button(this, new Rectangle(buttonModeCircle.X + buttonModeCircle.Width + 4, buttonModeCircle.Y, 48, 16), "Thick: 2");
        buttonThickness.OnReleased += () => {
            // Cycles 1 through 8: 2 becomes 3, and 8 becomes (8 % 8) + 1 = 1.
            lineThickness = (lineThickness % 8) + 1;
            buttonThickness.Text = $"Thick: {lineThickness}";
        };

        buttonTransparency = new Button(this, new Rectangle(buttonModeRectangle.X + buttonModeRectangle.Width + 4, buttonModeRectangle.Y, 48, 16), "100%");
        buttonTransparency.OnReleased += () => {
            // Steps by 0.1 and wraps from 1.0 to 0.1. The 1.01 threshold absorbs float drift,
            // since nine additions from 0.1 may land slightly above or below 1.0, and the label is
            // rounded so 0.3000001 shows 30%.
            currentAlpha += 0.1f;
            if(currentAlpha > 1.01f) currentAlpha = 0.1f;
            buttonTransparency.Text = $"{(int)System.Math.Round(currentAlpha * 100f)}%";
        };
    }

    public override void InnerRender(Rectangle innerDimensions) {
        base.InnerRender(innerDimensions);
        int toolbarHeight = 40;
        // The canvas is the inner area below the fixed 40-pixel toolbar.
        Rectangle canvas = new Rectangle(innerDimensions.X, innerDimensions.Y + toolbarHeight, innerDimensions.Width, innerDimensions.Height - toolbarHeight);
        Draw.Rect(innerDimensions.X, innerDimensions.Y, innerDimensions.Width, toolbarHeight, Color98.LightGray);
        Draw.Rect(canvas, Color98.White);

        Draw.Rect(canvas.X, canvas.Y, canvas.Width - 1, 1, Color.Black);
        Draw.Rect(canvas.X, canvas.Y + canvas.Height - 2, canvas.Width - 1, 1, Color.Black);
        Draw.Rect(canvas.X, canvas.Y, 1, canvas.Height - 1, Color.Black);
        Draw.Rect(canvas.X + canvas.Width - 2, canvas.Y, 1, canvas.Height - 1, Color.Black);

        // Scissor clipping keeps strokes and previews from drawing outside the canvas.
        RasterizerState scissorState = new RasterizerState() { ScissorTestEnable = true };
        GraphicsDevice graphicsDevice = Draw.SpriteBatch.GraphicsDevice;
        Rectangle oldScissor = graphicsDevice.ScissorRectangle;
        graphicsDevice.ScissorRectangle = canvas;

        // The scissor rectangle only takes effect through a batch begun with a scissor-enabled
        // rasterizer state, so the current batch is ended and restarted.
        Draw.SpriteBatch.End();
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, scissorState);

        Point mouseScreen = lobby.Mouse.Position;
        Vector2 mousePos = mouseScreen.ToVector2();
        Vector2 canvasOrigin = new Vector2(canvas.X, canvas.Y);
        // Stored points are canvas-relative so that the drawing follows the window when it moves.
        Vector2 innerMousePos = mousePos - canvasOrigin;

        // Input counts only while this window is selected and the cursor is over the canvas;
        // otherwise both pending states reset, so leaving the canvas cancels a shape and breaks a
        // freehand stroke rather than joining across the gap.
        if (Selected && canvas.Contains(mouseScreen)) {
            if (MInput.Mouse.PressedLeftButton) {
                if (currentMode == DrawMode.Line || currentMode == DrawMode.Circle || currentMode == DrawMode.Rectangle) {
                    lineStart = innerMousePos;
                }
            }

            // Freehand adds one segment from last frame's point to this frame's point, so stroke
            // smoothness depends on frame rate and mouse speed.
            if (MInput.Mouse.CheckLeftButton && currentMode == DrawMode.Free) {
                if (lastMousePos != null) {
                    drawnLines.Add((lastMousePos.Value, innerMousePos, currentColor * currentAlpha, lineThickness));
                }
                lastMousePos = innerMousePos;
            }

            // In Free mode lineStart is null, so release only ends the stroke. Both fields are
            // cleared in every mode.
            if (MInput.Mouse.ReleasedLeftButton) {
                if (lineStart != null) {
                    if (currentMode == DrawMode.Line) {
                        drawnLines.Add((lineStart.Value, innerMousePos, currentColor * currentAlpha, lineThickness));
                    } else if (currentMode == DrawMode.Circle) {
                        // The press point is the centre and the release point sets the radius.
                        AddCircle(lineStart.Value, innerMousePos, currentColor * currentAlpha);
                    } else if (currentMode == DrawMode.Rectangle) {
                        AddRectangle(lineStart.Value, innerMousePos, currentColor * currentAlpha);
                    }
                }
                lineStart = null;
                lastMousePos = null;
            }
        } else {
            lastMousePos = null;
            lineStart = null;
        }

        // The whole drawing is redrawn every frame from the segment list, shifted back to screen
        // space.
        foreach (var line in drawnLines) {
            var from = line.From;
            var to = line.To;
            var color = line.color;
            var thickness = line.thickness;
            Draw.Line(from + canvasOrigin, to + canvasOrigin, color, thickness);
        }
        // The preview needs the button still held over the canvas and uses half the committed
        // opacity. Its geometry repeats AddCircle and AddRectangle, so keep them in step.
        if (lineStart != null && canvas.Contains(mouseScreen) && MInput.Mouse.CheckLeftButton) {
            Vector2 start = lineStart.Value;
            Vector2 end = innerMousePos;
            if (currentMode == DrawMode.Line) {
                Draw.Line(start + canvasOrigin, end + canvasOrigin, currentColor * currentAlpha * 0.5f, lineThickness);
            } else if (currentMode == DrawMode.Circle) {
                float radius = Vector2.Distance(start, end);
                int segments = 32;
                for (int i = 0; i < segments; i++) {
                    float angle1 = MathHelper.TwoPi * i / segments;
                    float angle2 = MathHelper.TwoPi * (i + 1) / segments;
                    Vector2 p1 = start + new Vector2((float)Math.Cos(angle1), (float)Math.Sin(angle1)) * radius;
                    Vector2 p2 = start + new Vector2((float)Math.Cos(angle2), (float)Math.Sin(angle2)) * radius;
                    Draw.Line(p1 + canvasOrigin, p2 + canvasOrigin, currentColor * currentAlpha * 0.5f, lineThickness);
                }
            } else if (currentMode == DrawMode.Rectangle) {
                Vector2 topLeft = new Vector2(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y));
                Vector2 bottomRight = new Vector2(Math.Max(start.X, end.X), Math.Max(start.Y, end.Y));
                Vector2 topRight = new Vector2(bottomRight.X, topLeft.Y);
                Vector2 bottomLeft = new Vector2(topLeft.X, bottomRight.Y);
                Draw.Line(topLeft + canvasOrigin, topRight + canvasOrigin, currentColor * currentAlpha * 0.5f, lineThickness);
                Draw.Line(topRight + canvasOrigin, bottomRight + canvasOrigin, currentColor * currentAlpha * 0.5f, lineThickness);
                Draw.Line(bottomRight + canvasOrigin, bottomLeft + canvasOrigin, currentColor * currentAlpha * 0.5f, lineThickness);
                Draw.Line(bottomLeft + canvasOrigin, topLeft + canvasOrigin, currentColor * currentAlpha * 0.5f, lineThickness);
            }
        }
        // The scissor rectangle is restored and a default batch is started before the buttons are
        // drawn, so toolbar buttons are not clipped to the canvas.
        Draw.SpriteBatch.End();
        graphicsDevice.ScissorRectangle = oldScissor;
        Draw.SpriteBatch.Begin();
        // Each button is placed relative to the toolbar's top-left corner.
        buttonClearDrawing.Render(new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width, toolbarHeight), Side.TopLeft);
        buttonSaveDrawing.Render(new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width, toolbarHeight), Side.TopLeft);
        buttonThickness.Render(new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width, toolbarHeight), Side.TopLeft);
        buttonTransparency.Render(new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width, toolbarHeight), Side.TopLeft);

        foreach (var button in buttons) {
            // Skips clear and save, which were rendered above.
            if (button != buttonClearDrawing && button != buttonSaveDrawing) {
                button.Render(new Rectangle(innerDimensions.X, innerDimensions.Y, innerDimensions.Width, toolbarHeight), Side.TopLeft);
            }
        }
    }

    /// <summary>
    /// Approximates the circle with 32 chords. For example, centre (10,10) and edge (13,14) give
    /// radius 5 and a first point at (15,10); a zero radius adds 32 zero-length segments.
    /// </summary>
    private void AddCircle(Vector2 center, Vector2 edge, Color color) {
        float radius = Vector2.Distance(center, edge);
        int segments = 32;
        for (int i = 0; i < segments; i++) {
            float angle1 = MathHelper.TwoPi * i / segments;
            float angle2 = MathHelper.TwoPi * (i + 1) / segments;
            Vector2 p1 = center + new Vector2((float)Math.Cos(angle1), (float)Math.Sin(angle1)) * radius;
            Vector2 p2 = center + new Vector2((float)Math.Cos(angle2), (float)Math.Sin(angle2)) * radius;
            drawnLines.Add((p1, p2, color, lineThickness));
        }
    }

    private void AddRectangle(Vector2 from, Vector2 to, Color color) {
        // Min/max normalises the corners so any drag direction works: a drag from (50,20) to
        // (10,40) gives topLeft (10,20) and bottomRight (50,40).
        Vector2 topLeft = new Vector2(Math.Min(from.X, to.X), Math.Min(from.Y, to.Y));
        Vector2 bottomRight = new Vector2(Math.Max(from.X, to.X), Math.Max(from.Y, to.Y));
        Vector2 topRight = new Vector2(bottomRight.X, topLeft.Y);
        Vector2 bottomLeft = new Vector2(topLeft.X, bottomRight.Y);
        drawnLines.Add((topLeft, topRight, color, lineThickness));
        drawnLines.Add((topRight, bottomRight, color, lineThickness));
        drawnLines.Add((bottomRight, bottomLeft, color, lineThickness));
        drawnLines.Add((bottomLeft, topLeft, color, lineThickness));
    }
    
    private void SaveCanvasAsPng() {
        // The image size comes from WindowDimensions minus the 40-pixel toolbar. Segments are
        // canvas-local, so the canvas origin maps to the image's top-left and anything beyond the
        // target bounds is cut off.
        int widthSave = WindowDimensions.Width;
        int heightSave = WindowDimensions.Height;
        int toolbarHeight = 40;
        int width = widthSave;
        int height = heightSave - toolbarHeight;
        if (width <= 0 || height <= 0) {
            // A message window opens only while the lobby has 7 or fewer apps; otherwise the
            // method returns silently.
            if (lobby.Apps.Count <= 7) {
                lobby.Apps.Add(new InfoMessage(lobby, null, InfoMessage.MessageType.Error, "Invalid canvas size for saving.", "Berry Paint"));
                lobby.SelectNewApp();
            }
            return;
        }

        RenderTarget2D renderTarget = new RenderTarget2D(Draw.SpriteBatch.GraphicsDevice, width, height);
        GraphicsDevice graphicsDevice = Draw.SpriteBatch.GraphicsDevice;
        graphicsDevice.SetRenderTarget(renderTarget);
        // The white canvas is not redrawn, so untouched pixels in the PNG are transparent.
        graphicsDevice.Clear(Color.Transparent);

        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, RasterizerState.CullNone);

        foreach (var (from, to, color, thickness) in drawnLines) {
            Draw.Line(from, to, color, thickness);
        }
        Draw.SpriteBatch.End();

        // Switches rendering back to the back buffer before the target's pixels are read.
        graphicsDevice.SetRenderTarget(null);

        try {
            // The name has one-second resolution, and FileMode.Create overwrites, so two saves in
            // the same second keep only the last.
            string timestamp = $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
            string folderName = "CrossoverCollab";
            // A relative path, resolved against the process working directory; CreateDirectory
            // does nothing if the folder already exists.
            Directory.CreateDirectory(folderName);
            string fileName = $"berryPaint_{timestamp}.png";
            string filePath = Path.Combine(folderName, fileName);
            
            using (FileStream stream = new FileStream(filePath, FileMode.Create)) {
                renderTarget.SaveAsPng(stream, width, height);
            }
            if(PointsModule.SaveData.Settings_Sounds) Audio.Play("event:/ui/main/savefile_rename_start");
            if (lobby.Apps.Count <= 7) {
                lobby.Apps.Add(new InfoMessage(lobby, null, InfoMessage.MessageType.Info, $"Image saved to:\\nCeleste/{folderName}/\\n{fileName}", "Berry Paint"));
                lobby.SelectNewApp();
            }
        } catch (Exception e) {
            Logger.Warn("CrossoverCollab", $"[BerryPaint] Error saving image: {e}");
            if (lobby.Apps.Count <= 7) {
                lobby.Apps.Add(new InfoMessage(lobby, null, InfoMessage.MessageType.Error, "Failed to save image. Check log.txt for details.", "Berry Paint"));
                lobby.SelectNewApp();
            }
        } finally {
            // Releases the render target on every path once it has been created.
            renderTarget.Dispose();
        }
    }
}
