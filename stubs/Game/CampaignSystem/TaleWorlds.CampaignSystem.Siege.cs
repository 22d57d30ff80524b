// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem.Siege
{
    // A settlement under siege and the camp of its besiegers.
    public class SiegeEvent
    {
        public SiegeEvent(Settlement besiegedSettlement, MobileParty besiegerLeader)
        {
            BesiegedSettlement = besiegedSettlement;
            BesiegerCamp = new BesiegerCamp(besiegerLeader);
        }

        public Settlement BesiegedSettlement { get; }

        public BesiegerCamp BesiegerCamp { get; }
    }

    public class BesiegerCamp
    {
        public BesiegerCamp(MobileParty leaderParty)
        {
            LeaderParty = leaderParty;
        }

        public MobileParty LeaderParty { get; }
    }
}
