// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
    // The keyboard's keys.
    public enum InputKey
    {
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Escape, Enter, Space, BackSpace, Tab, CapsLock, Insert, Delete, Home, End, PageUp, PageDown, Up, Down, Left, Right, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Minus, Equals, OpenBraces, CloseBraces, SemiColon, Apostrophe, Tilde, BackSlash, Comma, Period, Slash
    }

    // Keys pressed by a typed command: they are pressed and down for one tick, then released
    // for the next tick.
    public static class Input
    {
        private static readonly HashSet<InputKey> _pressed = new HashSet<InputKey>();
        private static readonly HashSet<InputKey> _released = new HashSet<InputKey>();

        public static void PressKeys(IEnumerable<InputKey> keys)
        {
            _pressed.UnionWith(keys);
        }

        // Called by the host after each tick.
        public static void EndTick()
        {
            _released.Clear();
            _released.UnionWith(_pressed);
            _pressed.Clear();
        }

        public static bool IsKeyPressed(InputKey key)
        {
            return _pressed.Contains(key);
        }

        public static bool IsKeyDown(InputKey key)
        {
            return _pressed.Contains(key);
        }

        public static bool IsKeyReleased(InputKey key)
        {
            return _released.Contains(key);
        }
    }

    // A screen's or view's input: reads the same keys as Input.
    public class InputContext
    {
        public bool IsKeyPressed(InputKey key)
        {
            return Input.IsKeyPressed(key);
        }

        public bool IsKeyDown(InputKey key)
        {
            return Input.IsKeyDown(key);
        }

        public bool IsKeyReleased(InputKey key)
        {
            return Input.IsKeyReleased(key);
        }
    }
}
