// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class MenuCallbackArgs
    {
    }

    public class GameMenu
    {
    }

    public class GameMenuOption
    {
    }
}
