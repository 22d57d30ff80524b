// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.MountAndBlade.View.MissionViews
{
    public abstract class MissionView
    {
    }
}
