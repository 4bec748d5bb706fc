/*
 * Turns RRGGBB or RRGGBBAA hex strings into colors, falling back to a given default color.
 */
using System;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.CrossoverCollab;

public class CrossoverCollabUtils {

    /// <summary>
    /// Any other length, a leading '#', or invalid hex digits (whose exception is caught) give
    /// defaultColor; for example, "FF8000" gives (255, 128, 0).
    /// </summary>
    public static Color ParseHexColor(string hex, Color defaultColor) {
        if (string.IsNullOrEmpty(hex)) return defaultColor;
        try {
            if (hex.Length == 6) {
                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                return new Color(r, g, b);
            }
            // FromNonPremultiplied scales RGB by alpha, so "FF000080" gives red 128 with alpha
            // 128.
            if (hex.Length == 8) {
                byte r = Convert.ToByte(hex.Substring(0, 2), 16);
                byte g = Convert.ToByte(hex.Substring(2, 2), 16);
                byte b = Convert.ToByte(hex.Substring(4, 2), 16);
                byte a = Convert.ToByte(hex.Substring(6, 2), 16);
                return Color.FromNonPremultiplied(r, g, b, a);
            }
        } catch {}

        return defaultColor;
    }
}
