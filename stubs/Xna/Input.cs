// Stand-in for Microsoft XNA Framework 3.1: input. The keyboard is the keys held down in the program's windows;
// the game pad is one that is not connected.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    // The Windows virtual-key codes, as Windows Forms' KeyCode.
    public enum Keys
    {
        Back = 8, Enter = 13, Escape = 27, Space = 32,
        Left = 37, Up = 38, Right = 39, Down = 40, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163,
        OemMinus = 189, OemPeriod = 190, Zoom = 251
    }

    public struct KeyboardState
    {
        private readonly HashSet<Keys> keys;

        internal KeyboardState(HashSet<Keys> keys) { this.keys = keys; }

        /// <summary>
        /// A default KeyboardState has no key set, so these throw NullReferenceException, where
        /// XNA's default reports every key up.
        /// </summary>
        public bool IsKeyDown(Keys key) { return keys.Contains(key); }
        public bool IsKeyUp(Keys key) { return !keys.Contains(key); }
    }

    public static class Keyboard
    {
        private static readonly HashSet<Keys> held = new HashSet<Keys>();

        public static KeyboardState GetState()
        {
            lock (held) return new KeyboardState(new HashSet<Keys>(held));
        }

        // Windows Forms names Shift and Control without their side; XNA asks for a side.
        internal static void SetKey(System.Windows.Forms.Keys keyCode, bool bDown)
        {
            Keys key = (Keys)(int)keyCode;
            // Either Shift is held as LeftShift and either Control as LeftControl, so RightShift
            // and RightControl are never down, unlike XNA.
            if (keyCode == System.Windows.Forms.Keys.ShiftKey) key = Keys.LeftShift;
            if (keyCode == System.Windows.Forms.Keys.ControlKey) key = Keys.LeftControl;
            lock (held)
            {
                if (bDown) held.Add(key); else held.Remove(key);
            }
        }

        internal static void ReleaseAll()
        {
            lock (held) held.Clear();
        }
    }

    public enum ButtonState { Released, Pressed }

    public struct GamePadButtons
    {
        public ButtonState A { get { return ButtonState.Released; } }
        public ButtonState B { get { return ButtonState.Released; } }
        public ButtonState X { get { return ButtonState.Released; } }
        public ButtonState Y { get { return ButtonState.Released; } }
        public ButtonState Start { get { return ButtonState.Released; } }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get { return ButtonState.Released; } }
        public ButtonState Down { get { return ButtonState.Released; } }
        public ButtonState Left { get { return ButtonState.Released; } }
        public ButtonState Right { get { return ButtonState.Released; } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return Vector2.Zero; } }
    }

    public struct GamePadTriggers
    {
        public float Left { get { return 0f; } }
        public float Right { get { return 0f; } }
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadDPad DPad { get { return new GamePadDPad(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(); } }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
    }
}
