// Stand-in for Celeste's Input: the game's virtual buttons and joysticks on default keyboard keys, and rumble
// (no controller here, so rumble does nothing).
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste;

public enum RumbleStrength
{
    Medium
}

public enum RumbleLength
{
    Medium
}

public static partial class Input
{
    public static VirtualButton MenuConfirm, MenuCancel, MenuUp, MenuDown, MenuLeft, MenuRight;
    public static VirtualButton Jump, Dash, Talk, Pause, ESC;
    public static VirtualJoystick Aim, Feather;

    static Input() => Initialize();

    /// <summary>(Re)makes every button on its keys: confirm Enter/C, cancel Escape/X, arrows, Jump C, Dash X, Talk X,
    /// Pause P, ESC Escape; Aim and Feather on the arrows. Only the menu directions repeat while held.</summary>
    public static void Initialize()
    {
        foreach (VirtualButton button in new[] { MenuConfirm, MenuCancel, MenuUp, MenuDown, MenuLeft, MenuRight, Jump, Dash, Talk, Pause, ESC })
            button?.Deregister();
        Aim?.Deregister();
        Feather?.Deregister();
        MenuConfirm = new VirtualButton(Keys.Enter, Keys.C);
        MenuCancel = new VirtualButton(Keys.Escape, Keys.X);
        MenuUp = new VirtualButton(Keys.Up);
        MenuDown = new VirtualButton(Keys.Down);
        MenuLeft = new VirtualButton(Keys.Left);
        MenuRight = new VirtualButton(Keys.Right);
        Jump = new VirtualButton(Keys.C);
        Dash = new VirtualButton(Keys.X);
        Talk = new VirtualButton(Keys.X);
        Pause = new VirtualButton(Keys.P);
        ESC = new VirtualButton(Keys.Escape);
        foreach (VirtualButton direction in new[] { MenuUp, MenuDown, MenuLeft, MenuRight })
            direction.RepeatFirst = 0.4f;
        Aim = new VirtualJoystick(Keys.Up, Keys.Down, Keys.Left, Keys.Right);
        Feather = new VirtualJoystick(Keys.Up, Keys.Down, Keys.Left, Keys.Right);
    }

    /// <summary>
    /// Does nothing in this stub, unlike Celeste's Input.Rumble, which makes the controller
    /// vibrate.
    /// </summary>
    public static void Rumble(RumbleStrength strength, RumbleLength length) { }
}
