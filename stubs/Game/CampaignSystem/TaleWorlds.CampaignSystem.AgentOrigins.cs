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
            Rank = rank;
            Banner = banner;
            UniqueNo = uniqueNo;
        }

        public BasicCharacterObject Troop { get; }

        public int Rank { get; }

        public Banner Banner { get; }

        public UniqueTroopDescriptor UniqueNo { get; }
    }

    // Where an agent comes from: a troop of a party.
    public class PartyAgentOrigin : IAgentOriginBase
    {
        public PartyAgentOrigin(PartyBase party, CharacterObject character, int rank = -1, UniqueTroopDescriptor uniqueNo = default(UniqueTroopDescriptor), bool alwaysWounded = false)
        {
            Party = party;
            Troop = character;
            Rank = rank;
            UniqueNo = uniqueNo;
            AlwaysWounded = alwaysWounded;
        }

        public PartyBase Party { get; }

        public BasicCharacterObject Troop { get; }

        public int Rank { get; }

        public UniqueTroopDescriptor UniqueNo { get; }

        public bool AlwaysWounded { get; }
    }
}
