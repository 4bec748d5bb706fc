// Stand-in for Monocle's VirtualButton and VirtualJoystick (Celeste's engine): a button made of keyboard keys, with
// press buffering, consuming and key repeat (when set), and a direction made of four keys; both read from MInput.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Monocle;

public partial class VirtualButton
{
    private static readonly List<VirtualButton> all = new();

    public readonly List<Keys> Keys = new();
    public float BufferTime;
    public float RepeatFirst; // no repeat unless set (Celeste sets it on the menu directions)
    public float RepeatMulti = 0.1f;
    public bool Repeating { get; private set; }
    private float bufferCounter;
    private float repeatCounter;
    private bool consumed;

    public VirtualButton(float bufferTime, params Keys[] keys)
    {
        BufferTime = bufferTime;
        Keys.AddRange(keys);
        all.Add(this);
    }

    public VirtualButton(params Keys[] keys) : this(0f, keys) { }

    public bool Check => Keys.Any(MInput.Keyboard.Check);
    private bool RawPressed => Keys.Any(MInput.Keyboard.Pressed);
    public bool Pressed => !consumed && (bufferCounter > 0f || Repeating || RawPressed);

    public void ConsumePress()
    {
        bufferCounter = 0f;
        consumed = true;
    }

    public void Deregister() => all.Remove(this);

    internal static void UpdateAll()
    {
        foreach (VirtualButton button in all.ToArray())
            button.Update();
    }

    private void Update()
    {
        consumed = false;
        bufferCounter -= Engine.DeltaTime;
        Repeating = false;
        if (RawPressed)
        {
            bufferCounter = BufferTime;
            repeatCounter = RepeatFirst;
        }
        else if (Check && RepeatFirst > 0f)
        {
            repeatCounter -= Engine.DeltaTime;
            if (repeatCounter <= 0f)
            {
                Repeating = true;
                repeatCounter = RepeatMulti;
            }
        }
    }
}

public partial class VirtualJoystick
{
    public Keys Up, Down, Left, Right;

    public VirtualJoystick(Keys up, Keys down, Keys left, Keys right)
    {
        Up = up;
        Down = down;
        Left = left;
        Right = right;
    }

    /// <summary>Each axis -1, 0 or 1 from the held keys (both of a pair held count as 0).</summary>
    public Vector2 Value => new Vector2(Axis(Left, Right), Axis(Up, Down));

    private static float Axis(Keys negative, Keys positive) =>
        (MInput.Keyboard.Check(positive) ? 1f : 0f) - (MInput.Keyboard.Check(negative) ? 1f : 0f);

    public void Deregister() { }
}
