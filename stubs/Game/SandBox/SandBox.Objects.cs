// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.MountAndBlade;

namespace SandBox.Objects
{
    // A band's stage: its standing points are the play-music points.
    public class MusicianGroup : UsableMachine
    {
    }
}
