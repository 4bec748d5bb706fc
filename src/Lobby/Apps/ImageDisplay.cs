/*
 * Shows one image in a fixed-size window, or animates a numbered frame sequence. The constructor
 * splits the trailing digits off the path to get a base name and a zero-padding format, then sizes
 * the window from the first frame. InnerRender advances the frame by elapsed time and draws the
 * frame that GetFramePath builds from that base and format.
 */
using Celeste.Mod.CrossoverCollab.Code.PointsStuff;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.IO;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps;

public class ImageDisplay : LobbyApp {
    string imageBaseName;
    int currentFrame = 0;
    float animationTimer = 0f;

    public string imagePath;
    private int totalFrames = 1;
    private float frameDuration = 0.1f;
    private string frameFormat = "";
    private float scale = 1;

    public ImageDisplay(Lobby lobby, string image = null, int totalFrames = 1, Rectangle? windowDimensions = null) : base(lobby, windowDimensions) {
        WindowTitle = "Image Viewer";
        CanResize = false;

        // Clamped to at least one so the modulo in InnerRender never divides by zero.
        this.totalFrames = Math.Max(1, totalFrames);

        if (!string.IsNullOrEmpty(image)) {
            imagePath = image;
            imageBaseName = ExtractBaseName(image, out frameFormat);

            var firstFrame = Framework.GetTexture(GetFramePath(currentFrame), false);
            // Fits the frame within 524x369 and never enlarges it; a 1048x369 image gives min(1,
            // 0.5, 1) = 0.5.
            scale = System.Math.Min(1f, System.Math.Min(524f / firstFrame.Width, 369f / firstFrame.Height));
            firstFrame.ScaleFix = scale;

            // The window adds 8 pixels of width and 30 of height around the scaled image.
            var w = ((int)(firstFrame.Width * scale)) + 8;
            var h = ((int)(firstFrame.Height * scale)) + 30;

            MinimumSize = new(w, h);
            WindowDimensions = windowDimensions ?? new Rectangle(4, 4, w, h);
        }
        WindowIcon = Framework.GetTexture("icons/imageviewer");
    }

    public override void InnerRender(Rectangle innerDimensions) {
        if (totalFrames > 1) {
            animationTimer += Engine.DeltaTime;
            if (animationTimer >= frameDuration) {
                // Subtracting instead of zeroing keeps the leftover time, so the frame rate stays
                // steady when a render runs late.
                animationTimer -= frameDuration;
                currentFrame = (currentFrame + 1) % totalFrames;
            }
        }

        Draw.Rect(innerDimensions, Calc.HexToColor("fbfbf7"));

        var img = Framework.GetTexture(GetFramePath(currentFrame), false);
        img.ScaleFix = scale;
        img.Draw(new Vector2(innerDimensions.Left + 4, innerDimensions.Top + 4));

        base.InnerRender(innerDimensions);
    }

    private string GetFramePath(int frame) {
        if (totalFrames <= 1 || string.IsNullOrEmpty(frameFormat))
            return imagePath;

        // For example, base "img/anim" with format "D3" and frame 7 gives "img/anim007".
        return imageBaseName + frame.ToString(frameFormat);
    }

    private string ExtractBaseName(string imagePath, out string format) {
        imagePath = imagePath.Replace('\\', '/');

        string fileName = Path.GetFileName(imagePath);
        int i = fileName.Length - 1;
        while (i >= 0 && char.IsDigit(fileName[i])) i--;

        int numberStart = i + 1;
        string numberPart = numberStart < fileName.Length ? fileName.Substring(numberStart) : "";
        string baseName = fileName.Substring(0, numberStart);
        string dir = Path.GetDirectoryName(imagePath);
        string fullBase = (!string.IsNullOrEmpty(dir) ? dir.Replace('\\', '/') + "/" : "") + baseName;

        if (numberPart.Length > 0) {
            format = "D" + numberPart.Length;
            return fullBase;
        }
        else {
            format = "D2";
            return imagePath; // fallback: single-frame name as-is
        }
    }
}
