// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.ScreenSystem
{
    public abstract class ScreenBase
    {
    }

    public class ScreenLayer
    {
    }

    public static class ScreenManager
    {
    }
}
