/*
 * Keeps this behavior's shared state in step with campaign map and settlement events. That state
 * is the integer-keyed _crimeValue entries, the named heroes in _stringHeroDico, the parties in
 * _banditsFollowers, and the quest parties _insucaraF, _insubandF and _catchbandF. Destroyed
 * parties and ended battles change clan grudges and bandit standing, and they advance or end the
 * insurance scam stored under key 91. Leaving a settlement drops short-lived keys and targets.
 * Entering one ends the scam if its caravan arrives, parks follower bandits, and tends gang
 * leaders, issues and alley owners. Follower bandits are set to escort the main party again
 * whenever it, or its army's leader, leaves a settlement.
 */
using Helpers;
using SandBox.View;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using MBMath = TaleWorlds.Library.MathF;
using Settlement = TaleWorlds.CampaignSystem.Settlements.Settlement;
using Vec2 = TaleWorlds.Library.Vec2;
using Random = System.Random;
using System.Security.Cryptography;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Library.CommandLineFunctionality;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.Settlements.Buildings;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using Color = TaleWorlds.Library.Color;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Runs when a mobile party is destroyed. The party is first removed from the follower
        /// list. Grudge and scam handling then run only for non-quest parties that have a known
        /// destroyer. The key 96 cleanup runs for any destroyer, even none. The bandit standing
        /// change needs a destroyer with a culture.
        /// </summary>
        private void FOnMobilePartyDestroyed(MobileParty mobileParty, PartyBase destroyerParty)
        {
            if (mobileParty != null)
            {
                if (_banditsFollowers != null)
                {
                    if (_banditsFollowers.Any() && _banditsFollowers.Contains(mobileParty))
                    {
                        _banditsFollowers.Remove(mobileParty);
                    }
                }
                // Parties held by a quest are skipped here, so destroying them gives no grudge and
                // no scam handling; key 96 below is still checked for them.
                if (destroyerParty != null && !mobileParty.IsCurrentlyUsedByAQuest)
                {
                    if (Campaign.Current.GameMode != CampaignGameMode.Tutorial && destroyerParty == PartyBase.MainParty)
                    {
                        // Villager and caravan are separate tests. The grudge of 6 goes to the
                        // home settlement's owner clan only if that clan is in a kingdom and is
                        // not a rebel clan. GetClosestStrFact is still called whenever the party
                        // type matches, even with no home settlement.
                        if (mobileParty.IsVillager)
                        {
                            if (mobileParty.HomeSettlement != null)
                            {
                                Settlement villageSet = mobileParty.HomeSettlement;
                                if (villageSet.OwnerClan != null && villageSet.OwnerClan.Kingdom != null && !villageSet.OwnerClan.IsRebelClan)
                                {
                                    Clan cocKing = villageSet.OwnerClan;
                                    ClanGrudgeChange(cocKing.StringId, 6, cocKing.EncyclopediaLinkWithName.ToString());
                                }
                            }
                            // The first argument grows with the kind of party destroyed: 10 for
                            // villagers, 15 for caravans and 20 for lord parties. Each call uses
                            // the main party's position at the moment of destruction.
                            GetClosestStrFact(10, MobileParty.MainParty.GetPosition2D);
                        }
                        if (mobileParty.IsCaravan)
                        {
                            if (mobileParty.HomeSettlement != null)
                            {
                                Settlement townSet = mobileParty.HomeSettlement;
                                if (townSet.OwnerClan != null && townSet.OwnerClan.Kingdom != null && !townSet.OwnerClan.IsRebelClan)
                                {
                                    Clan cocKing = townSet.OwnerClan;
                                    ClanGrudgeChange(cocKing.StringId, 6, cocKing.EncyclopediaLinkWithName.ToString());
                                }
                            }
                            GetClosestStrFact(15, MobileParty.MainParty.GetPosition2D);
                        }
                        if (mobileParty.IsLordParty)
                        {
                            GetClosestStrFact(20, MobileParty.MainParty.GetPosition2D);
                        }
                    }
                    // Scam handling here runs only while key 91 is stored with the value 2; any
                    // other stored value skips both branches below.
                    if (_crimeValue.TryGetValue(91, out int targivd6))
                    {
                        if (targivd6 == 2)//insurance scam-bandit large group destroyed? 
                        {
                            // The scam caravan fell to the scam bandits. The bandits are ignored
                            // by other parties for 10 hours and the player is told to finish them.
                            // The insurer loses 3 relation if in a settlement, and the bandits are
                            // released from quest use. Key 91 stays, so the job continues.
                            if (_insucaraF != null && _insubandF != null && mobileParty == _insucaraF && destroyerParty == _insubandF.Party)
                            {
                                _insubandF.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(10));
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoInsu01}Insurance Scam").ToString(), new TextObject("{=FoInsu02}Go now and cut down the remaining bandits before they escape!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                                if (_stringHeroDico.TryGetValue("insuScamMerchant", out Hero insurerHero72))
                                {
                                    if (insurerHero72.CurrentSettlement != null)
                                    {
                                        ChangeRelationAction.ApplyPlayerRelation(insurerHero72, -3, true, true);
                                    }
                                }
                                _insubandF.SetPartyUsedByQuest(false);
                            }
                            // If the scam bandits are destroyed by anyone but the main party, the
                            // job is dropped with no reward by clearing key 91 and the stored
                            // merchant together.
                            if (_insubandF != null && mobileParty == _insubandF && !(destroyerParty == PartyBase.MainParty))
                            {
                                _crimeValue.Remove(91);
                                _stringHeroDico.Remove("insuScamMerchant");
                            }
                        }
                    }
                }

                // This runs for any destroyer, including none. Once the party stored as
                // _catchbandF is gone, its key 96 and reference are cleared, so later battle
                // checks do not look for it.
                if (_catchbandF != null && mobileParty == _catchbandF)
                {
                    _crimeValue.Remove(96);
                    _catchbandF = null;
                }
                // Any exception from the bandit standing update is swallowed, so a failure there
                // does not end the destroy handling with an error.
                try
                {
                    if (destroyerParty != null && destroyerParty.Culture != null)
                    {
                        // Only bandit cultures listed in _supportedBandits are updated. They get a
                        // fixed positive 10, unlike the negative amounts passed when the player
                        // beats bandits in FMapEventEnded.
                        if (destroyerParty.Culture.IsBandit)
                        {
                            if (_supportedBandits.ContainsKey(destroyerParty.Culture.StringId))
                            {
                                FourbBanditBehavior.BanditsDiploLogic(destroyerParty.Culture.StringId, destroyerParty.Culture.Name.ToString(), 10, false, 0, false, false);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs when a map event ends. The first part needs a player battle with a clear winner and
        /// loser. The second part runs for any such battle while key 91 is stored. The last part
        /// settles follower bandits that fought in this event.
        /// </summary>
        private void FMapEventEnded(MapEvent mapEvent)
        {
            if (mapEvent.IsPlayerMapEvent)
            {
                if (mapEvent.WinningSide != BattleSideEnum.None && mapEvent.DefeatedSide != BattleSideEnum.None)
                {
                    MapEventSide winningEvSide = mapEvent.GetMapEventSide(mapEvent.WinningSide);
                    MapEventSide defeatedEvSide = mapEvent.GetMapEventSide(mapEvent.DefeatedSide);
                    // Everything in this block needs the main party on the winning side, except
                    // the key 96 check further down, which needs it on the losing side.
                    if (winningEvSide.IsMainPartyAmongParties())
                    {
                        // A won hideout battle applies one large negative change for the hideout's
                        // culture, and the per-party loop in the else branch is then skipped.
                        if (mapEvent.IsHideoutBattle && mapEvent.MapEventSettlement != null && mapEvent.MapEventSettlement.Culture != null)
                        {
                            CultureObject culturhid80 = mapEvent.MapEventSettlement.Culture;
                            FourbBanditBehavior.BanditsDiploLogic(culturhid80.StringId, culturhid80.Name.ToString(), -1000, false, -10, true, true);
                        }
                        else
                        {
                            foreach (MapEventParty item in defeatedEvSide.Parties)
                            {
                                try
                                {
                                    if (item != null)
                                    {
                                        if (item.Party != null)
                                        {
                                            CultureObject battleOpCulture = item.Party.Culture;
                                            // Only bandit cultures that can own settlements count.
                                            // The amount is minus the party's
                                            // ContributionToBattle, so a party that contributed 40
                                            // passes -40. Winning as attacker passes -1 with two
                                            // true flags; winning as defender passes 0 with the
                                            // first of those flags false.
                                            if (!(battleOpCulture is null) && (battleOpCulture.IsBandit && battleOpCulture.CanHaveSettlement))
                                            {
                                                if (winningEvSide.MissionSide == BattleSideEnum.Attacker)
                                                {
                                                    FourbBanditBehavior.BanditsDiploLogic(battleOpCulture.StringId, battleOpCulture.Name.ToString(), -item.ContributionToBattle, false, -1, true, true);
                                                }
                                                else
                                                {
                                                    FourbBanditBehavior.BanditsDiploLogic(battleOpCulture.StringId, battleOpCulture.Name.ToString(), -item.ContributionToBattle, false, 0, false, true);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    // A failing party entry only shows a red message, and the loop
                                    // moves on to the next defeated party.
                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=noTXT}MapEventParty.Party not valid").ToString(), Colors.Red));
                                }
                            }
                        }
                        // Key 91 is checked once for the three branches below. A branch that
                        // removes the key does not stop the later ones, but removing the merchant
                        // entry stops them from paying a second reward.
                        if (_crimeValue.TryGetValue(91, out _))
                        {
                            // The bandits were beaten after the caravan is already gone. The hero
                            // returned by GangLeaderPowerInSettlement for the insurer's settlement
                            // gains 4 relation, the party gets 500 XP through
                            // XpFornoMercyNoHonorinParty, and the job ends.
                            if (!_insucaraF.IsActive)
                            {
                                if (defeatedEvSide.Parties.Any(t => t.Party == _insubandF.Party))
                                {
                                    if (_stringHeroDico.TryGetValue("insuScamMerchant", out Hero insurer))
                                    {
                                        if (insurer.CurrentSettlement != null)
                                        {
                                            ChangeRelationAction.ApplyPlayerRelation(GangLeaderPowerInSettlement(insurer.CurrentSettlement), 4, true, true);
                                            XpFornoMercyNoHonorinParty(500, MobileParty.MainParty.MemberRoster);
                                            _crimeValue.Remove(91);
                                            _stringHeroDico.Remove("insuScamMerchant");
                                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx02}{MISSION} completed!").SetTextVariable("MISSION", new TextObject("{=FoInsu01}Insurance scam").ToString()).ToString(), Colors.Green));
                                        }
                                    }
                                }
                            }
                            // The bandits were beaten while the caravan still travels. The insurer
                            // gains 5 relation and the player is told to destroy the caravan
                            // before it arrives; key 91 stays stored.
                            if (_insucaraF != null && _insucaraF.IsActive)
                            {
                                if (defeatedEvSide.Parties.Any(t => t.Party == _insubandF.Party))
                                {
                                    if (_stringHeroDico.TryGetValue("insuScamMerchant", out Hero insurer))
                                    {
                                        if (insurer.CurrentSettlement != null)
                                        {
                                            ChangeRelationAction.ApplyPlayerRelation(insurer, 5, true, true);
                                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoInsu01}Insurance Scam").ToString(), new TextObject("{=FoInsu03}This is not what you were supposed to do! Now destroy the caravan before it reaches its destination!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                                        }
                                    }
                                }
                            }
                            if (defeatedEvSide.Parties.Any(t => t.Party == _insucaraF.Party))//caravanist defeated. quest over. 500xp bonus
                            {
                                if (_stringHeroDico.TryGetValue("insuScamMerchant", out Hero insurer))
                                {
                                    if (insurer.CurrentSettlement != null)
                                    {
                                        ChangeRelationAction.ApplyPlayerRelation(GangLeaderPowerInSettlement(insurer.CurrentSettlement), 6, true, true);
                                        XpFornoMercyNoHonorinParty(500, MobileParty.MainParty.MemberRoster);
                                        _crimeValue.Remove(91);
                                        _stringHeroDico.Remove("insuScamMerchant");
                                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx02}{MISSION} completed!").SetTextVariable("MISSION", new TextObject("{=FoInsu01}Insurance scam").ToString()).ToString(), Colors.Green));
                                    }
                                }
                                // Scam bandits still alive after the caravan's defeat return to
                                // normal AI. Quest use and the no-new-decisions lock are lifted,
                                // and other parties ignore them for 1 hour. They get the patrol
                                // order only when not already in a battle.
                                if (_insubandF != null && _insubandF.IsActive)
                                {
                                    _insubandF.SetPartyUsedByQuest(false);
                                    _insubandF.Ai.SetDoNotMakeNewDecisions(false);
                                    _insubandF.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1));
                                    if (_insubandF.MapEvent == null)
                                    {
                                        SetPartyAiAction.GetActionForPatrollingAroundSettlement(_insubandF, SettlementHelper.FindNearestVillage());//stay near village after battle
                                    }
                                }
                            }
                        }
                    }
                    // If the main party lost a battle that _catchbandF won, that party's AI lock
                    // is lifted and key 96 is removed.
                    if (_crimeValue.TryGetValue(96, out _))
                    {
                        if (defeatedEvSide.Parties.Any(t => t.Party == PartyBase.MainParty))
                        {
                            if (winningEvSide.Parties.Any(t => t.Party == _catchbandF.Party))
                            {
                                _catchbandF.Ai.SetDoNotMakeNewDecisions(false);
                                _crimeValue.Remove(96);
                            }
                        }
                    }
                }
            }

            // Runs for every ended event with a winner and loser, player or not, so a fight
            // between the scam caravan and the scam bandits without the player is handled too.
            if (_crimeValue.TryGetValue(91, out _))
            {
                if (mapEvent.WinningSide != BattleSideEnum.None && mapEvent.DefeatedSide != BattleSideEnum.None)
                {
                    MapEventSide winningEvSide = mapEvent.GetMapEventSide(mapEvent.WinningSide);
                    MapEventSide defeatedEvSide = mapEvent.GetMapEventSide(mapEvent.DefeatedSide);
                    // Same steps as the matching branch in FOnMobilePartyDestroyed, here for a
                    // caravan that lost but was not destroyed. Key 91 stays stored.
                    if (defeatedEvSide.Parties.Any(t => _insucaraF != null && t.Party == _insucaraF.Party))
                    {
                        if (winningEvSide.Parties.Any(t => _insubandF != null && t.Party == _insubandF.Party))
                        {
                            _insubandF.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(10));
                            _insubandF.SetPartyUsedByQuest(false);
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoInsu01}Insurance Scam").ToString(), new TextObject("{=FoInsu02}Go now and cut down the remaining bandits before they escape!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                            if (_stringHeroDico.TryGetValue("insuScamMerchant", out Hero insHero))
                            {
                                if (insHero.CurrentSettlement != null)
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(insHero, -3, true, true);
                                }
                            }
                        }
                    }
                    // Losing the bandit party here ends the job without reward, unless the player
                    // beat them while the caravan is still active; the key and the
                    // stored merchant are both dropped so no later event settles it again.
                    if (defeatedEvSide.Parties.Any(t => _insubandF != null && t.Party == _insubandF.Party) && !(winningEvSide.IsMainPartyAmongParties() && _insucaraF != null && _insucaraF.IsActive))
                    {
                        _crimeValue.Remove(91);
                        _stringHeroDico.Remove("insuScamMerchant");
                    }
                }
            }
            // Follower bandits that fought in this event are sorted. Parties with men left are
            // detached from the event, ignored for 3 days, locked from new decisions and set to
            // escort the main party. Emptied parties are destroyed afterwards.
            if (_banditsFollowers != null)
            {
                if (_banditsFollowers.Any())
                {
                    List<MobileParty> banditFollowersDestroyed = new List<MobileParty>();
                    foreach (var banditF in _banditsFollowers.Where(x => x.MapEvent != null && x.MapEvent == mapEvent))
                    {
                        if (banditF.MemberRoster.TotalManCount > 0)
                        {
                            banditF.MapEventSide = null;
                            banditF.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3));
                            banditF.Ai.SetDoNotMakeNewDecisions(true);
                            banditF.Ai.SetMoveEscortParty(MobileParty.MainParty);
                        }
                        else
                        {
                            banditFollowersDestroyed.Add(banditF);
                        }
                    }
                    // Destruction waits until the query over _banditsFollowers has finished, so no
                    // party is destroyed while it is still being enumerated. The null argument
                    // means no destroyer party.
                    if (banditFollowersDestroyed.Any())
                    {
                        foreach (MobileParty bandit in banditFollowersDestroyed)
                        {
                            if (bandit != null)
                            {
                                DestroyPartyAction.Apply(null, bandit);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every party leaving any settlement. Only the main party's departure resets the
        /// per-visit keys and hero entries. _asstarget and _targetsab are cleared whichever party
        /// leaves. Followers are set to escort again when the main party or its army's leader
        /// leaves.
        /// </summary>
        private void OnSettlementLeftF(MobileParty party, Settlement settlement)
        {
            if (_crimeValue != null)
            {
                if (party != null && party.IsMainParty)
                {
                    FourbInfiltrationController._lordsHallVictims.Clear();
                    _crimeValue.Remove(9);
                    _crimeValue.Remove(92);
                    _stringHeroDico.Remove("trialGl");
                    _crimeValue.Remove(98);
                    _crimeValue.Remove(99);
                    _stringHeroDico.Remove("lowPowerGl");
                    _stringHeroDico.Remove("highPowerGl");
                    _crimeValue.Remove(100);
                    _crimeValue.Remove(101);
                    _crimeValue.Remove(102);
                    _crimeValue.Remove(103);
                    // Together these two tests keep key 105 and the jobMessenger hero only when
                    // both are stored; if either is missing, both are removed. Example: a
                    // messenger stored without key 105 leads to both being removed.
                    if (!_stringHeroDico.TryGetValue("jobMessenger", out _))
                    {
                        _crimeValue.Remove(105);
                        _stringHeroDico.Remove("jobMessenger");
                    }
                    if (_stringHeroDico.TryGetValue("jobMessenger", out _) && !_crimeValue.TryGetValue(105, out _))
                    {
                        _crimeValue.Remove(105);
                        _stringHeroDico.Remove("jobMessenger");
                    }
                    _crimeValue.Remove(110);
                    _crimeValue.Remove(112);
                    _crimeValue.Remove(113);
                    _crimeValue.Remove(114);
                    _crimeValue.Remove(1140);
                    _crimeValue.Remove(115);
                    _crimeValue.Remove(1150);
                    _crimeValue.Remove(116);
                    _crimeValue.Remove(117);
                    _crimeValue.Remove(1170);
                    _crimeValue.Remove(400);
                    _crimeValue.Remove(1100);
                    _crimeValue.Remove(1101);
                }
            }
            // Cleared on any party's departure, not only the main party's.
            if (_asstarget != null)
            {
                _asstarget = null;
            }

            if (_targetsab != null)
            {
                _targetsab = null;
            }
            if (party != null && party.IsMainParty)
            {
                if (_banditsFollowers != null)
                {
                    if (_banditsFollowers.Any())
                    {
                        // Followers that are in a battle are left out here; FMapEventEnded sets
                        // those to escort when their battle ends.
                        foreach (var banditF in _banditsFollowers.Where(x => x.MapEvent == null))
                        {
                            banditF.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3));
                            banditF.Ai.SetDoNotMakeNewDecisions(true);
                            banditF.Ai.SetMoveEscortParty(MobileParty.MainParty);
                        }
                    }
                }
            }
            if (party != null)
            {
                // Covers the case where the main party belongs to an army and that army's leader
                // party is the one leaving the settlement.
                if (MobileParty.MainParty.Army != null && party == MobileParty.MainParty.Army.LeaderParty)
                {
                    if (_banditsFollowers != null)
                    {
                        if (_banditsFollowers.Any())
                        {
                            foreach (var banditF in _banditsFollowers.Where(x => x.MapEvent == null))
                            {
                                banditF.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3));
                                banditF.Ai.SetDoNotMakeNewDecisions(true);
                                banditF.Ai.SetMoveEscortParty(MobileParty.MainParty);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every party entering a settlement. If the party is the active scam caravan, the
        /// job fails. If it is the main party, short-lived keys are cleared, followers stay
        /// outside, and the town or village is then processed.
        /// </summary>
        private void OnSettlementEnteredF(MobileParty party, Settlement settlement, Hero hero)
        {
            if (_targetsab != null)
            {
                _targetsab = null;
            }
            // The scam caravan reached a settlement. It is destroyed with itself as destroyer. The
            // gang leader returned by GangLeaderPowerInSettlement for the insurer's settlement
            // loses 6 relation if one is found. Key 91 and the merchant entry are then removed.
            if (_insucaraF != null && _insucaraF.IsActive && _insucaraF == party)
            {
                DestroyPartyAction.Apply(_insucaraF.Party, _insucaraF);
                if (_stringHeroDico.TryGetValue("insuScamMerchant", out Hero insHero))
                {
                    if (insHero.CurrentSettlement != null)
                    {
                        Hero insgHero = GangLeaderPowerInSettlement(insHero.CurrentSettlement);
                        if (insgHero != null)
                        {
                            ChangeRelationAction.ApplyPlayerRelation(insgHero, -6, true, true);
                        }
                    }
                }
                _crimeValue.Remove(91);
                _stringHeroDico.Remove("insuScamMerchant");
            }

            if (party != null && party.IsMainParty)
            {
                if (_crimeValue != null)
                {
                    // Only these three keys are dropped on entry; the others are dropped when
                    // leaving, in OnSettlementLeftF.
                    _crimeValue.Remove(102);
                    _crimeValue.Remove(103);
                    _crimeValue.Remove(1100);
                }
                if (_banditsFollowers != null)
                {
                    if (_banditsFollowers.Count() > 0)
                    {
                        // Followers not in a battle are ignored by others for 3 days, locked from
                        // new decisions, and set to hold and patrol around
                        // Settlement.CurrentSettlement.
                        foreach (var banditF in _banditsFollowers.Where(x => x.MapEvent == null))
                        {
                            banditF.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3));
                            banditF.Ai.SetDoNotMakeNewDecisions(true);
                            banditF.Ai.SetMoveModeHold();
                            banditF.Ai.SetMovePatrolAroundSettlement(Settlement.CurrentSettlement);
                        }
                    }
                }
                if (settlement.IsTown)
                {
                    if (_territoryList.Contains(settlement.StringId))
                    {
                        // For a territory town with a gang leader id in _assignedGl, the hero is
                        // looked up among living heroes by StringId. A dead or unknown id gives
                        // null, and then only the morale step can run.
                        if (_assignedGl.TryGetValue(settlement.StringId, out string compaGLString))
                        {
                            Hero compaGLHero = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == compaGLString);
                            // The morale boost needs this town to be _crimebase and key 3 to be
                            // stored. The gap to 100 is added to RecentEventsMorale; for example,
                            // morale 62 adds 38.
                            if (_crimebase != null && _crimebase == settlement)
                            {
                                if (_crimeValue.TryGetValue(3, out _))
                                {
                                    float moraleBoost = 100.0f - MobileParty.MainParty.Morale;
                                    MobileParty.MainParty.RecentEventsMorale += moraleBoost;
                                }
                            }
                            if (compaGLHero != null)
                            {
                                // A pending issue of the assigned gang leader is cancelled and
                                // offset with 3 relation and 10 power. The deliverHerd quests tied
                                // to that hero are cleared on every visit, issue or not.
                                if (compaGLHero.Issue != null)
                                {
                                    compaGLHero.Issue.CompleteIssueWithCancel(null);
                                    ChangeRelationAction.ApplyPlayerRelation(compaGLHero, 3, false, false);
                                    compaGLHero.AddPower(10.0f);
                                }
                                FourbBanditBehavior.ClearRelatedQuests("deliverHerd", compaGLHero);
                            }
                        }
                        else
                        {
                            // For a territory town without an assigned leader, only gang leaders
                            // whose relation with the player is above 45 have their issues
                            // cancelled; a relation of exactly 45 does not qualify.
                            foreach (Hero item in settlement.Notables.Where(x => x.IsGangLeader && x.GetRelationWithPlayer() > 45.0f))
                            {
                                if (item.Issue != null)
                                {
                                    item.Issue.CompleteIssueWithCancel(null); //cheesy way to bypass the issue naturally creating quests inside cities
                                }
                            }
                        }
                    }
                    else
                    {
                        // Towns outside the territory are refreshed only when more than 3 days
                        // have passed. A town with no recorded time yields the default
                        // CampaignTime, and the elapsed days are measured from that.
                        _lastVisitSetAlley.TryGetValue(settlement.StringId, out CampaignTime lastTimeSetAlleys);
                        if (lastTimeSetAlleys.ElapsedDaysUntilNow > 3.0f)
                        {
                            foreach (Alley item in settlement.Alleys)
                            {
                                if (item != null)
                                {
                                    // Only alleys in the Empty state get an owner, with
                                    // RandomGangLeaderInSettlement called once per alley. A null
                                    // result leaves that alley empty.
                                    if (item.State == Alley.AreaState.Empty)
                                    {
                                        Hero gHero = RandomGangLeaderInSettlement();
                                        if (gHero != null)
                                        {
                                            item.SetOwner(gHero);
                                        }
                                    }
                                }
                            }
                            // Remove then Add replaces any earlier time. The stamp is reset only
                            // when the refresh ran, so the 3-day gap counts from the last refresh,
                            // not the last visit.
                            _lastVisitSetAlley.Remove(settlement.StringId);
                            _lastVisitSetAlley.Add(settlement.StringId, CampaignTime.Now);
                        }
                    }
                }
                else if (settlement.IsVillage)
                {
                    // Villages get no gang leader or alley handling; they are only passed to
                    // ClearRelatedissuesRuler.
                    FourbBanditBehavior.ClearRelatedissuesRuler(settlement);
                }
            }
        }
    }
}
