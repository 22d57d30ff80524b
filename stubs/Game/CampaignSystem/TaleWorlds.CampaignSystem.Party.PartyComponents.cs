// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Party.PartyComponents
{
    public class BanditPartyComponent : PartyComponent
    {
        private BanditPartyComponent(Clan clan, Settlement relatedSettlement, bool isBossParty)
        {
            Clan = clan;
            RelatedSettlement = relatedSettlement;
            IsBossParty = isBossParty;
        }

        public Clan Clan { get; }

        public Settlement RelatedSettlement { get; }

        public Hideout Hideout => RelatedSettlement?.Hideout;

        public bool IsBossParty { get; }

        public override Settlement HomeSettlement => RelatedSettlement;

        public override TextObject Name => Clan?.Name ?? base.Name;

        public static MobileParty CreateBanditParty(string stringId, Clan clan, Hideout hideout, bool isBossParty)
        {
            return Create(stringId, clan, hideout?.Settlement, isBossParty);
        }

        public static MobileParty CreateLooterParty(string stringId, Clan clan, Settlement relatedSettlement, bool isBossParty)
        {
            return Create(stringId, clan, relatedSettlement, isBossParty);
        }

        private static MobileParty Create(string stringId, Clan clan, Settlement relatedSettlement, bool isBossParty)
        {
            MobileParty party = MobileParty.CreateParty(stringId, new BanditPartyComponent(clan, relatedSettlement, isBossParty));
            party.ActualClan = clan;
            if (relatedSettlement != null)
            {
                party.Position2D = relatedSettlement.GatePosition;
            }
            return party;
        }
    }

    public class CaravanPartyComponent : PartyComponent
    {
        private CaravanPartyComponent(Settlement settlement, Hero owner, Hero leader)
        {
            Settlement = settlement;
            Owner = owner;
            Leader = leader;
        }

        public Settlement Settlement { get; }

        public Hero Owner { get; }

        public Hero Leader { get; }

        public override Hero PartyOwner => Owner;

        public override Settlement HomeSettlement => Settlement;

        public override TextObject Name => new TextObject("Caravan of {OWNER}").SetTextVariable("OWNER", Owner.Name);

        /// <summary>
        /// In this stub, isInitialSpawn and isElite are ignored. The crew is only the leader (or
        /// the culture's caravan master) plus troopToBeGiven basic troops. In the game, the crew
        /// comes from the culture's caravan party template, and isElite picks the elite one.
        /// </summary>
        public static MobileParty CreateCaravanParty(Hero caravanOwner, Settlement spawnSettlement, bool isInitialSpawn = false, Hero caravanLeader = null, ItemRoster caravanItems = null, int troopToBeGiven = 0, bool isElite = false)
        {
            MobileParty party = MobileParty.CreateParty("caravan_" + caravanOwner.StringId + "_" + MobileParty.All.Count, new CaravanPartyComponent(spawnSettlement, caravanOwner, caravanLeader));
            party.ActualClan = caravanOwner.Clan;
            party.Position2D = spawnSettlement.GatePosition;
            if (caravanLeader != null)
            {
                party.MemberRoster.AddToCounts(caravanLeader.CharacterObject, 1);
            }
            else
            {
                party.MemberRoster.AddToCounts(caravanOwner.Culture.CaravanMaster, 1);
            }
            party.MemberRoster.AddToCounts(caravanOwner.Culture.BasicTroop, troopToBeGiven);
            if (caravanItems != null)
            {
                foreach (var element in caravanItems)
                {
                    party.ItemRoster.AddToCounts(element.EquipmentElement, element.Amount);
                }
            }
            return party;
        }
    }

    // A party that fights for a clan (a lord's party).
    public class WarPartyComponent : PartyComponent
    {
        public WarPartyComponent(Clan clan, Hero partyOwner)
        {
            Clan = clan;
            Owner = partyOwner;
        }

        public Clan Clan { get; }

        public Hero Owner { get; }

        public override Hero PartyOwner => Owner;

        public override Settlement HomeSettlement => Owner?.HomeSettlement;

        public override TextObject Name => Owner != null ? new TextObject("{LEADER}'s Party").SetTextVariable("LEADER", Owner.Name) : base.Name;
    }

    public class VillagerPartyComponent : PartyComponent
    {
        public VillagerPartyComponent(Village village)
        {
            Village = village;
        }

        public Village Village { get; }

        public override Settlement HomeSettlement => Village.Settlement;

        public override TextObject Name => new TextObject("Villagers of {VILLAGE}").SetTextVariable("VILLAGE", Village.Name);
    }
}
