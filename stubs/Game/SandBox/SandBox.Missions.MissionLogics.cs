// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace SandBox.Missions.MissionLogics
{
    public class AreaMarker
    {
    }

    public class MissionFightHandler
    {
    }

    public class MissionAgentHandler
    {
    }
}
