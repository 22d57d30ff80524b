// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.Settlements.Workshops
{
    public class Workshop
    {
        public Workshop(Settlement settlement, Hero owner)
        {
            Settlement = settlement;
            Owner = owner;
        }

        public Settlement Settlement { get; }

        public Hero Owner { get; set; }
    }
}
