// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.ScreenSystem;

namespace SandBox.View.Map
{
    // The campaign map's screen.
    public class MapScreen : ScreenBase
    {
    }
}
