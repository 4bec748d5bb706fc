// Stand-in for Monocle's MInput (Celeste's engine): keyboard and mouse state read from MonoGame once a frame.
// Tests feed input instead: set MInput.ReadFromDevice = false, then assign MInput.Keyboard.PreviousState/CurrentState
// and MInput.Mouse.PreviousState/CurrentState (MonoGame KeyboardState/MouseState) before Engine.Step; Update then
// leaves them as set. MInput.Mouse.Position is in the game's 1920x1080 space (the window scaled by Engine.ScreenMatrix).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Monocle;

public static partial class MInput
{
    public static bool ReadFromDevice = true;
    public static KeyboardData Keyboard { get; } = new KeyboardData();
    public static MouseData Mouse { get; } = new MouseData();

    public static void Update()
    {
        if (ReadFromDevice)
        {
            Keyboard.PreviousState = Keyboard.CurrentState;
            Keyboard.CurrentState = Microsoft.Xna.Framework.Input.Keyboard.GetState();
            Mouse.PreviousState = Mouse.CurrentState;
            Mouse.CurrentState = Microsoft.Xna.Framework.Input.Mouse.GetState();
        }
        // the platform's text input types Ctrl+V as the paste character (MonoGame's window sends no character for it)
        if ((Keyboard.Check(Keys.LeftControl) || Keyboard.Check(Keys.RightControl)) && Keyboard.Pressed(Keys.V))
            Celeste.Mod.TextInput.ReceiveChar((char)22);
        VirtualButton.UpdateAll();
    }

    public partial class KeyboardData
    {
        public KeyboardState PreviousState;
        public KeyboardState CurrentState;

        public bool Check(Keys key) => CurrentState.IsKeyDown(key);
        public bool Pressed(Keys key) => CurrentState.IsKeyDown(key) && !PreviousState.IsKeyDown(key);
    }

    public partial class MouseData
    {
        public MouseState PreviousState;
        public MouseState CurrentState;

        public bool CheckLeftButton => CurrentState.LeftButton == ButtonState.Pressed;
        public bool PressedLeftButton => CheckLeftButton && PreviousState.LeftButton == ButtonState.Released;
        public bool ReleasedLeftButton => !CheckLeftButton && PreviousState.LeftButton == ButtonState.Pressed;
        public bool CheckRightButton => CurrentState.RightButton == ButtonState.Pressed;
        public bool PressedRightButton => CheckRightButton && PreviousState.RightButton == ButtonState.Released;
        public bool ReleasedRightButton => !CheckRightButton && PreviousState.RightButton == ButtonState.Pressed;
        public int WheelDelta => CurrentState.ScrollWheelValue - PreviousState.ScrollWheelValue;

        public Vector2 Position =>
            Vector2.Transform(new Vector2(CurrentState.X, CurrentState.Y), Matrix.Invert(Engine.ScreenMatrix));
    }
}
