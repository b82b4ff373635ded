// Stand-in for XNA 3.1's input (GamePad, Keyboard, Mouse). Pads are driven by the input lines
// that InputLines plays (pad 1 starts connected, the others not); thumbstick and trigger
// "buttons" move that stick or trigger fully. The keyboard has no keys down; the mouse keeps the
// position Mouse.SetPosition set and has no buttons.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Each GetState call rebuilds a pad's state from the shared connected and held arrays, so a
    /// read shows the last frame InputLines played. A disconnected pad reports no buttons, and
    /// IsButtonDown needs every bit of a combined flag, so A|B is down only when both are held.
    /// </summary>
    public enum ButtonState { Released, Pressed }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8,
        Start = 16, Back = 32, LeftStick = 64, RightStick = 128,
        LeftShoulder = 256, RightShoulder = 512,
        A = 4096, B = 8192, X = 16384, Y = 32768,
        LeftThumbstickLeft = 2097152, RightTrigger = 4194304, LeftTrigger = 8388608,
        RightThumbstickUp = 16777216, RightThumbstickDown = 33554432,
        RightThumbstickRight = 67108864, RightThumbstickLeft = 134217728,
        LeftThumbstickUp = 268435456, LeftThumbstickDown = 536870912, LeftThumbstickRight = 1073741824
    }

    /// <summary>
    /// Only these keys exist; XNA's Keys enum covers the full keyboard.
    /// </summary>
    public enum Keys
    {
        Tab = 9, Enter = 13, Escape = 27, Space = 32,
        Left = 37, Up = 38, Right = 39, Down = 40,
        A = 65, C = 67, D = 68, E = 69, F = 70, S = 83, W = 87, X = 88, Y = 89,
        LeftShift = 160
    }

    public struct GamePadButtons
    {
        readonly Buttons held;
        internal GamePadButtons(Buttons held) { this.held = held; }
        ButtonState Of(Buttons b) { return (held & b) != 0 ? ButtonState.Pressed : ButtonState.Released; }
        public ButtonState Start { get { return Of(Buttons.Start); } }
        public ButtonState LeftStick { get { return Of(Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Of(Buttons.RightStick); } }
        public ButtonState LeftShoulder { get { return Of(Buttons.LeftShoulder); } }
    }

    public struct GamePadThumbSticks
    {
        internal GamePadThumbSticks(Vector2 left, Vector2 right) { Left = left; Right = right; }
        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        internal GamePadTriggers(float left, float right) { Left = left; Right = right; }
        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadState
    {
        readonly Buttons held;
        readonly bool connected;
        internal GamePadState(bool connected, Buttons held) { this.connected = connected; this.held = connected ? held : 0; }

        public bool IsConnected { get { return connected; } }
        public bool IsButtonDown(Buttons button) { return (held & button) == button; }
        public bool IsButtonUp(Buttons button) { return !IsButtonDown(button); }
        public GamePadButtons Buttons { get { return new GamePadButtons(held); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(Axis(Input.Buttons.LeftTrigger), Axis(Input.Buttons.RightTrigger)); } }

        public GamePadThumbSticks ThumbSticks
        {
            get
            {
                return new GamePadThumbSticks(
                    new Vector2(Axis(Input.Buttons.LeftThumbstickRight) - Axis(Input.Buttons.LeftThumbstickLeft),
                                Axis(Input.Buttons.LeftThumbstickUp) - Axis(Input.Buttons.LeftThumbstickDown)),
                    new Vector2(Axis(Input.Buttons.RightThumbstickRight) - Axis(Input.Buttons.RightThumbstickLeft),
                                Axis(Input.Buttons.RightThumbstickUp) - Axis(Input.Buttons.RightThumbstickDown)));
            }
        }

        float Axis(Buttons b) { return (held & b) != 0 ? 1f : 0f; }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            int i = (int)playerIndex;
            // As on the console, a pad number that no controller has reads as disconnected.
            if (i < 0 || i > 3) return new GamePadState();
            return new GamePadState(InputLines.connected[i], InputLines.held[i]);
        }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return InputLines.connected[(int)playerIndex];
        }
    }

    public struct KeyboardState
    {
        public bool IsKeyDown(Keys key) { return false; }
        public bool IsKeyUp(Keys key) { return true; }
    }

    public static class Keyboard
    {
        public static KeyboardState GetState() { return new KeyboardState(); }
    }

    public struct MouseState
    {
        internal MouseState(int x, int y) { X = x; Y = y; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public ButtonState LeftButton { get { return ButtonState.Released; } }
    }

    public static class Mouse
    {
        static int x, y;
        public static MouseState GetState() { return new MouseState(x, y); }
        public static void SetPosition(int x, int y) { Mouse.x = x; Mouse.y = y; }
        internal static void Reset() { x = y = 0; }
    }
}
