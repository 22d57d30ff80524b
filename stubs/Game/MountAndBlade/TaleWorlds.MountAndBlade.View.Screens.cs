// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.InputSystem;
using TaleWorlds.ScreenSystem;

namespace TaleWorlds.MountAndBlade.View.Screens
{
    // The screen a mission is shown on; its views add their layers to it.
    public class MissionScreen : ScreenBase
    {
        public MissionScreen(Mission mission)
        {
            Mission = mission;
        }

        public Mission Mission { get; }

        public InputContext Input { get; } = new InputContext();
    }
}
