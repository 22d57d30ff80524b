// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
    public enum InputKey
    {
        B,
        F,
        H,
        K,
        L,
        P,
        T,
        Tab,
        LeftShift,
        LeftControl,
        RightControl,
        LeftAlt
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
