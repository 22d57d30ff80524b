/*
 * Applies the diplomatic fallout of a player act against a given clan and keeps a running grudge
 * score per clan. The consequence method chooses between granting influence, declaring war on the
 * clan's faction, or pushing the player clan out of its kingdom. The choice depends on whether the
 * factions are already at war, whether the player serves as a mercenary, and how the faction
 * leader relates to the clan's leader. Grudges accumulate in the shared _stringClanDico
 * dictionary, keyed by clan string ID.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem.Party;

namespace Fourberie {
    public partial class FourberieBehavior : CampaignBehaviorBase {
        public static void ActionFAilConseUnderService(Clan clan, float influence) {
            // An existing war only adds influence, with no message and no change to diplomacy.
            if (MobileParty.MainParty.MapFaction != null && clan.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction)) {
                Clan.PlayerClan.Influence += influence;
            } else {
                // i is the leader of the player's faction, which can be the player.
                Hero i = MobileParty.MainParty.MapFaction.Leader;
                if (Clan.PlayerClan.IsUnderMercenaryService) {
                    // A mercenary's liege either turns the act into a new war or, if not hostile
                    // to the clan's leader, ends the contract with a -20 relation hit.
                    if (i.IsEnemy(clan.Leader)) {
                        Clan.PlayerClan.Influence += influence;
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov129x043}Your acts became the casus belli of a new war.").ToString(), Colors.Red));
                        DeclareWarAction.ApplyByPlayerHostility(clan.MapFaction, MobileParty.MainParty.MapFaction);
                    } else {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov129x044}{VAL} doesn't approve of your acts and ends your mercenary contract.").SetTextVariable("VAL", i.Name.ToString()).ToString(), Colors.Red));
                        ChangeRelationAction.ApplyPlayerRelation(i, -20, true, true);
                        ChangeKingdomAction.ApplyByLeaveKingdomAsMercenary(Clan.PlayerClan, true);
                    }
                } else if (i != Hero.MainHero) {
                    // Friendship alone is not enough: with a relation of 30 to the clan's leader
                    // against 10 to the player, the player is expelled.
                    if (i.IsFriend(clan.Leader) && i.GetRelation(clan.Leader) > i.GetRelationWithPlayer()) {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov129x045}{VAL} doesn't approve of your acts against a befriended clan.").SetTextVariable("VAL", i.Name.ToString()).ToString(), Colors.Red));
                        ChangeRelationAction.ApplyPlayerRelation(i, -20, true, true);
                        ChangeKingdomAction.ApplyByLeaveKingdom(Clan.PlayerClan, true);
                    } else {
                        Clan.PlayerClan.Influence += influence;
                        DeclareWarAction.ApplyByPlayerHostility(clan.MapFaction, MobileParty.MainParty.MapFaction);
                    }
                } else if (i == Hero.MainHero) {
                    // A ruling player declares war without any influence gain.
                    DeclareWarAction.ApplyByPlayerHostility(clan.MapFaction, MobileParty.MainParty.MapFaction);
                }
            }
        }

        public static bool IsPlayerClanMember(Hero h) {
            // Excludes dead heroes, children and the player character.
            return h.IsAlive && !h.IsChild && h.Clan != null && h.Clan == Clan.PlayerClan && !h.IsHumanPlayerCharacter;
        }

        public static void ClanGrudgeChange(string clanStringID, int impact, string clanName) {
            // A missing key leaves grudge at 0, so impacts 5 then -2 store 5, then 3.
            _stringClanDico.TryGetValue(clanStringID, out var grudge);
            _stringClanDico[clanStringID] = grudge + impact;
            // A null clanName updates the score without a message.
            if (clanName != null) {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom49}You are building grudge with the {CLAN} clan!").SetTextVariable("CLAN", clanName).ToString()));
            }
        }
    }
}
