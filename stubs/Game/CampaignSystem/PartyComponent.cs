// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    // What kind of party a mobile party is (bandits, caravan, lord's party...).
    public abstract class PartyComponent
    {
        public MobileParty MobileParty { get; private set; }

        public PartyBase Party => MobileParty?.Party;

        public virtual Hero PartyOwner => null;

        public virtual Settlement HomeSettlement => null;

        public virtual TextObject Name => new TextObject(MobileParty?.StringId ?? "");

        internal void Attach(MobileParty party)
        {
            MobileParty = party;
        }
    }
}
