// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace TaleWorlds.CampaignSystem
{
    public static class EncounterManager
    {
        // A party reaches a settlement; for the main party this starts the player's encounter there.
        public static void StartSettlementEncounter(MobileParty attackerParty, Settlement settlement)
        {
            if (attackerParty == MobileParty.MainParty)
            {
                PlayerEncounter.Start();
                PlayerEncounter.Current.SetupFields(attackerParty.Party, settlement.Party);
                PlayerEncounter.EnterSettlement();
                Campaign.Current.GameMenuManager.EncounterMenuId = settlement.IsTown ? "town" : settlement.IsCastle ? "castle" : settlement.IsVillage ? "village" : "hideout_place";
            }
            else if (attackerParty.CurrentSettlement != settlement)
            {
                EnterSettlementAction.ApplyForParty(attackerParty, settlement);
            }
        }

        // Two parties meet; with the main party this is the player's encounter, else they fight.
        public static void StartPartyEncounter(PartyBase attackerParty, PartyBase defenderParty)
        {
            if (attackerParty == PartyBase.MainParty || defenderParty == PartyBase.MainParty)
            {
                PlayerEncounter.Start();
                PlayerEncounter.Current.SetupFields(attackerParty, defenderParty);
            }
            else
            {
                MapEvent.StartBattle(attackerParty, defenderParty, MapEvent.BattleTypes.FieldBattle);
            }
        }
    }
}
