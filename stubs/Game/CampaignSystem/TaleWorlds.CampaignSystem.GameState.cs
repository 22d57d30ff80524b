// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.GameState
{
    public class MapState
    {
    }
}
