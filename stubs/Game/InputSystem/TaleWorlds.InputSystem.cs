// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
    public enum InputKey
    {
    }

    public static class Input
    {
    }
}
