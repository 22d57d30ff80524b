// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Workshops;

namespace TaleWorlds.CampaignSystem.Actions
{
    public enum EndCaptivityDetail
    {
        Ransom,
        ReleasedAfterPeace,
        ReleasedAfterBattle,
        ReleasedAfterEscape,
        ReleasedByChoice,
        Death
    }

    public static class GiveGoldAction
    {
        // A null giver or recipient stands for the world outside the heroes (no one pays or no one gets).
        public static void ApplyBetweenCharacters(Hero giverHero, Hero recipientHero, int amount, bool disableNotification = false)
        {
            if (giverHero != null)
            {
                amount = Math.Min(amount, giverHero.Gold);
                giverHero.ChangeHeroGold(-amount);
            }
            if (recipientHero != null)
            {
                recipientHero.ChangeHeroGold(amount);
            }
        }

        // Settlement treasuries are not kept: the recipient gets the gold.
        public static void ApplyForSettlementToCharacter(Settlement giverSettlement, Hero recipientHero, int amount, bool disableNotification = false)
        {
            if (recipientHero != null)
            {
                recipientHero.ChangeHeroGold(amount);
            }
        }
    }

    public static class ChangeRelationAction
    {
        public enum ChangeRelationDetail
        {
            Default,
            Emissary
        }

        public static void ApplyPlayerRelation(Hero gainedRelationWith, int relation, bool affectRelatives = true, bool showQuickNotification = true)
        {
            ApplyRelationChangeBetweenHeroes(Hero.MainHero, gainedRelationWith, relation, showQuickNotification);
        }

        private static void ApplyRelationChangeBetweenHeroes(Hero hero, Hero gainedRelationWith, int relationChange, bool showQuickNotification = true)
        {
            if (hero == null || gainedRelationWith == null || hero == gainedRelationWith || relationChange == 0)
            {
                return;
            }
            CharacterRelationManager.SetHeroRelation(hero, gainedRelationWith, hero.GetRelation(gainedRelationWith) + relationChange);
            CampaignEventDispatcher.Instance.OnHeroRelationChanged(hero, gainedRelationWith, relationChange, showQuickNotification, ChangeRelationDetail.Default, hero, gainedRelationWith);
        }
    }

    public static class ChangeCrimeRatingAction
    {
        public static void Apply(IFaction faction, float deltaCrimeRating, bool showNotification = true)
        {
            if (faction == null)
            {
                return;
            }
            faction.MainHeroCrimeRating = Math.Max(0f, faction.MainHeroCrimeRating + deltaCrimeRating);
        }
    }

    public static class KillCharacterAction
    {
        public enum KillCharacterActionDetail
        {
            None,
            Murdered,
            DiedInLabor,
            DiedOfOldAge,
            DiedInBattle,
            WoundedInBattle,
            Executed,
            Lost
        }

        public static void ApplyByMurder(Hero victim, Hero killer = null, bool showNotification = true)
        {
            Apply(victim, killer, KillCharacterActionDetail.Murdered, showNotification);
        }

        // The host's own path: a hero whose agent fell in a mission and did not survive.
        internal static void ApplyByBattle(Hero victim, Hero killer = null, bool showNotification = true)
        {
            Apply(victim, killer, KillCharacterActionDetail.DiedInBattle, showNotification);
        }

        // The hero dies: leaves its party or prison, and listeners of HeroKilledEvent are told.
        private static void Apply(Hero victim, Hero killer, KillCharacterActionDetail detail, bool showNotification)
        {
            if (victim == null || !victim.IsAlive)
            {
                return;
            }
            // This stub handles only the rosters, the staying settlement, the state and one event.
            // The game's action also settles what the death leaves behind, such as choosing a new
            // leader when the victim led a clan.
            MobileParty party = victim.PartyBelongedTo;
            if (party != null)
            {
                party.MemberRoster.RemoveTroop(victim.CharacterObject);
            }
            PartyBase prison = victim.PartyBelongedToAsPrisoner;
            if (prison != null)
            {
                prison.PrisonRoster.RemoveTroop(victim.CharacterObject);
            }
            victim.StayingInSettlement = null;
            victim.ChangeState(Hero.CharacterStates.Dead);
            CampaignEventDispatcher.Instance.OnHeroKilled(victim, killer, detail, showNotification);
        }
    }

    public static class DeclareWarAction
    {
        public enum DeclareWarDetail
        {
            Default,
            CausedByPlayerHostility,
            CausedByKingdomDecision
        }

        public static void ApplyByPlayerHostility(IFaction faction1, IFaction faction2)
        {
            Apply(faction1, faction2, DeclareWarDetail.CausedByPlayerHostility);
        }

        private static void Apply(IFaction faction1, IFaction faction2, DeclareWarDetail detail)
        {
            if (faction1 == null || faction2 == null || faction1 == faction2 || FactionManager.IsAtWarAgainstFaction(faction1, faction2))
            {
                return;
            }
            FactionManager.DeclareWar(faction1, faction2);
            CampaignEventDispatcher.Instance.OnWarDeclared(faction1, faction2, detail);
        }
    }

    public static class MakePeaceAction
    {
        public static void Apply(IFaction faction1, IFaction faction2, int dailyTributeFrom1To2 = 0)
        {
            if (faction1 == null || faction2 == null || faction1 == faction2)
            {
                return;
            }
            // The tribute argument is ignored and no event is raised in this stub. The game's
            // peace action records the daily tribute between the two factions and tells listeners
            // that peace was made.
            FactionManager.SetNeutral(faction1, faction2);
        }
    }

    public static class ChangeKingdomAction
    {
        public static void ApplyByLeaveKingdom(Clan clan, bool showNotification = true)
        {
            // Both leave paths here only clear the kingdom and the mercenary flag, with the same
            // body. In the game, leaving a kingdom also raises the clan-changed-kingdom event for
            // listeners.
            clan.Kingdom = null;
            clan.IsUnderMercenaryService = false;
        }

        public static void ApplyByLeaveKingdomAsMercenary(Clan clan, bool showNotification = true)
        {
            clan.Kingdom = null;
            clan.IsUnderMercenaryService = false;
        }

    }

    public static class AddHeroToPartyAction
    {
        public static void Apply(Hero hero, MobileParty party, bool showNotification = true)
        {
            MobileParty oldParty = hero.PartyBelongedTo;
            if (oldParty == party)
            {
                return;
            }
            if (oldParty != null)
            {
                oldParty.MemberRoster.RemoveTroop(hero.CharacterObject);
            }
            hero.StayingInSettlement = null;
            party.MemberRoster.AddToCounts(hero.CharacterObject, 1);
        }
    }

    public static class DestroyPartyAction
    {
        public static void Apply(PartyBase destroyerParty, MobileParty destroyedParty)
        {
            CampaignEventDispatcher.Instance.OnMobilePartyDestroyed(destroyedParty, destroyerParty);
            destroyedParty.RemoveParty();
        }
    }

    public static class TakePrisonerAction
    {
        public static void Apply(PartyBase capturerParty, Hero prisonerCharacter)
        {
            // The player's own party stays as it is while the player is held.
            MobileParty oldParty = prisonerCharacter.PartyBelongedTo;
            if (oldParty != null && prisonerCharacter != Hero.MainHero)
            {
                oldParty.MemberRoster.RemoveTroop(prisonerCharacter.CharacterObject);
            }
            prisonerCharacter.StayingInSettlement = null;
            capturerParty.PrisonRoster.AddToCounts(prisonerCharacter.CharacterObject, 1);
            prisonerCharacter.ChangeState(Hero.CharacterStates.Prisoner);
            if (prisonerCharacter == Hero.MainHero)
            {
                PlayerCaptivity.StartCaptivity(capturerParty);
            }
            CampaignEventDispatcher.Instance.OnHeroPrisonerTaken(capturerParty, prisonerCharacter);
        }
    }

    public static class TransferPrisonerAction
    {
        public static void Apply(CharacterObject prisonerTroop, PartyBase prisonerOwnerParty, PartyBase newParty)
        {
            prisonerOwnerParty.PrisonRoster.RemoveTroop(prisonerTroop);
            newParty.PrisonRoster.AddToCounts(prisonerTroop, 1);
        }
    }

    public static class EndCaptivityAction
    {
        public static void ApplyByEscape(Hero character, Hero facilitator = null)
        {
            Apply(character, EndCaptivityDetail.ReleasedAfterEscape);
        }

        public static void ApplyByPeace(Hero character, Hero facilitator = null)
        {
            Apply(character, EndCaptivityDetail.ReleasedAfterPeace);
        }

        public static void ApplyByReleasedAfterBattle(Hero character)
        {
            Apply(character, EndCaptivityDetail.ReleasedAfterBattle);
        }

        public static void ApplyByReleasedByChoice(Hero character, Hero facilitator = null)
        {
            Apply(character, EndCaptivityDetail.ReleasedByChoice);
        }

        // The prisoner leaves the prison roster and is free again.
        private static void Apply(Hero prisoner, EndCaptivityDetail detail)
        {
            PartyBase captor = prisoner.PartyBelongedToAsPrisoner;
            if (prisoner == Hero.MainHero && captor == null)
            {
                captor = PlayerCaptivity.CaptorParty;
            }
            if (captor != null)
            {
                captor.PrisonRoster.RemoveTroop(prisoner.CharacterObject);
            }
            if (prisoner == Hero.MainHero)
            {
                PlayerCaptivity.EndCaptivity();
            }
            prisoner.ChangeState(detail == EndCaptivityDetail.ReleasedAfterEscape && prisoner != Hero.MainHero ? Hero.CharacterStates.Fugitive : Hero.CharacterStates.Active);
            CampaignEventDispatcher.Instance.OnHeroPrisonerReleased(prisoner, captor, captor == null ? null : captor.MapFaction, detail);
        }
    }

    public static class EnterSettlementAction
    {
        public static void ApplyForParty(MobileParty mobileParty, Settlement settlement)
        {
            mobileParty.CurrentSettlement = settlement;
            CampaignEventDispatcher.Instance.OnSettlementEntered(mobileParty, settlement, mobileParty.LeaderHero);
        }

        public static void ApplyForCharacterOnly(Hero hero, Settlement settlement)
        {
            hero.StayingInSettlement = settlement;
            CampaignEventDispatcher.Instance.OnSettlementEntered(null, settlement, hero);
        }
    }

    public static class LeaveSettlementAction
    {
        public static void ApplyForCharacterOnly(Hero hero)
        {
            hero.StayingInSettlement = null;
        }
    }

    public static class GainRenownAction
    {
        public static void Apply(Hero hero, float renownValue, bool doNotNotify = false)
        {
            if (hero != null && hero.Clan != null)
            {
                hero.Clan.Renown += renownValue;
            }
        }
    }

    public static class SetPartyAiAction
    {
        public static void GetActionForEngagingParty(MobileParty owner, MobileParty mobileParty)
        {
            owner.Ai.SetMoveEngageParty(mobileParty);
        }

        public static void GetActionForPatrollingAroundSettlement(MobileParty owner, Settlement settlement)
        {
            owner.Ai.SetMovePatrolAroundSettlement(settlement);
        }

        public static void GetActionForVisitingSettlement(MobileParty owner, Settlement settlement)
        {
            owner.Ai.SetMoveGoToSettlement(settlement);
        }

        public static void GetActionForRaidingSettlement(MobileParty owner, Settlement settlement)
        {
            owner.Ai.SetMoveRaidSettlement(settlement);
        }
    }

    public static class ChangeOwnerOfWorkshopAction
    {
        public static void ApplyByDeath(Workshop workshop, Hero newOwner)
        {
            workshop.Owner = newOwner;
        }
    }
}
