/*
 * Lets the player pick and launch a scheme against a hero stored under "victim7" or "victim8" in
 * _stringHeroDico, and take over a town's gang territory. SchemeSel shows a one-choice inquiry and
 * stores the picked scheme number in _crimeValue under key schr. SchemeAction then re-checks that
 * choice against the target's current state, charges gold and one agent, and rolls an outcome
 * marker into _crimeValue keys derived from schr, which AbortScheme clears. MovInChk resets gang
 * leader relations and power in the current town and registers the town as territory, or as the
 * crime base with a hidden party built by CreateVirtualParty. All of this works through shared
 * static dictionaries, so SchemeSel must run before SchemeAction for the same schr.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Library;
using TaleWorlds.SaveSystem;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// A schr of 7 reads "victim7" and any other value reads "victim8". If no hero is stored
        /// there, the inquiry still opens, with an empty list.
        /// </summary>
        public static void SchemeSel(int schr)
        {
            var armedElement = new List<InquiryElement>();
            var victim = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(victim, out Hero targetHero))
            {
                // An option is enabled only when gold is strictly above its fee, so holding
                // exactly 10000 denars leaves Scandal disabled. Bribe has no gold check here.
                var heroGoldMin = 10000;
                var agentFee = 5000;
                var heroGoldMinNL = 10000;
                var murderFee = 35000;
                var kidnapFee = 35000;
                var gold = Hero.MainHero.Gold;
                var brb = new TextObject("{=FoSchRm02}Bribe").ToString();
                var brbDesc = new TextObject("{=FoSchRm106}Increase your relation with the target by paying the requested amount of denars.  ").ToString();
                var raw = new TextObject("{=FoSchRm03}Scandal").ToString();
                var rawDesc = new TextObject("{=FoSchRm107}Target's clan influence will be nullified.{newline}They will also suffer a -10 loyalty penalty in all owned towns.  ").ToString();
                var blm = new TextObject("{=FoSchRm04}Blackmail").ToString();
                var blmDesc = new TextObject("{=FoSchRm123}Target's denars are halved.{newline}You will receive a cut of the extorted amount.  ").ToString();
                var poi = new TextObject("{=FoSchRm117}Food poisoning").ToString();
                var poiDesc = new TextObject("{=FoSchRm118}50% of troops in target's war party will become wounded.{newline}50% of party food will be destroyed.  ").ToString();
                var mur = new TextObject("{=FoSchRm05}Murder").ToString();
                var kid = new TextObject("{=Fov129x037}Kidnapping").ToString();
                var kidDesc = new TextObject("{=Fov129x040}Your target will be added as a prisoner to your party.{newline}Will impact grudge and relation regardless of success or failure.  ").ToString();
                var needLord = new TextObject("{=FoSchRm06}Clan leader only.").ToString();
                var heroValue = new TextObject("{=FoSchRm07}Clan influence must be above 200.").ToString();
                var nonOption = new TextObject("{=FoCom59}Not applicable.").ToString();
                var needWar = new TextObject("{=Fov129x041}Need to be at war.").ToString();
                var needLeader = new TextObject("{=FoSchRm119}Must lead a party.").ToString();
                var pointsCost = new TextObject("{=FoCom60}Points cost: ").ToString();
                var cost = new TextObject("{=FoAgeOp04}Spies").ToString() + ": 1";
                var cost2 = new TextObject("{=FoAgeOp05}Assassins").ToString() + ": 1";

                // The identifier strings are parsed back to ints in the callback, and SchemeAction
                // tests those numbers: 1 Scandal, 2 Blackmail, 3 Murder, 4 Bribe, 6 Kidnapping.
                // The display order does not follow the numbers.
                armedElement.Add(new InquiryElement("4", brb, null, targetHero.Clan.Leader == targetHero, brbDesc + newl + cost + newl + needLord));
                armedElement.Add(new InquiryElement("1", raw, null, (gold > heroGoldMin && targetHero.Clan.Influence > 200f), rawDesc + newl + new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", heroGoldMin) + newl + cost + newl + heroValue));
                armedElement.Add(new InquiryElement("2", blm, null, (gold > heroGoldMinNL && targetHero.Clan.Leader == targetHero), blmDesc + newl + new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", heroGoldMinNL) + newl + cost + newl + needLord));
                armedElement.Add(new InquiryElement("5", poi, null, (gold > agentFee && targetHero.IsPartyLeader), poiDesc + newl + new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", agentFee) + newl + cost + newl + needLeader));
                // When the factions are not at war, the hint shows only the war requirement in
                // place of the description and fee.
                armedElement.Add(new InquiryElement("6", kid, null, (gold > kidnapFee && targetHero.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction)), (targetHero.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction) ? kidDesc + newl + new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", kidnapFee) + newl + cost2 : needWar)));
                armedElement.Add(new InquiryElement("3", mur, null, (gold > murderFee && targetHero.CanDie(KillCharacterAction.KillCharacterActionDetail.Murdered)), (targetHero.CanDie(KillCharacterAction.KillCharacterActionDetail.Murdered) ? new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", murderFee) + newl + cost2 : nonOption)));
            }
            var victimSelection = new TextObject("{=FoSchRm01}Select a scheme").ToString();
            var continu = new TextObject("{=FoCom58}Continue").ToString();
            // Minimum and maximum selections are both 1, so an accepted answer carries exactly one
            // element. No cancel callback is given.
            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(victimSelection, "", armedElement, true,
                1,1, continu, null,
                args =>
                {
                    if (args != null && args.Any())
                    {
                        InformationManager.HideInquiry();
                        var selectedOption = args.Select(element => element.Identifier as string).First();
                        // Dictionary.Add throws on an existing key, so every key in this file is
                        // removed before it is re-added.
                        _crimeValue.Remove(schr);
                        _crimeValue.Add(schr, int.Parse(selectedOption!));
                        // These calls come after the choice is stored, so they see the new value.
                        DeleteVMLayer();
                        SchemeRoomVM();
                    }
                }, null ,"", false), false, false);
        }

        /// <summary>
        /// fee is the gold charged, time is stored for the scheme, and agents is the _crimeValue
        /// key of the agent pool that is decremented. The indexers throw KeyNotFoundException if
        /// the victim or the stored choice under schr is missing. Choice 5, food poisoning, has no
        /// re-check here.
        /// </summary>
        public static void SchemeAction(int schr, int sch, int fee, int time, int agents)
        {
            var victim = schr == 7 ? "victim7" : "victim8";
            var target = _stringHeroDico[victim];
            // This rejects only influence below 200, while SchemeSel enables Scandal only above
            // 200, so exactly 200 passes here.
            if (_crimeValue[schr] == 1 && target.Clan.Influence < 200f)
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoSchRm07}Clan influence must be above 200.").ToString(), true, false,
                    new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
            }
            else if (_crimeValue[schr] == 3 && !target.CanDie(KillCharacterAction.KillCharacterActionDetail.Murdered))
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoCom59}Not applicable.").ToString(), true, false,
                    new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
            }
            else if ((_crimeValue[schr] == 4 || _crimeValue[schr] == 2) && target != target.Clan.Leader)
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoSchRm06}Clan leader only.").ToString(), true, false,
                    new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
            }
            else if (_crimeValue[schr] == 6 && !target.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction))
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=Fov129x041}Need to be at war.").ToString(), true, false,
                    new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
            }
            else
            {
                // A missing agent key reads as 0, so the stored count becomes -1.
                _crimeValue.TryGetValue(agents, out var cost);
                _crimeValue[agents] = cost - 1;
                // For schr 7 this sets key 74 to 1 and stores time under key 740. The start time
                // goes under key 7 in _campaignTimeDictio.
                _crimeValue.Remove((schr* 10) + 4);
                _crimeValue.Add((schr * 10) + 4, 1);
                _crimeValue.Remove((schr* 100) + 40);
                _crimeValue.Add((schr * 100) + 40,  time);
                _campaignTimeDictio.Remove(schr);
                _campaignTimeDictio.Add(schr, CampaignTime.Now);
                // The fee is taken from the main hero with no receiving hero.
                GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero,null, fee, false);
                // RandomInt's upper bound is exclusive, so rand ranges over 0 to 100. If
                // SchemeSucc returns 70, sucrate is 30 and rand values 31 to 100 (70 of 101) write
                // sch under key schr*10+1.
                var sucrate = 100 - SchemeSucc(schr, sch, false);
                var rand = MBRandom.RandomInt(0, 101);

                if (rand > sucrate)
                {
                    _crimeValue.Remove((schr * 10) + 1);
                    _crimeValue.Add((schr * 10) + 1, sch);
                }
                else
                {
                    // A second independent roll picks between key schr*10+3 (raterand above 100
                    // minus SchemeBaNet) and key schr*10+2. Exactly one of keys +1, +2 or +3 is
                    // written per launch.
                    var raterand = MBRandom.RandomInt(0, 101);
                    var rate = 100 - SchemeBaNet(schr);
                    if (raterand > rate)
                    {
                        _crimeValue.Remove((schr * 10) + 3);
                        _crimeValue.Add((schr * 10) + 3, sch);
                    }
                    else
                    {
                        _crimeValue.Remove((schr * 10) + 2);
                        _crimeValue.Add((schr * 10) + 2, sch);
                    }
                }
            }
        }

        /// <summary>
        /// Removing a missing key does nothing, so this is safe to call on a scheme that never
        /// started. For schr 8 it clears keys 81 to 84, 810, 820, 830, 840, 841 and 850. It does
        /// not restore the fee or the agent count, and it leaves the choice under key schr in
        /// place.
        /// </summary>
        public static void AbortScheme(int schr)
        {
            _crimeValue.Remove((schr * 10) + 1);
            _crimeValue.Remove((schr * 10) + 2);
            _crimeValue.Remove((schr * 10) + 3);
            _crimeValue.Remove((schr * 10) + 4);
            _crimeValue.Remove((schr * 100) + 10);
            _crimeValue.Remove((schr * 100) + 20);
            _crimeValue.Remove((schr * 100) + 30);
            _crimeValue.Remove((schr * 100) + 40);
            _crimeValue.Remove((schr * 100) + 41);
            _crimeValue.Remove((schr * 100) + 50);
            _campaignTimeDictio.Remove(schr);
        }

        /// <summary>
        /// Needs Settlement.CurrentSettlement to be set. Only gang leaders among the town's
        /// notables are touched.
        /// </summary>
        private void MovInChk()
        {
            var town = Settlement.CurrentSettlement;
            foreach(Hero notable in town.Notables)
            {
                if (notable.IsGangLeader)
                {
                    // A gang leader of this town can no longer act as pit protector. Only dropping
                    // "pitProtector" shows a message.
                    if (_stringHeroDico.TryGetValue("pitProtectorTest", out var pitProtectorTest) && notable == pitProtectorTest)
                    {
                        _stringHeroDico.Remove("pitProtectorTest");
                    }
                    if (_stringHeroDico.TryGetValue("pitProtector", out var pitProtector) && notable == pitProtector)
                    {
                        _stringHeroDico.Remove("pitProtector");
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x86}You are no longer part of a stable.").ToString(), Colors.Red));
                    }
                    // _assignedGl maps a town StringId to a hero StringId. The assigned leader
                    // gets relation 50, and power below 300 is raised to 300, so power 120 gains
                    // 180.
                    if (_assignedGl.TryGetValue(town.StringId, out var assignedHeroId) && notable.StringId == assignedHeroId)
                    {
                        CharacterRelationManager.SetHeroRelation(notable, Hero.MainHero, 50);
                        if(notable.Power < 300)
                        {
                            var boostpower = 300f - notable.Power;
                            notable.AddPower(boostpower);
                        }
                    }
                    else
                    {
                        // Every other gang leader gets relation -50, and power above 10 is cut to
                        // 10, so power 45 gets AddPower(-35).
                        CharacterRelationManager.SetHeroRelation(notable, Hero.MainHero, -50);
                        if (notable.Power > 10)
                        {
                            var minuspower = 10f - notable.Power;
                            notable.AddPower(minuspower);
                        }
                    }
                }
            }
            // With no base yet, this town becomes the crime base.
            if (_crimebase == null)
            {
                var desc = new TextObject("{=Fov12xx41}You dominated the strongest local gang leader and made this town part of your territory. It's a perfect place for establishing your base.").ToString();
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom61}Move in!").ToString(), desc, true, false,
                    new TextObject("{=FoCom01}Okay").ToString(), null, () => {
                        // The town is read again when the button is pressed rather than captured
                        // earlier. Remove then Add keeps its id in _territoryList once and takes
                        // it off _partnershipList.
                        var loc = Settlement.CurrentSettlement;
                        _partnershipList.Remove(loc.StringId);
                        _territoryList.Remove(loc.StringId);
                        _territoryList.Add(loc.StringId);
                        _crimebase = loc;
                        // Key 500 flags an existing base, and its time is stored under 500 in
                        // _campaignTimeDictio.
                        _crimeValue.Remove(500);
                        _crimeValue.Add(500, 1);
                        _campaignTimeDictio.Remove(500);
                        _campaignTimeDictio.Add(500, CampaignTime.Now);

                        // The base party is created only once and reused on later moves.
                        _crimebprty ??= CreateVirtualParty("fb_crimebase_party", new TextObject("{=FoSafHou23}Your lads"));

                        DeleteVMLayer();
                        CriminalEntVM();
                        GameMenu.SwitchToMenu("town_backstreet");

                    }, null), true, false);
            }
            else
            {
                // The text ids are resolved when wrapped in a TextObject below. A hideout base
                // gets the text about promoting a companion.
                var desc = "{=Fov12xx42}You have expanded your territory. You can switch your main base from {CRIMEBASE} to this town at any time in the Criminal Enterprise menu.";
                if (_crimebase.IsHideout)
                {
                    desc = "{=Fov12xx43}You have made this town part of your territory. You need to promote a companion to manage the place.";
                }
                // The hideout text has no CRIMEBASE placeholder, so the variable only fills the
                // default text.
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom63}New territory").ToString(), new TextObject(desc).SetTextVariable("CRIMEBASE", _crimebase!.ToString()).ToString(), true, false,
                    new TextObject("{=FoCom01}Okay").ToString(), null, () => {
                        var loc = Settlement.CurrentSettlement;
                        _partnershipList.Remove(loc.StringId);
                        _territoryList.Remove(loc.StringId);
                        _territoryList.Add(loc.StringId);

                        GameMenu.SwitchToMenu("town_fourberie");

                    }, null), true, false);
            }
        }

        /// <summary>
        /// Builds a party with no component that is hidden, has its AI disabled, is marked as used
        /// by a quest, belongs to the player clan and uses the main hero's home settlement. The
        /// caller keeps the returned reference, as MovInChk does with _crimebprty.
        /// </summary>
        public static MobileParty CreateVirtualParty(string partyNameID, TextObject partyName)
        {
            var virtualParty = MobileParty.CreateParty(partyNameID, null);
            virtualParty.SetCustomName(partyName);
            virtualParty.SetCustomHomeSettlement(Hero.MainHero.HomeSettlement);
            virtualParty.SetPartyUsedByQuest(true);
            virtualParty.Ai.DisableAi();
            virtualParty.IsVisible = false;
            virtualParty.ActualClan = Clan.PlayerClan;
            return virtualParty;
        }
    }
}
