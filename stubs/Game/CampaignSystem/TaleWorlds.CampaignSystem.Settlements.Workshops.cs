// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Settlements.Workshops
{
    public class Workshop
    {
        public Workshop(Settlement settlement, TextObject name, Hero owner)
        {
            Settlement = settlement;
            Name = name;
            Owner = owner;
        }

        public Settlement Settlement { get; }

        public TextObject Name { get; }

        public Hero Owner { get; set; }
    }
}
