/*
 * Runs the hourly and daily campaign upkeep for the state kept in the integer-keyed _crimeValue
 * dictionary and the related party, settlement and hero fields. Each hourly block runs only when
 * its key is present. The blocks keep nearby parties from attacking the main party, drain morale
 * while hiding, can start an encounter between two tracked parties, and every fifth hour may offer
 * a faction leader's contract. The daily tick adjusts the agents' roster, moves counts between
 * paired keys and runs the base economy (food, wounds, healing, prisoners, safe house level). It
 * also fires due scheme results. The static helpers heal heroes, heal wounded regulars and total
 * an item roster, and the daily tick calls two of them.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using MathF = TaleWorlds.Library.MathF;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;


namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        
        /// <summary>
        /// The key-gated blocks are independent, so several of them can act in the same hour.
        /// </summary>
        private void HourlyTickF()
        {
            // Filled only by the TryGetValue on key 91 further down.
            int insuranceMode;
            // Key 9 takes effect only while the player is inside a hideout or a town.
            if (_crimeValue.ContainsKey(9))
            {
                if (Settlement.CurrentSettlement != null && (Settlement.CurrentSettlement.IsHideout || Settlement.CurrentSettlement.IsTown))
                {
                    {
                        // The ignore window lasts 3 hours and is set again every hour, so it stays
                        // open for as long as the condition holds.
                        MobileParty.MainParty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(3f));
                        // Covers bandits within track distance 50 that no quest uses. Parties
                        // whose AI is frozen with DoNotMakeNewDecisions are skipped, so their
                        // orders are not changed.
                        foreach (MobileParty item in MobileParty.AllBanditParties.Where((MobileParty x) => x.GetTrackDistanceToMainAgent() <= 50f && !x.IsCurrentlyUsedByAQuest))
                        {
                            if (!item.Ai.DoNotMakeNewDecisions)
                            {
                                item.Ai.SetDoNotAttackMainParty(96);
                            }
                        }
                        // Covers lords within 30 that are not in an army and are chasing the main
                        // party. Each is sent to the nearest town of its own faction, or to the
                        // nearest town of any faction if none is found.
                        foreach (MobileParty party in MobileParty.AllLordParties.Where((MobileParty x) => ((double)x.GetTrackDistanceToMainAgent() <= 30.0) && !x.IsCurrentlyUsedByAQuest && x.Army == null))
                        {
                            if (party.TargetParty != null && party.TargetParty == MobileParty.MainParty)
                            {
                                Settlement settlementX = SettlementHelper.FindNearestTown((Settlement x) => x.MapFaction != null && party.MapFaction != null && x.MapFaction == party.MapFaction);
                                party.Ai.SetMoveGoToSettlement((settlementX != null) ? settlementX : SettlementHelper.FindNearestTown());
                                party.Ai.SetDoNotAttackMainParty(4);
                            }
                        }
                        // Lords inside an army only get the no-attack setting and are not sent
                        // elsewhere.
                        foreach (MobileParty item2 in MobileParty.AllLordParties.Where((MobileParty x) => ((double)x.GetTrackDistanceToMainAgent() <= 30.0) && !x.IsCurrentlyUsedByAQuest && x.Army != null))
                        {
                            if (item2.TargetParty != null && item2.TargetParty == MobileParty.MainParty)
                            {
                                item2.Ai.SetDoNotAttackMainParty(4);
                            }
                        }
                    }
                }
            }
            // Key 1100 marks hiding.
            if (_crimeValue.ContainsKey(1100))
            {
                // Morale below 10 ends hiding, but the rest of this block still runs for the
                // current hour after the key is removed.
                if (MobileParty.MainParty.Morale < 10f)
                {
                    _crimeValue.Remove(1100);
                    MobileParty.MainParty.IsVisible = true;
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm54}You are no longer hiding.").ToString()));
                }
                // The hourly morale drain shrinks as seeing range grows and is kept between 0.5
                // and 2. For example, a range of 7.5 gives 1.5, a range of 15 gives 1, and a range
                // of 30 or more gives the 0.5 floor.
                float ksk = MobileParty.MainParty.SeeingRange / 15f;
                float dsd = Math.Max(2f - ksk, 0.5f);
                MobileParty.MainParty.RecentEventsMorale -= dsd;
                MobileParty.MainParty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(3f));
                // Looks at every party within 30, not only bandits and lords, and then tells the
                // two kinds apart by their flags.
                foreach (MobileParty party in MobileParty.All.Where((MobileParty x) => (double)x.GetTrackDistanceToMainAgent() <= 30.0))
                {
                    if (party != null && party.IsBandit && !party.IsCurrentlyUsedByAQuest && !party.Ai.DoNotMakeNewDecisions)
                    {
                        party.Ai.SetDoNotAttackMainParty(4);
                    }
                    if (party != null && party.IsLordParty && party.Army == null && party.TargetParty != null && party.TargetParty == MobileParty.MainParty)
                    {
                        Settlement settlementXX = SettlementHelper.FindNearestTown((Settlement x) => x.MapFaction != null && party.MapFaction != null && x.MapFaction == party.MapFaction);
                        // Unlike the key 9 block, this clears the lord's target before sending it
                        // to a town.
                        party.ResetTargetParty();
                        party.Ai.SetMoveGoToSettlement((settlementXX != null) ? settlementXX : SettlementHelper.FindNearestTown());
                        party.Ai.SetDoNotAttackMainParty(4);
                    }
                }
            }
            // Insurance mode 2 makes the tracked band engage the tracked caravan once they are
            // close.
            if (_crimeValue.TryGetValue(91, out insuranceMode))
            {
                if (insuranceMode == 2 && _insucaraF != null && _insucaraF.IsActive && _insucaraF.MapEvent == null && _insubandF != null && _insubandF.IsActive)
                {
                    // The test uses squared distance, so 15 means a real distance of about 3.87.
                    if (_insucaraF.Position2D.DistanceSquared(_insubandF.Position2D) <= 15f)
                    {
                        EncounterManager.StartPartyEncounter(_insubandF.Party, _insucaraF.Party);
                    }
                }
            }
            // Hours 0, 5, 10, 15 and 20 pass, so this check runs five times a day, and the gap
            // from hour 20 to hour 0 is only four hours.
            if (CampaignTime.Now.GetHourOfDay % 5 == 0)
            {
                int ignored, offerCountdown;
                Hero enforcer;
                // The second TryGetValue overwrites ignored, and neither value is read. The only
                // effect is the condition: key 203 must be present and key 200 absent, so a new
                // offer is never made while one is held.
                if (_crimeValue.TryGetValue(203, out ignored) && !_crimeValue.TryGetValue(200, out ignored))
                {
                    // If key 204 is missing, offerCountdown stays 0 and an offer can be made on this
                    // same check.
                    _crimeValue.TryGetValue(204, out offerCountdown);
                    if (offerCountdown > 0)
                    {
                        // The local offerCountdown keeps its old value. When the stored countdown
                        // goes from 1 to 0, no offer is made on this check, and the first offer
                        // comes five hours later.
                        _crimeValue[204] = offerCountdown - 1;
                    }
                    // An "enforcer" entry has to exist, but its hero is not used here.
                    if (offerCountdown == 0 && _stringHeroDico.TryGetValue("enforcer", out enforcer))
                    {
                        // An offer is only made while the player is free, outside any map event
                        // and not in a settlement.
                        if (!PlayerCaptivity.IsCaptive && MapEvent.PlayerMapEvent == null && Settlement.CurrentSettlement == null)
                        {
                            // Picks a random living faction leader, which can be null when none
                            // exists.
                            Hero giver = Hero.AllAliveHeroes.GetRandomElementWithPredicate((Hero h) => h.IsFactionLeader);
                            // The giver must not be the player or hostile to the player, its
                            // faction must hold a town, and its clan must be neither a minor
                            // faction nor rebels.
                            if (giver != null && giver != Hero.MainHero && !giver.IsEnemy(Hero.MainHero) && giver.MapFaction.Settlements.Any((Settlement s) => s.IsTown) && !giver.Clan.IsMinorFaction && !giver.Clan.IsRebelClan)
                            {
                                // Clans listed in _stringClanDico are excluded. The giver also
                                // needs peace with the player's faction and either a positive
                                // SchemeNet for its kingdom or the same faction as the player.
                                if (!_stringClanDico.ContainsKey(giver.Clan.StringId) && !giver.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction) && (SchemeNet(giver.Clan.Kingdom) > 0 || giver.MapFaction == Hero.MainHero.MapFaction))
                                {
                                    // The target is a random lord hostile to the giver, from a
                                    // regular clan in another faction that holds a town. If none
                                    // is found, no offer is made.
                                    Hero victim = Hero.AllAliveHeroes.GetRandomElementWithPredicate((Hero h) => h.IsLord && h.IsEnemy(giver) && h.Clan != null && !h.Clan.IsMinorFaction && !h.Clan.IsRebelClan && h.MapFaction != giver.MapFaction && h.MapFaction.Settlements.Any((Settlement s) => s.IsTown));
                                    if (victim != null)
                                    {
                                        // A player in the giver's own faction gets the shorter
                                        // message, which names the leader instead of the realm.
                                        TextObject messengerText = new TextObject("{=FoSafHou50}A messenger from {KING} has arrived. His realm is seeking some discreet services...").SetTextVariable("KING", giver.MapFaction.Name);
                                        if (Hero.MainHero.MapFaction == giver.MapFaction)
                                        {
                                            messengerText = new TextObject("{=FoSafHou64}{KING} sent a messenger... Your services are needed.").SetTextVariable("KING", giver.Name);
                                        }
                                        // The inquiry has only an affirmative button. All contract
                                        // state below is written in its callback, so nothing is
                                        // stored until the player accepts.
                                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSafHou49}Dirty business").ToString(), messengerText.ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", delegate
                                        {
                                            // Each key is removed before it is added so that an
                                            // older contract is overwritten, because Add throws on
                                            // a key that already exists.
                                            _stringHeroDico.Remove("contractGiver");
                                            _stringHeroDico.Add("contractGiver", giver);
                                            _stringHeroDico.Remove("contractTarget");
                                            _stringHeroDico.Add("contractTarget", victim);
                                            int reward = 0;
                                            // RandomInt(2) gives 0 for a killing contract or 1 for
                                            // a destabilising one.
                                            int type = MBRandom.RandomInt(2);
                                            if (type == 0)
                                            {
                                                // The reward is 45000 plus a tenth of the giver
                                                // clan's gold, with a floor of 22500 for that share.
                                                // For example, 300000 gold gives 75000, and 100000
                                                // gold gives the minimum of 67500.
                                                int pay = Math.Max(giver.Clan.Gold / 10, 22500);
                                                reward = 45000 + pay;
                                                // Key 200 stores the contract type, and its presence
                                                // blocks new offers at the check above. Key 201
                                                // stores the reward.
                                                _crimeValue.Remove(200);
                                                _crimeValue.Add(200, type);
                                                _crimeValue.Remove(201);
                                                _crimeValue.Add(201, reward);
                                                MBTextManager.SetTextVariable("CLAN_TARGET", new TextObject("{=FoSafHou51}We want you to bring death to the {CLAN} clan of {KING}.").SetTextVariable("CLAN", victim.Clan.Name).SetTextVariable("KING", victim.MapFaction.Name).SetTextVariable("REL", victim.GetRelationWithPlayer()));
                                            }
                                            if (type == 1)
                                            {
                                                // The reward is 20000 plus a fifteenth of the clan's
                                                // gold, with a floor of 10000 for that share. For
                                                // example, 300000 gold gives 40000, and the lowest
                                                // reward is 30000.
                                                int pay = Math.Max(giver.Clan.Gold / 15, 10000);
                                                reward = 20000 + pay;
                                                _crimeValue.Remove(200);
                                                _crimeValue.Add(200, type);
                                                _crimeValue.Remove(201);
                                                _crimeValue.Add(201, reward);
                                                MBTextManager.SetTextVariable("CLAN_TARGET", new TextObject("{=FoSafHou52}We want you to destabilize the {CLAN} clan of {KING}. Fabricate a scandal, blackmail them, or even incite a rebellion. The choice is yours, so long as you get the job done.").SetTextVariable("CLAN", victim.Clan.Name).SetTextVariable("KING", victim.MapFaction.Name).SetTextVariable("REL", victim.GetRelationWithPlayer()));
                                            }
                                            // These text variables are global through
                                            // MBTextManager, so they must be set before the
                                            // conversation opens.
                                            MBTextManager.SetTextVariable("CONTR_GOLD", new TextObject("{=FoSafHou53}We will pay you {PAY}{GOLD_ICON} upon completion.").SetTextVariable("PAY", reward));
                                            // Key 202 starts again at 0 for each accepted
                                            // contract.
                                            _crimeValue.Remove(202);
                                            _crimeValue.Add(202, 0);
                                            // The conversation partner is the giver faction
                                            // culture's elite basic troop, not the giver hero.
                                            CampaignMapConversation.OpenConversation(new ConversationCharacterData(CharacterObject.PlayerCharacter, null, noHorse: false, noWeapon: false, noArmor: false, noBanner: false), new ConversationCharacterData(giver.MapFaction.Culture.EliteBasicTroop, null));
                                        }, null), true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Member heroes not at full health gain heroesHealingValue. Hero prisoners gain a fixed 1,
        /// whatever the argument is.
        /// </summary>
        public static void HealHeroes(MobileParty mobileParty, int heroesHealingValue)
        {
            int healingValue = heroesHealingValue;
            TroopRoster memberRoster = mobileParty.MemberRoster;
            TroopRoster prisonRoster;
            // The TotalHeroes check skips the roster walk when the party holds no heroes.
            if (memberRoster.TotalHeroes > 0)
            {
                for (int i = 0; i < memberRoster.Count; i++)
                {
                    // HeroObject is null for regular troops, so regulars are skipped.
                    Hero characterHero = memberRoster.GetCharacterAtIndex(i).HeroObject;
                    if (characterHero != null && !characterHero.IsHealthFull())
                    {
                        characterHero.Heal(healingValue, addXpToTraining: false);
                    }
                }
            }
            prisonRoster = mobileParty.PrisonRoster;
            if (prisonRoster.TotalHeroes > 0)
            {
                for (int i = 0; i < prisonRoster.Count; i++)
                {
                    Hero characterHero2 = prisonRoster.GetCharacterAtIndex(i).HeroObject;
                    if (characterHero2 != null && !characterHero2.IsHealthFull())
                    {
                        characterHero2.Heal(1, addXpToTraining: false);
                    }
                }
            }
        }

        /// <summary>
        /// Turns up to heal wounded regulars back into healthy ones. The walk starts at a random
        /// roster index and wraps around, so the stacks that recover change from call to call.
        /// </summary>
        public static void LadsHealRoutine(MobileParty mobileParty, int heal)
        {
            if (mobileParty != null && heal > 0)
            {
                TroopRoster memberRoster = mobileParty.MemberRoster;
                // Returns early when no regular is wounded.
                if (memberRoster.TotalWoundedRegulars == 0)
                {
                    return;
                }
                int num = heal;
                int val = MBRandom.RandomInt(memberRoster.Count);
                for (int i = 0; i < memberRoster.Count && num > 0; i++)
                {
                    // For example, with Count 4 and a start of 2, the stacks are visited in the
                    // order 2, 3, 0, 1.
                    int currentIndex = (val + i) % memberRoster.Count;
                    if (memberRoster.GetCharacterAtIndex(currentIndex).IsRegular)
                    {
                        // The amount healed from a stack is capped by both what is left and that
                        // stack's wounded. For example, with heal 10 and 3 wounded, 3 recover and
                        // 7 remain for the next regular stack.
                        int num2 = MathF.Min(num, memberRoster.GetElementWoundedNumber(currentIndex));
                        if (num2 > 0)
                        {
                            // The total change is 0 and the wounded change is negative, so the
                            // stack size stays the same and only its wounded count drops.
                            memberRoster.AddToCountsAtIndex(currentIndex, 0, -num2, 0, withUpgradeTracking: true);
                            num -= num2;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Runs once per campaign day. The base logic branches on whether the base is a town or a
        /// hideout, and the food warning covers both branches.
        /// </summary>
        private void DailyTickF()
        {
            CharacterObject charc;
            if (_agentsParty != null)
            {
                charc = MBObjectManager.Instance.GetObject<CharacterObject>("fb_saboteur_tier_1");
                if (_agentsParty != null && _agentsParty.MemberRoster.Contains(charc))
                {
                    // A positive difference means at least one non-saboteur is in the roster.
                    if (_agentsParty.MemberRoster.TotalManCount - _agentsParty.MemberRoster.GetTroopCount(charc) > 0)
                    {
                        List<TroopRosterElement> toRem = _agentsParty.MemberRoster.GetTroopRoster();
                        // Calls RemoveTroop on the first entry whose character is not the saboteur
                        // and stops there. One saboteur is then added, so the party moves toward
                        // saboteurs a step each day.
                        foreach (TroopRosterElement element in toRem)
                        {
                            if (element.Character != charc)
                            {
                                _agentsParty.MemberRoster.RemoveTroop(element.Character);
                                break;
                            }
                        }
                        _agentsParty.MemberRoster.AddToCounts(charc, 1);
                    }
                }
            }
            // While key 301 is positive, a point moves each day from 301 to 300. For example,
            // 301=3 with no 300 becomes 301=2 and 300=1.
            if (_crimeValue.TryGetValue(301,out int uhu))
            {
                if (_crimeValue.TryGetValue(301, out int qaa) && qaa > 0)
                {
                    _crimeValue[301] = qaa - 1;
                    _crimeValue.TryGetValue(300, out qaa);
                    _crimeValue[300] = qaa + 1;
                }
            }
            // Keys 311 and 310 follow the same daily transfer.
            if (_crimeValue.TryGetValue(311, out uhu))
            {
                if (_crimeValue.TryGetValue(311, out int hjg) && hjg > 0)
                {
                    _crimeValue[311] = hjg - 1;
                    _crimeValue.TryGetValue(310, out hjg);
                    _crimeValue[310] = hjg + 1;
                }
            }
            // The base logic needs both the base settlement and its party.
            if (_crimebase != null && _crimebprty != null)
            {
                if (_crimebase.IsTown)
                {
                    if (PaymasterCond())
                    {
                        _crimeValue.TryGetValue(12, out int rredc);
                        // The item cap is 100 plus 5 per point of key 12, for example 120 when key
                        // 12 is 4. Key 11 must be present.
                        if (_crimeValue.ContainsKey(11) && ItemRosterCount(_crimebprty.ItemRoster) < (100 + (rredc * 5)))
                        {
                            // Food is drawn from the base town's own stock.
                            ItemRosterElement itemFood = _crimebase.ItemRoster.GetRandomElementWithPredicate((ItemRosterElement x) => x.EquipmentElement.Item.IsFood);
                            if (!itemFood.IsEmpty)
                            {
                                int qaix = _partnershipList.Count((string s) => GangRelaCheck(Settlement.FindFirst((Settlement x) => x.StringId == s)));
                                int eeaga = _territoryList.Count();
                                // The upper bound of RandomInt is exclusive, so the amount falls
                                // between 0 and the territory count plus the qualifying
                                // partnerships.
                                _crimebprty.ItemRoster.AddToCounts(itemFood.EquipmentElement.Item, MBRandom.RandomInt(0, eeaga + qaix + 1));
                            }
                        }
                    }
                }
                else if (_crimebase.IsHideout)
                {
                    // Makes sure keys 1000 and 1001 exist with 0. The variable rbp is reused for a
                    // different value right after.
                    if(!_crimeValue.TryGetValue(1000, out int rbp))
                    {
                        _crimeValue.Add(1000, 0);
                    }
                    if (!_crimeValue.TryGetValue(1001, out rbp))
                    {
                        _crimeValue.Add(1001, 0);
                    }
                    rbp = LadsWound();
                    if (rbp > 0)
                    {
                        // The number wounded falls between 0 and LadsWound() minus 1. Any
                        // exception from the wounding call is swallowed.
                        int flmhw = MBRandom.RandomInt(0, rbp);
                        if (flmhw > 0)
                        {
                            try
                            {
                                _crimebprty.MemberRoster.WoundNumberOfTroopsRandomly(flmhw);
                            }
                            catch { }
                        }
                    }
                    // The heal amount falls between 0 and LadsHeal() inclusive.
                    LadsHealRoutine(_crimebprty, MBRandom.RandomInt(0, LadsHeal()+1));
                    int bosx = SlaveDeath();
                    int bosy = SlavesEscape();
                    // Deaths fall between bosx/4 and bosx minus 1, and escapes between bosy/2 and
                    // bosy. For example, bosx 8 and bosy 3 give 2 to 7 deaths and 1 to 3 escapes,
                    // and their sum goes in the second argument.
                    int sre = MBRandom.RandomInt(bosx / 4, bosx);
                    int sra = MBRandom.RandomInt(bosy / 2, bosy + 1);
                    PrisonersVirtualLogic(0, sre + sra);
                    // Key 560 holds the safe house level, which reads as 0 when the key is absent.
                    // Key 561 holds the accumulated XP.
                    _crimeValue.TryGetValue(560, out int gffd);
                    if (gffd < 3)
                    {
                        _crimeValue.Remove(553);
                        _crimeValue.Add(553, 5);
                        _crimeValue.TryGetValue(561, out int fda);
                        _crimeValue[561] = fda + SafeHouseXP();
                        // 4000 XP reaches level 3 from any lower level, so a large gain can skip
                        // level 2.
                        if (_crimeValue[561] >= 4000)
                        {
                            _crimeValue[560] = 3;
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx44}Your safe house is now level {VAL}.").SetTextVariable("VAL", 3).ToString(), Colors.Green));
                        }
                        else
                        {
                            if (gffd < 2)
                            {
                                // 1500 XP gives level 2 only while the current level is below 2,
                                // so the level 2 message shows once.
                                if (_crimeValue[561] >= 1500)
                                {
                                    _crimeValue[560] = 2;
                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx44}Your safe house is now level {VAL}.").SetTextVariable("VAL", 2).ToString(), Colors.Green));
                                }
                            }
                        }
                    }
                    else
                    {
                        // At level 3, key 553 is set to 10 instead of 5.
                        _crimeValue.Remove(553);
                        _crimeValue.Add(553, 10);
                    }
                    int seeei = 0;
                    int aosho = 0;
                    int monq = 0;
                    float saesa = 0f;
                    // BandStrength fills the ref counters that the following steps use.
                    int xxx = BandStrength(ref seeei, ref aosho, ref monq, ref saesa);
                    if (xxx > 0)
                    {
                        // Troop experience for the base party is capped at 30 per day.
                        Ladsxp(_crimebprty, Math.Min(monq, 30));
                        FourbBanditBehavior.BanditsDiploLogic(_crimebase.Culture.StringId, _crimebase.Culture.Name.ToString(), xxx, false, 0, false, false);
                        if(aosho > 1)
                        {
                            // When aosho is above 1, between 0 and aosho minus 1 prisoners go in
                            // the first argument of PrisonersVirtualLogic.
                            int released = MBRandom.RandomInt(0, aosho);
                            PrisonersVirtualLogic(released, 0);
                        }
                    }
                    // The food cap is the base cap times the level, so a level 0 base is never
                    // restocked here.
                    if (_crimebprty.ItemRoster.TotalFood < FourbBanditBehavior._baseFoodCap * gffd)
                    {
                        // ServingFood adds to the daily restock only from level 2 up.
                        int dger = seeei + (gffd > 1 ? ServingFood() : 0);
                        if (dger > 0)
                        {
                            ItemRosterElement itemFood = SettlementHelper.FindNearestTown().ItemRoster.GetRandomElementWithPredicate((ItemRosterElement x) => x.EquipmentElement.Item.IsFood);
                            if (!itemFood.IsEmpty)
                            {
                                _crimebprty.ItemRoster.AddToCounts(itemFood.EquipmentElement.Item, dger);
                            }
                        }
                    }
                }
                // The warning repeats on every day the stock stays empty.
                if (_crimebprty.ItemRoster.TotalFood == 0)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov90xx36}Your base is out of food!").ToString(),Colors.Red));
                }
            }
            if(_pickvictims != null)
            {
                // _pickvictims is emptied every day.
                _pickvictims.Clear();
            }

            // Scheme 7 resolves once its start time is more days ago than key 740 and key 741 is
            // absent. Scheme 8 uses keys 840 and 841 the same way.
            if (_crimeValue.ContainsKey(740) && !_crimeValue.ContainsKey(741) && _campaignTimeDictio.ContainsKey(7) && _campaignTimeDictio[7].ElapsedDaysUntilNow > _crimeValue[740])
            {
                FSchMain(7);
                string tex = "<img src=\"General\\Icons\\icon_story_quest_active_square\" extend=\"8\">";
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSchRm08}{ICON}Check your scheme results!").SetTextVariable("ICON", tex).ToString()));
            }
            if (_crimeValue.ContainsKey(840) && !_crimeValue.ContainsKey(841) && _campaignTimeDictio.ContainsKey(8) && _campaignTimeDictio[8].ElapsedDaysUntilNow > _crimeValue[840])
            {
                FSchMain(8);
                string tex = "<img src=\"General\\Icons\\icon_story_quest_active_square\" extend=\"8\">";
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSchRm08}{ICON}Check your scheme results!").SetTextVariable("ICON", tex).ToString()));
            }
            // Key 95 lasts until the next daily tick at most.
            if (_crimeValue.TryGetValue(95, out _))
            {
                _crimeValue.Remove(95);
            }
        }


        /// <summary>
        /// Adds up the Amount of every element, for example 3 grain and 5 meat give 8. A null or
        /// empty roster returns 0.
        /// </summary>
        public static int ItemRosterCount(ItemRoster itemrost)
        {
            if (itemrost != null && itemrost.Any())
            {
                List<int> list1 = new List<int>();
                foreach (ItemRosterElement element in itemrost)
                {
                    list1.Add(element.Amount);
                }
                if (list1.Any())
                {
                    return list1.Sum();
                }
                else
                {
                    return 0;
                }
            }
            return 0;
        }


    }
}
