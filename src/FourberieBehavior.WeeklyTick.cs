/*
 * Runs one periodic pass over the outlaw state kept in this behavior. The int-keyed counters in
 * _crimeValue are read and written throughout, together with the per-clan scores in
 * _stringClanDico (keyed by clan StringId) and the hero roles in _stringHeroDico. The pass first
 * shifts one unit between two counters. If a paymaster is assigned, it then adds bandit troops to
 * _crimebprty, and it removes an idle _catchbandF party. Last, it prunes the clan scores and may
 * roll one hostile scheme against the player from a clan whose score is above 40. Blackmail
 * outcomes are settled later, in inquiry callbacks that run when the player answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Extensions;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;
using Helpers;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// The sections run in a fixed order: counter shift, paymaster recruitment, removal of
        /// _catchbandF, then pruning and the scheme roll. Because the removal comes before the
        /// roll, a party spawned by a scandal in this call lasts at least until the next call.
        /// </summary>
        private void WeeklyTickF()
        {
            Hero verifyHero;
            int valueCrime;
            // Moves one unit from key 321 to key 320 on each call while key 321 is positive. If
            // key 320 is absent, TryGetValue leaves poolVal at 0, so key 320 becomes 1.
            if (_crimeValue.TryGetValue(321, out valueCrime))
            {
                int poolVal;
                if (_crimeValue.TryGetValue(321, out poolVal) && poolVal > 0)
                {
                    _crimeValue[321] = poolVal - 1;
                    _crimeValue.TryGetValue(320, out poolVal);
                    _crimeValue[320] = poolVal + 1;
                }
            }
            //Paymaster songs
            if (_crimebase != null && _stringHeroDico.TryGetValue("paymaster", out verifyHero) && PaymasterCond())
            {
                // Recruitment size grows with the number of territories plus a tenth of counters
                // 21 and 31, using integer division. Example: 4 territories, key 21 = 25 and key
                // 31 = 12 give 4 + 2 + 1 = 7, so 1 to 6 troops are added, since RandomInt's upper
                // bound is exclusive.
                int strength = 0;
                strength = _territoryList.Count();
                if (_crimeValue.TryGetValue(21, out valueCrime))
                {
                    strength = strength + _crimeValue[21] / 10;
                }
                if (_crimeValue.TryGetValue(31, out valueCrime))
                {
                    strength = strength + _crimeValue[31] / 10;
                }
                // Absent keys 22 and 32 read as 0, so the roster cap below is then 50.
                int HomListT1val;
                _crimeValue.TryGetValue(22, out HomListT1val);
                int HomListT3val;
                _crimeValue.TryGetValue(32, out HomListT3val);
                // Troops are only added while _crimebprty carries food.
                if (_crimebprty != null && _crimebprty.ItemRoster.TotalFood > 0)
                {
                    // Roster cap: 50 plus a third of keys 22 and 32 combined. Example: 30 + 15
                    // gives 50 + 15 = 65 men, so no troops are added at 65 or more.
                    if (_crimebprty.MemberRoster.TotalManCount < 50 + (HomListT1val + HomListT3val) / 3)
                    {
                        // Picks a random hideout within 150 map units of _crimebase; its culture
                        // decides which bandits join.
                        Settlement hid = SettlementHelper.FindRandomSettlement(x => x.IsHideout && x.GetPosition2D.Distance(_crimebase.GetPosition2D) < 150f);
                        if (hid != null && hid.Culture != null && hid.Culture.IsBandit)
                        {
                            // First tries a non-hero bandit of level 11 or more from the hideout's
                            // own culture, then falls back to any such bandit regardless of
                            // culture.
                            var banditTroop = CharacterObject.All.GetRandomElementWithPredicate(t => (t.Occupation == Occupation.Bandit && t.Level >= 11 && t.IsHero == false && t.Culture == hid.Culture));
                            if (banditTroop == null)
                            {
                                banditTroop = CharacterObject.All.GetRandomElementWithPredicate(t => (t.Occupation == Occupation.Bandit && t.Level >= 11 && t.IsHero == false));
                            }
                            _crimebprty.AddElementToMemberRoster(banditTroop, MBRandom.RandomInt(1, strength), false);
                        }
                        else
                        {
                            // With no suitable hideout, the troop is drawn from bandits whose
                            // culture can own settlements.
                            _crimebprty.AddElementToMemberRoster(
                                CharacterObject.All.GetRandomElementWithPredicate(
                                t => (t.Occupation == Occupation.Bandit && t.Level >= 11 && t.IsHero == false && t.Culture.CanHaveSettlement))
                                , MBRandom.RandomInt(1, strength), false);
                        }
                    }
                }
            }
            //useless bandits
            if (_catchbandF != null && _catchbandF.IsActive && _catchbandF.MapEvent == null)
            {
                // The spawned party is removed as long as it is active and not in a battle. A
                // party still engaged is left for a later call.
                DestroyPartyAction.Apply(null, _catchbandF);
            }
            //Crime Cool down
            if (_stringClanDico.Any())
            {
                // treshval serves twice: a clan needs a score above 40 to scheme, and a successful
                // scheme usually subtracts 40 from its score.
                int treshval = 40;
                List<Clan> songs = new List<Clan>();
                // Iterates over a copied key array, so entries can be removed from _stringClanDico
                // inside the loop without breaking the enumeration.
                string[] array = _stringClanDico.Keys.ToArray();
                foreach (string key in array)
                {
                    // Scores whose StringId no longer matches any campaign clan are discarded.
                    var clanverif = Campaign.Current.Clans.FirstOrDefault(x => x.StringId == key);
                    if (clanverif == null)
                    {
                        _stringClanDico.Remove(key);
                    }
                    else
                    {
                        // A score is also dropped when the clan is eliminated, has no kingdom, is
                        // the player's clan, or has fallen to 2 or less. This keeps later branches
                        // from reading a null Kingdom name.
                        if (clanverif.IsEliminated || _stringClanDico[key] <= 2 || clanverif.Kingdom == null || clanverif == Clan.PlayerClan)
                        {
                            _stringClanDico.Remove(key);
                        }
                        else if (_stringClanDico[key] > treshval)
                        {
                            // Only clans still kept and scoring above 40 become candidates for a
                            // scheme.
                            songs.Add(clanverif);
                        }
                    }
                }
                //Scheme actions
                int valgold1 = 10000;
                // Costs charged to the scheming clan: valgold1 for ransack and scandal, valgold2
                // for poisoning, valgold3 for blackmail, valgold4 for murder and valgold5 for
                // kidnapping. A clan needs more gold than the cost and pays half of it.
                int valgold2 = 5000;
                int valgold3 = 10000;
                int valgold4 = 35000;
                int valgold5 = 35000;

                // Even with candidates, a scheme is attempted on only half of the calls, since
                // RandomInt(0, 2) returns 0 or 1.
                if (songs.Any() && MBRandom.RandomInt(0, 2) == 1)
                {
                    int escapemod = 0;
                    int callnum = 0;
                    if (_stringHeroDico.TryGetValue("enforcer", out verifyHero))
                    {
                        // Defence value from SchemeBase counts only while an enforcer is assigned;
                        // otherwise it stays 0.
                        callnum = SchemeBase();
                    }
                    int HomListT1dif;
                    // Key 51 widens the murder and kidnapping windows and narrows the blackmail
                    // window; an absent key reads as 0.
                    _crimeValue.TryGetValue(51, out HomListT1dif);

                    // throw1 falls in 0 to 100. It picks the scheme through the else-if ladder
                    // below, checked in order, so earlier windows win overlaps.
                    int throw1 = MBRandom.RandomInt(0, 101);

                    Clan bouquetclan = songs.GetRandomElement();
                    if (bouquetclan != null)
                    {
                        // calmDownInt is how much a foiled or skipped scheme lowers the clan's
                        // score: 5 by default, 10 if the leader has positive Mercy, 0 if negative.
                        int calmDownInt = 5;
                        //calm down more if mercy
                        if (bouquetclan.Leader != null)
                        {
                            Hero valico = bouquetclan.Leader;
                            if (valico != null)
                            {
                                int mercyval = valico.GetTraitLevel(DefaultTraits.Mercy);
                                if (mercyval > 0)
                                {
                                    calmDownInt = 10;
                                }
                                else if (mercyval < 0)
                                {
                                    calmDownInt = 0;
                                }
                            }
                        }
                        // Murder window: throw1 up to 5 plus key 51. Example: key 51 = 10 gives 0
                        // to 15.
                        if (throw1 <= (5 + HomListT1dif))
                        {
                            // Taking this branch clears key 51, so its boost to the murder and
                            // kidnapping odds resets once spent.
                            _crimeValue.Remove(51);
                            int throw2 = MBRandom.RandomInt(0, 101);
                            // The scheme succeeds when throw2 beats the player's defence, capped
                            // at 70. Example: callnum 20 and SchemeNet 30 give 50, so throw2 of 51
                            // to 100 succeeds. A sum of 90 is capped to 70, which leaves 71 to
                            // 100.
                            if (throw2 > Math.Min(callnum + SchemeNet(bouquetclan.Kingdom), 70))
                            {
                                // A clan that cannot afford the attempt takes the else path:
                                // relation loss and an early return.
                                if (bouquetclan.Gold > valgold4)
                                {
                                    // The clan leader pays half the cost, with no recipient hero.
                                    GiveGoldAction.ApplyBetweenCharacters(bouquetclan.Leader, null, valgold4 / 2);
                                    int throwD = MBRandom.RandomInt(0, 101);
                                    // Easy companion-death settings subtract 25, so the companion
                                    // path below needs an original roll of 75 or more. VeryEasy
                                    // forces 0, which rules it out.
                                    if (CampaignOptions.ClanMemberDeathChance == CampaignOptions.Difficulty.Easy)
                                    {
                                        throwD = throwD - 25;
                                    }
                                    if (CampaignOptions.ClanMemberDeathChance == CampaignOptions.Difficulty.VeryEasy)
                                    {
                                        throwD = 0;
                                    }
                                    // A companion is targeted only on a roll of 50 or more and
                                    // when battle death is not VeryEasy. Every other case falls
                                    // through to the main-hero handling.
                                    if (throwD >= 50 && CampaignOptions.BattleDeath != CampaignOptions.Difficulty.VeryEasy)
                                    {
                                        List<Hero> loafer = new List<Hero>();
                                        // Candidates are active companions that the game allows to
                                        // be murdered.
                                        foreach (Hero darling in Clan.PlayerClan.Companions.Where(x => x.IsActive && x.CanDie(KillCharacterAction.KillCharacterActionDetail.Murdered)))
                                        {
                                            loafer.Add(darling);
                                        }
                                        if (loafer.Count > 0)
                                        {
                                            Hero sweetheart = loafer[MBRandom.RandomInt(0, loafer.Count)];
                                            if (sweetheart != null)
                                            {
                                                // The message names the settlement when the victim
                                                // is inside one and omits it otherwise.
                                                if (sweetheart.CurrentSettlement != null)
                                                {
                                                    var lush = sweetheart.CurrentSettlement;
                                                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm11}Murdered").ToString(), new TextObject("{=FoSchRm12}Your companion {HERO} was murdered in {SET}! Your informants suspect that the hit was ordered by a clan of {KING}...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).SetTextVariable("HERO", sweetheart.EncyclopediaLinkWithName.ToString()).SetTextVariable("SET", lush.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm13}They will pay!").ToString(), "", null, null, ""), true, false);
                                                }
                                                else
                                                {
                                                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm11}Murdered").ToString(), new TextObject("{=FoSchRm122}Your companion {HERO} was murdered! Your informants suspect that the hit was ordered by a clan of {KING}...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).SetTextVariable("HERO", sweetheart.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm13}They will pay!").ToString(), "", null, null, ""), true, false);
                                                }
                                                KillCharacterAction.ApplyByMurder(sweetheart, null);
                                                Hero ticket;
                                                // If the murdered companion held the paymaster or
                                                // enforcer role, the role is cleared and the player
                                                // is asked to assign a new one. One hero can trip
                                                // both checks.
                                                if (_stringHeroDico.TryGetValue("paymaster", out ticket) && sweetheart == ticket)
                                                {
                                                    DeleteVMLayer();
                                                    _stringHeroDico.Remove("paymaster");
                                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSchRm14}You need to assign a clan member to the role of paymaster!").ToString()));
                                                }
                                                if (_stringHeroDico.TryGetValue("enforcer", out ticket) && sweetheart == ticket)
                                                {
                                                    DeleteVMLayer();
                                                    _stringHeroDico.Remove("enforcer");
                                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSchRm15}You need to assign a clan member to the role of enforcer!").ToString()));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no eligible companion, the main hero becomes
                                            // the target. If the hero can die, key 510 is reset to
                                            // 0 whether or not it existed before.
                                            if (Hero.MainHero.CanDie(KillCharacterAction.KillCharacterActionDetail.Murdered))
                                            {
                                                _crimeValue.Remove(510);
                                                _crimeValue.Add(510, 0);
                                            }
                                            else
                                            {
                                                // If the main hero cannot be murdered, the attempt
                                                // leaves the hero at 1 hit point instead.
                                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm16}Survivor").ToString(), new TextObject("{=FoSchRm17}You were the target of an assassination attempt. You fought well and survived, but were gravely injured in the process! Your informants suspect that the hit was ordered by a clan of {KING}...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).ToString(), true, false, new TextObject("{=FoSchRm13}They will pay!").ToString(), "", null, null, ""), true, false);
                                                Hero.MainHero.HitPoints = 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (Hero.MainHero.CanDie(KillCharacterAction.KillCharacterActionDetail.Murdered))
                                        {
                                            _crimeValue.Remove(510);
                                            _crimeValue.Add(510, 0);
                                        }
                                        else
                                        {
                                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm16}Survivor").ToString(), new TextObject("{=FoSchRm17}You were the target of an assassination attempt. You fought well and survived but got severely injured! Your informants suspect that the author is a clan of {KING}...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).ToString(), true, false, new TextObject("{=FoSchRm13}They will pay!").ToString(), "", null, null, ""), true, false);
                                            Hero.MainHero.HitPoints = 1;
                                        }
                                    }
                                    // A funded murder attempt lowers the score by 40 even when
                                    // nobody dies, for example when throwD is below 50.
                                    _stringClanDico[bouquetclan.StringId] -= treshval;
                                }
                                else
                                {
                                    // When the clan cannot pay, its leader's relation with the
                                    // player drops by 5. GrudgeDecrease runs here, and the return
                                    // skips the final call, so it runs once either way.
                                    ChangeRelationAction.ApplyPlayerRelation(bouquetclan.Leader, -5, true, false);
                                    GrudgeDecrease();
                                    return;
                                }
                            }
                            else
                            {
                                // A foiled murder lowers the score only by calmDownInt and resets
                                // key 510 to 0.
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm19}Murder attempt").ToString(), new TextObject("{=FoSchRm18}Your clan foiled a scheme! Your informants report that the {CLAN} clan were the culprits...").SetTextVariable("CLAN", bouquetclan.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm23}Those bastards!").ToString(), "", null, null, ""), true, false);
                                _stringClanDico[bouquetclan.StringId] -= calmDownInt;
                                _crimeValue.Remove(510);
                                _crimeValue.Add(510, 0);
                            }
                        }
                        else if (throw1 <= 15 + HomListT1dif && bouquetclan.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction))
                        {
                            _crimeValue.Remove(51);
                            int throw2 = MBRandom.RandomInt(0, 101);
                            if (throw2 > Math.Min(callnum + SchemeNet(bouquetclan.Kingdom), 70))
                            {
                                if (bouquetclan.Gold > valgold5)
                                {
                                    List<Hero> loafer = new List<Hero>();
                                    // Unlike murder, every companion is a candidate here, with no
                                    // activity or death filter.
                                    foreach (Hero darling in Clan.PlayerClan.Companions)
                                    {
                                        loafer.Add(darling);
                                    }
                                    if (loafer.Count > 0)
                                    {
                                        Hero sweetheart = loafer[MBRandom.RandomInt(0, loafer.Count)];
                                        if (sweetheart != null)
                                        {
                                            // The clan pays and the message shows only when
                                            // KidnappingRoutine reports success. The score still
                                            // drops by 40 at the end of this branch even without
                                            // companions or a successful kidnapping.
                                            if (KidnappingRoutine(bouquetclan.Leader, sweetheart, 0, 0))
                                            {
                                                GiveGoldAction.ApplyBetweenCharacters(bouquetclan.Leader, null, valgold5 / 2);
                                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=Fov129x037}Kidnapping").ToString(), new TextObject("{=Fov128x032}Your companion {HERO} was kidnapped! Your informants suspect that the order came from clan of {KING}...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).SetTextVariable("HERO", sweetheart.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm13}They will pay!").ToString(), "", null, null, ""), true, false);
                                                Hero stuffy;
                                                // A kidnapped paymaster or enforcer loses the role,
                                                // as with murder.
                                                if (_stringHeroDico.TryGetValue("paymaster", out stuffy) && sweetheart == stuffy)
                                                {
                                                    DeleteVMLayer(); _stringHeroDico.Remove("paymaster");
                                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSchRm14}You need to assign a clan member to the role of paymaster!").ToString()));
                                                }
                                                if (_stringHeroDico.TryGetValue("enforcer", out stuffy) && sweetheart == stuffy)
                                                {
                                                    DeleteVMLayer(); _stringHeroDico.Remove("enforcer");
                                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSchRm15}You need to assign a clan member to the role of enforcer!").ToString()));
                                                }
                                            }
                                        }
                                    }
                                    _stringClanDico[bouquetclan.StringId] -= treshval;
                                }
                                else
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(bouquetclan.Leader, -5, true, false);
                                    GrudgeDecrease();
                                    return;
                                }
                            }
                            else
                            {
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=Fov129x046}Kidnapping attempt").ToString(), new TextObject("{=FoSchRm18}Your clan foiled a scheme! Your informants report that the {CLAN} clan were the culprits...").SetTextVariable("CLAN", bouquetclan.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm23}Those bastards!").ToString(), "", null, null, ""), true, false);
                                _stringClanDico[bouquetclan.StringId] -= calmDownInt;
                            }
                        }
                        else if (throw1 <= 25)
                        {
                            int throw2 = MBRandom.RandomInt(0, 101);
                            if (throw2 > Math.Min(callnum + SchemeNet(bouquetclan.Kingdom), 70))
                            {
                                if (bouquetclan.Gold > valgold2)
                                {
                                    GiveGoldAction.ApplyBetweenCharacters(bouquetclan.Leader, null, valgold2 / 2);
                                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm109}Poisoned!").ToString(), new TextObject("{=FoSchRm110}Your party's food was poisoned. Your men need time to recover, and you had to throw away a good portion of your food... You suspect {KING}...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).ToString(), true, false, new TextObject("{=FoSchRm13}They will pay!").ToString(), "", null, null, ""), true, false);
                                    // Wounds half of the healthy troops. Any exception from the
                                    // roster call is swallowed so the food loss and score change
                                    // still happen.
                                    try { MobileParty.MainParty.MemberRoster.WoundNumberOfTroopsRandomly(MobileParty.MainParty.MemberRoster.TotalHealthyCount / 2); } catch { }
                                    // Each food stack, quest items excluded, loses half its amount
                                    // by integer division; a stack of 7 loses 3.
                                    foreach (ItemRosterElement item in PartyBase.MainParty.ItemRoster)
                                    {
                                        if (item.EquipmentElement.Item != null && !item.EquipmentElement.IsQuestItem && (item.EquipmentElement.Item.IsFood))
                                        {
                                            PartyBase.MainParty.ItemRoster.AddToCounts(item.EquipmentElement, -item.Amount / 2);
                                        }
                                    }
                                    _stringClanDico[bouquetclan.StringId] -= treshval;
                                }
                                else
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(bouquetclan.Leader, -5, true, false);
                                    GrudgeDecrease();
                                    return;
                                }
                            }
                            else
                            {
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm111}Poison attempt").ToString(), new TextObject("{=FoSchRm112}Your men arrested hostile agents. They were trying to poison your food. The {CLAN} clan seems to be behind this scheme...").SetTextVariable("CLAN", bouquetclan.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm23}Those bastards!").ToString(), "", null, null, ""), true, false);
                                _stringClanDico[bouquetclan.StringId] -= calmDownInt;
                            }
                        }
                        else if (_crimebase != null && _crimebase.IsTown && _crimeValue.TryGetValue(60, out escapemod) && escapemod > 50 && throw1 <= 45)
                        {
                            // Reuses the same defence check as the other schemes.
                            int throw2 = MBRandom.RandomInt(0, 101);
                            if (throw2 > Math.Min(callnum + SchemeNet(bouquetclan.Kingdom), 70))
                            {
                                if (bouquetclan.Gold > valgold1)
                                {
                                    GiveGoldAction.ApplyBetweenCharacters(bouquetclan.Leader, null, valgold1 / 2);
                                    // annoy records whether anything was actually taken from the
                                    // base.
                                    bool annoy = false;
                                    //retrieve some values
                                    if (_crimeValue.TryGetValue(32, out escapemod) && escapemod > 5)
                                    {
                                        _crimeValue[32] -= 5;
                                        _crimeValue[60] -= 5;
                                        annoy = true;
                                    }
                                    if (_crimeValue.TryGetValue(31, out escapemod) && escapemod > 5)
                                    {
                                        _crimeValue[31] -= 5;
                                        _crimeValue[60] -= 5;
                                        annoy = true;
                                    }
                                    if (_crimeValue.TryGetValue(22, out escapemod) && escapemod > 5)
                                    {
                                        _crimeValue[22] -= 5;
                                        _crimeValue[60] -= 5;
                                        annoy = true;
                                    }
                                    if (_crimeValue.TryGetValue(21, out escapemod) && escapemod > 5)
                                    {
                                        _crimeValue[21] -= 5;
                                        _crimeValue[60] -= 5;
                                        annoy = true;
                                    }
                                    if (_crimeValue.TryGetValue(12, out escapemod) && escapemod > 5)
                                    {
                                        _crimeValue[12] -= 5;
                                        _crimeValue[60] -= 5;
                                        annoy = true;
                                    }
                                    if (_crimeValue.TryGetValue(11, out escapemod) && escapemod > 5)
                                    {
                                        _crimeValue[11] -= 5;
                                        _crimeValue[60] -= 5;
                                        annoy = true;
                                    }
                                    // The message and the 40-point score drop happen only if some
                                    // key was reduced; otherwise the clan has paid with no effect
                                    // on its score.
                                    if (annoy)
                                    {
                                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm113}Ransacked!").ToString(), new TextObject("{=FoSchRm114}Your main base was ransacked by a large band of thugs... It is rumored that the assault was sponsored by your enemies in {KING}...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).ToString(), true, false, new TextObject("{=FoSchRm13}They will pay!").ToString(), "", null, null, ""), true, false);
                                        annoy = false;
                                        _stringClanDico[bouquetclan.StringId] -= treshval;
                                    }
                                }
                                else
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(bouquetclan.Leader, -5, true, false);
                                    GrudgeDecrease();
                                    return;
                                }
                            }
                            else
                            {
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm115}Ransack attempt").ToString(), new TextObject("{=FoSchRm116}Your lads managed to defend your main base from an assault by a large band of thugs. The {CLAN} clan seems to be behind this attack...").SetTextVariable("CLAN", bouquetclan.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm23}Those bastards!").ToString(), "", null, null, ""), true, false);
                                _stringClanDico[bouquetclan.StringId] -= calmDownInt;
                            }
                        }
                        else if (throw1 <= 65 - HomListT1dif)
                        {
                            int throw2 = MBRandom.RandomInt(0, 101);
                            if (throw2 > Math.Min(callnum + SchemeNet(bouquetclan.Kingdom), 70))
                            {
                                if (bouquetclan.Gold > valgold3)
                                {
                                    GiveGoldAction.ApplyBetweenCharacters(bouquetclan.Leader, null, valgold3 / 2);
                                    int heroGold = Hero.MainHero.Gold;
                                    // Demand is a fifth of the player's gold, capped at 150000.
                                    // Example: 20000 denars gives a demand of 4000.
                                    int amount = Math.Min(heroGold / 5, 150000);
                                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm21}Blackmailed").ToString(), new TextObject("{=FoSchRm22}Your clan has fallen victim to blackmail. The perpetrators demand you pay them {AMOUNT} denars to avoid any serious consequences. Your informants suspect that a clan of {KING} was behind this...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).SetTextVariable("AMOUNT", amount.ToString()).ToString(), true, true, new TextObject("{=FoCom24}Damn it!").ToString(), new TextObject("{=FoSchRm24}No way!").ToString(),
                                    () =>
                                    {
                                        // The accept callback runs when the player clicks, so gold
                                        // is checked again then. Too little gold counts as a
                                        // foiled scheme and lowers the score only by calmDownInt.
                                        if (Hero.MainHero.Gold < amount)
                                        {
                                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money.").ToString(), new TextObject("{=FoCom70}You don't have enough denars to finish the deal!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false, false);
                                            _stringClanDico[bouquetclan.StringId] -= calmDownInt;
                                        }
                                        else
                                        {
                                            // Paying moves the demand to the clan leader and
                                            // lowers the score by 40.
                                            GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, bouquetclan.Leader, amount);
                                            _stringClanDico[bouquetclan.StringId] -= treshval;
                                        }
                                    },
                                    () =>
                                    {
                                        // Refusing adds 10 to key 51 and 20 to the clan's score,
                                        // which raises the odds of murder or kidnapping on later
                                        // rolls.
                                        int valcrime2;
                                        _crimeValue.TryGetValue(51, out valcrime2);
                                        _crimeValue[51] = valcrime2 + 10;
                                        _stringClanDico[bouquetclan.StringId] += 20;
                                    }), true, false);
                                }
                                else
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(bouquetclan.Leader, -5, true, false);
                                    GrudgeDecrease();
                                    return;
                                }
                            }
                            else
                            {
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm20}Blackmail attempt").ToString(), new TextObject("{=FoSchRm18}Your clan foiled a scheme! Your informants report that the {CLAN} clan were the culprits...").SetTextVariable("CLAN", bouquetclan.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm23}Those bastards!").ToString(), "", null, null, ""), true, false);
                                _stringClanDico[bouquetclan.StringId] -= calmDownInt;
                            }
                        }
                        else if (throw1 <= 85)
                        {
                            int throw2 = MBRandom.RandomInt(0, 101);
                            if (throw2 > Math.Min(callnum + SchemeNet(bouquetclan.Kingdom), 70))
                            {
                                if (bouquetclan.Gold > valgold1)
                                {
                                    GiveGoldAction.ApplyBetweenCharacters(bouquetclan.Leader, null, valgold1 / 2);
                                    if (Hero.MainHero.Clan.Kingdom == null)
                                    {
                                        // Kingdomless player: crime rating in the scheming clan's
                                        // kingdom rises by 30.
                                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoOutlaw24}Wanted!").ToString(), new TextObject("{=FoOutlaw25}Your notoriety in the realm of {KING} is increasing with your criminal rating...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).ToString(), true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "", null, null, ""), true, false);
                                        ChangeCrimeRatingAction.Apply(bouquetclan.Kingdom, 30f);
                                        // A hunting party is spawned only when the crime rating
                                        // with the clan's faction exceeds 30, the player has at
                                        // most 100 men, and no _catchbandF party exists.
                                        if (bouquetclan.MapFaction.MainHeroCrimeRating > 30 && MobileParty.MainParty != null && MobileParty.MainParty.MemberRoster.TotalManCount <= 100)
                                        {
                                            if (_catchbandF == null)
                                            {
                                                // The party belongs to the bandit clan whose culture
                                                // id is "looters"; without one, nothing is spawned.
                                                Clan scenePartyC2 = Clan.BanditFactions.FirstOrDefault(t => t.Culture.StringId == "looters");
                                                if (scenePartyC2 != null)
                                                {
                                                    // Extra troops per stack scale with the player's
                                                    // party size, using a floor of 20 men. Example: 45
                                                    // men give 9 per stack; 10 men are raised to 20,
                                                    // giving 4.
                                                    int i = MobileParty.MainParty.MemberRoster.TotalManCount;
                                                    if (i < 20)
                                                    {
                                                        i = 20;
                                                    }
                                                    int spwn = i / 5;
                                                    //party creation
                                                    PartyTemplateObject cultureTemplateC = new PartyTemplateObject
                                                    {
                                                        Stacks = new MBList<PartyTemplateStack>
                                                     {
                                                            new PartyTemplateStack(CharacterObject.All.FirstOrDefault(t => !t.IsHero && t.Culture == bouquetclan.Culture && t.Occupation != Occupation.Mercenary && t.IsInfantry && t.Level == 26), 2, 5),
                                                            new PartyTemplateStack(CharacterObject.All.FirstOrDefault(t => !t.IsHero && t.Culture == bouquetclan.Culture && t.Occupation != Occupation.Mercenary && !t.IsMounted && t.IsRanged && t.Level == 26), 2, 5),
                                                            new PartyTemplateStack(CharacterObject.All.FirstOrDefault(t => !t.IsHero && t.Culture == bouquetclan.Culture && t.Occupation != Occupation.Mercenary && t.IsMounted && t.Level == 26), 5, 10),
                                                            new PartyTemplateStack(CharacterObject.All.FirstOrDefault(t => !t.IsHero && t.Culture == bouquetclan.Culture && t.Occupation != Occupation.Mercenary && t.IsInfantry && t.Level == 26), spwn, spwn),
                                                            new PartyTemplateStack(CharacterObject.All.FirstOrDefault(t => !t.IsHero && t.Culture == bouquetclan.Culture && t.Occupation != Occupation.Mercenary && !t.IsMounted && t.IsRanged && t.Level == 26), spwn, spwn),
                                                            new PartyTemplateStack(CharacterObject.All.FirstOrDefault(t => !t.IsHero && t.Culture == bouquetclan.Culture && t.Occupation != Occupation.Mercenary && t.IsMounted && t.Level == 26), spwn, spwn)
                                                     }
                                                    };

                                                    Settlement nestSurprise = Helpers.SettlementHelper.FindNearestVillage(null);

                                                    // The nearest village found with no filter is passed
                                                    // as the settlement, and the bandit clan's id plus
                                                    // "_1" becomes the party id.
                                                    _catchbandF = BanditPartyComponent.CreateLooterParty(scenePartyC2.StringId + "_1", scenePartyC2, nestSurprise, false);
                                                    // The party is placed within 20 map units of the
                                                    // player's party.
                                                    _catchbandF.InitializeMobilePartyAroundPosition(cultureTemplateC, PartyBase.MainParty.Position2D, 20f);
                                                    TextObject textround = new TextObject("{=Fov129x054}Paid Blades");
                                                    FourbBanditBehavior.InitBanditParty(_catchbandF, scenePartyC2, textround);
                                                    // Five pack horses are added to its cargo, and key
                                                    // 96 is set to 1.
                                                    _catchbandF.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("sumpter_horse"), 5);
                                                    _crimeValue.Remove(96);
                                                    _crimeValue.Add(96, 1);
                                                    // The remaining settings make it pursue the player:
                                                    // full aggressiveness, ignored by other parties for
                                                    // a day, no new AI decisions of its own, quest use
                                                    // and an engage order on the main party.
                                                    _catchbandF.Aggressiveness = 1f;
                                                    _catchbandF.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(1));
                                                    _catchbandF.Ai.SetDoNotMakeNewDecisions(true);
                                                    _catchbandF.SetPartyUsedByQuest(true);
                                                    _catchbandF.Ai.SetMoveEngageParty(PartyBase.MainParty.MobileParty);
                                                }
                                            }
                                        }
                                        // If no party exists after the spawn step, key 51 rises by
                                        // 10. A party left over from an earlier call also prevents
                                        // this increase.
                                        if (_catchbandF == null)
                                        {
                                            int song1;
                                            _crimeValue.TryGetValue(51, out song1);
                                            _crimeValue[51] = song1 + 10;
                                        }
                                    }
                                    else if (Hero.MainHero.Clan.IsUnderMercenaryService)
                                    {
                                        // Mercenary player: the crime rating in the clan's kingdom
                                        // rises by 30, with no party spawned.
                                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm25}Scandal!").ToString(), new TextObject("{=FoSchRm26}Your clan was incriminated by a scandal! Your criminal rating has increased.").ToString(), true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "", null, null, ""), true, false);
                                        ChangeCrimeRatingAction.Apply(bouquetclan.Kingdom, 30f);
                                    }
                                    else
                                    {
                                        // Vassal player: with at least 10 influence, the clan
                                        // loses a fifth of it, capped at 2000. Example: 500
                                        // influence loses 100.
                                        float songd = Hero.MainHero.Clan.Influence;
                                        if (songd >= 10f)
                                        {
                                            float song0 = Math.Min(songd / 5, 2000);
                                            Hero.MainHero.Clan.Influence -= song0;
                                        }
                                        if (Hero.MainHero.Clan.Fiefs != null)
                                        {
                                            // Only fiefs that are towns lose 10 loyalty; castles
                                            // are untouched.
                                            foreach (Town fiefie in Hero.MainHero.Clan.Fiefs.Where(s => s.IsTown))
                                            {
                                                fiefie.Loyalty -= 10;
                                            }
                                        }
                                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm25}Scandal!").ToString(), new TextObject("{=FoSchRm27}Your clan was the target of a scandal and had to use its influence to limit any serious consequences! Your informants suspect that a clan of {KING} was behind this...").SetTextVariable("KING", bouquetclan.Kingdom.Name.ToString()).ToString(), true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "", null, null, ""), true, false);
                                    }
                                    // Every funded scandal lowers the score by 40, whichever of
                                    // the three cases applied.
                                    _stringClanDico[bouquetclan.StringId] -= treshval;
                                }
                                else
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(bouquetclan.Leader, -5, true, false);
                                    GrudgeDecrease();
                                    return;
                                }
                            }
                            else
                            {
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm28}Scandal attempt").ToString(), new TextObject("{=FoSchRm18}Your clan foiled a scheme! Your informants report that the {CLAN} clan were the culprits...").SetTextVariable("CLAN", bouquetclan.EncyclopediaLinkWithName.ToString()).ToString(), true, false, new TextObject("{=FoSchRm23}Those bastards!").ToString(), "", null, null, ""), true, false);
                                _stringClanDico[bouquetclan.StringId] -= calmDownInt;
                            }
                        }
                        else
                        {
                            // Rolls of 86 to 100, and any roll no window claimed, produce no
                            // scheme and only lower the score by calmDownInt.
                            _stringClanDico[bouquetclan.StringId] -= calmDownInt;
                        }
                    }
                }
                // Runs whenever the score table was not empty at the start of this section,
                // including calls where no scheme was rolled. The early returns above make their
                // own call instead.
                GrudgeDecrease();
            }
        }
    }
}
