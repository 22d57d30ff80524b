// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.AgentOrigins
{
    // Where an agent comes from: a character with no party.
    public class SimpleAgentOrigin : IAgentOriginBase
    {
        public SimpleAgentOrigin(BasicCharacterObject character, int rank = -1, Banner banner = null, UniqueTroopDescriptor uniqueNo = default(UniqueTroopDescriptor))
        {
            Troop = character;
            Banner = banner;
        }

        public BasicCharacterObject Troop { get; }

        public Banner Banner { get; }
    }

    // Where an agent comes from: a troop of a party.
    public class PartyAgentOrigin : IAgentOriginBase
    {
        public PartyAgentOrigin(PartyBase party, CharacterObject character, int rank = -1, UniqueTroopDescriptor uniqueNo = default(UniqueTroopDescriptor), bool alwaysWounded = false)
        {
            Party = party;
            Troop = character;
        }

        public PartyBase Party { get; }

        public BasicCharacterObject Troop { get; }
    }
}
