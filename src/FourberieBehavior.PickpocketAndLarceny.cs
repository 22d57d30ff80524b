/*
 * Runs the player's petty-crime jobs. Dialogue conditions decide who can be pickpocketed, robbed
 * or fought, and consequence methods pay out gold, items, crime and relation changes. State lives
 * in keyed dictionaries: _crimeValue holds integer counters and stage codes under fixed keys,
 * _stringHeroDico holds the hero behind each job, and _larcenyDailyTiming records when a
 * settlement was last robbed. Key 105 is the shared larceny stage, read by the horse trader,
 * barber, blacksmith and bodyguard checks and by AfterMathMessenger, which settles the job and
 * then removes both that key and its messenger. PickDiagConse rolls PickDiceRog and on success
 * calls PickAction, which also counts key 97 down toward a pickpocket job reward.
 */
using SandBox;
using SandBox.Conversation;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.BarterSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.Siege;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Settles a finished larceny job. kind picks the gold direction: true takes pay from the
        /// player, and false gives pay to the player. relgl goes to the job's messenger if it is
        /// still alive and in a settlement, relnot goes to the current settlement's notables chosen
        /// by the stage in key 105, and crime goes to the settlement's faction. Roguery gains 100
        /// XP either way. The messenger and key 105 are removed at the end, so the stage-based
        /// dialogue checks stop matching.
        /// </summary>
        private void AfterMathMessenger(bool kind, int relnot, int relgl, int pay, float crime)
        {
            int _waitingdate;
            // A missing key leaves _waitingdate at 0, which the notable loop below treats the same
            // as stage 0.
            _crimeValue.TryGetValue(105, out _waitingdate);
            Settlement _jobsettlement = Settlement.CurrentSettlement;
            Hero _messenger;

            if (_stringHeroDico.TryGetValue("jobMessenger", out _messenger))
            {
                Hero _jobmessenger;
                if (_stringHeroDico.TryGetValue("jobMessenger", out _jobmessenger) && _jobmessenger.IsAlive && _jobmessenger.CurrentSettlement is not null)
                {
                    ChangeRelationAction.ApplyPlayerRelation(_jobmessenger, relgl, true, true);


                }
            }
            // Crime is added only against a kingdom the player does not lead. Clans outside a
            // kingdom, rebel clans and the player's own faction get none, and a zero or negative
            // crime value is skipped.
            if (crime > 0 && _jobsettlement.OwnerClan is not null && _jobsettlement.OwnerClan.Kingdom is not null && !_jobsettlement.OwnerClan.IsRebelClan && _jobsettlement.OwnerClan.MapFaction.Leader != Hero.MainHero)
            {
                ChangeCrimeRatingAction.Apply(_jobsettlement.MapFaction, crime, true);

            }
            // Both branches move gold with no counterparty hero, so the amount is created or
            // removed rather than passed to a character.
            if (kind is true)
            {
                GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, pay, false);

            }
            else
            {
                GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, pay, false);
            }
            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100);


            // Stage 0 changes relation with merchant notables and stage 2 with artisans; any other
            // stage leaves notables untouched.
            foreach (var h in Settlement.CurrentSettlement.Notables)
            {
                if (h is not null && _waitingdate == 0 && h.IsMerchant is true)
                {
                    ChangeRelationAction.ApplyPlayerRelation(h, relnot, true, true);
                }
                if (h is not null && _waitingdate == 2 && h.IsArtisan is true)
                {
                    ChangeRelationAction.ApplyPlayerRelation(h, relnot, true, true);
                }
            }
            _stringHeroDico.Remove("jobMessenger");
            _crimeValue.Remove(105);


        }
        /// <summary>
        /// Dialogue condition for a one-to-one talk with a plain townsman or townswoman while the
        /// player is disguised inside a settlement encounter; gang leader bodyguards are excluded
        /// by their StringId.
        /// </summary>
        private bool conversation_townsperson_to_disguise_start_on_condition()
        {
            return Campaign.Current.ConversationManager.OneToOneConversationAgent is not null
                && (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Townsman
                || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Townswoman)
                && !CharacterObject.OneToOneConversationCharacter.StringId.Contains("gangleader_bodyguard")
                && PlayerEncounter.Current is not null && PlayerEncounter.InsideSettlement && Campaign.Current.IsMainHeroDisguised;
        }
        /// <summary>
        /// Rolls a pickpocket attempt on the current conversation partner. The roll is stored under
        /// key 94, replacing any earlier one, because Remove before Add avoids the duplicate-key
        /// exception. The agent is recorded in _pickvictims whether or not the roll succeeds. A
        /// result of 45 or more calls PickAction with type 1; with roguery 100 the bonus is 20, so
        /// any base draw of 25 or more succeeds.
        /// </summary>
        private void PickDiagConse() // not charm here
        {
            int _dice = Fourberie.FourberieBehavior.PickDiceRog();
            _crimeValue.Remove(94);
            _crimeValue.Add(94, _dice);
            Agent _pickedAgent = (Agent?)Campaign.Current.ConversationManager.OneToOneConversationAgent;
            _pickvictims.Add(_pickedAgent);


            if (_dice >= 45)
            {
                if (_pickedAgent is not null)
                {
                    FourberieBehavior.PickAction(_pickedAgent, 1);
                }
            }
        }
        /// <summary>
        /// Returns a draw from MBRandom.RandomInt(0, 100) plus a roguery bonus of one fifth of the
        /// skill, capped at 40. Roguery 150 gives 30, so a draw of 20 returns 50; from roguery 200
        /// upward the bonus stays at 40.
        /// </summary>
        public static int PickDiceRog()
        {
            int _random = MBRandom.RandomInt(0, 100);
            int _rogValue = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
            int _rogBonus = Math.Min(_rogValue / 5, 40);

            return _random + _rogBonus;

        }

        /// <summary>
        /// Applies a successful pickpocket on agent. type scales the coin range, while type 4 skips
        /// all loot but still counts toward the pickpocket job. The method is static, so the
        /// _stringHeroDico and _crimeValue it uses are static fields shared across instances.
        /// </summary>
        public static void PickAction(Agent agent, int type)
        {
            CharacterObject _bodyguard = (CharacterObject)agent.Character;
            // _aCity is true for bandit characters, who yield double coins; guards yield four
            // times as many.
            bool _aCity = _bodyguard.Occupation == Occupation.Bandit;
            bool _isGuard = _bodyguard.Occupation == Occupation.Guard;
            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 50); //added 50 at first try and fail too

            if (type is not 4)
            {
                // coinEx only raises the upper bound. For type 1 in a town, a civilian gives
                // RandomInt(6, 12), a bandit gives RandomInt(6, 24) and a guard gives RandomInt(6,
                // 48).
                int coinEx = 1;
                if (_isGuard)
                {
                    coinEx = 4;
                }
                else if (_aCity is true)
                {
                    coinEx = 2;
                }
                string actionName = agent.ActionSet.GetName();
                // Agents whose action set name mentions carrying or a backpack also yield grain,
                // with the count from RandomInt(1, 3), on top of any coins.
                if (actionName is not null && (actionName.Contains("carry") || actionName.Contains("backpack")))
                {

                    int numGrain = MBRandom.RandomInt(1, 3);
                    MobileParty.MainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("grain"), numGrain);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm15}You got some food{FOOD}.").SetTextVariable("FOOD", "<img src=\"General\\Icons\\Food\" extend=\"8\">").ToString()));

                }
                // Villages use a lower coin range than fortifications, and a settlement that is
                // neither yields no coins.
                if (Settlement.CurrentSettlement.IsVillage)
                {
                    int numcoin = MBRandom.RandomInt(3 * type, 7 * type * coinEx);
                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, numcoin, false);
                }
                if (Settlement.CurrentSettlement.IsFortification)
                {
                    int numcoin = MBRandom.RandomInt(6 * type, 12 * type * coinEx);
                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, numcoin, false);
                }
            }
            int i;
            Hero? jobHero;
            // While a pickpocket job is active, each call lowers its counter in key 97. A missing
            // counter reads as 0 and becomes -1.
            if (_stringHeroDico.TryGetValue("jobPickPocket", out jobHero))
            {
                int x;
                _crimeValue.TryGetValue(97, out x);
                _crimeValue[97] = x - 1;
            }
            // The reward fires only when the counter lands exactly on 0. The job entries are then
            // cleared even if the job hero has died or has no current settlement, in which case no
            // reward is given.
            if (_crimeValue.TryGetValue(97, out i) && i == 0)
            {
                Hero _curjobHero;
                if (_stringHeroDico.TryGetValue("jobPickPocket", out _curjobHero) && _curjobHero.IsAlive && _curjobHero.CurrentSettlement is not null)
                {
                    ChangeRelationAction.ApplyPlayerRelation(_curjobHero, 2, true, true);
                    // Besides the 100 to 300 gold and the Roguery and Charm XP, each completed job
                    // lowers the job hero's settlement security by 1.
                    _curjobHero.CurrentSettlement.Town.Security -= 1;
                    int coinEx = MBRandom.RandomInt(100, 300);

                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, coinEx, false);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 200);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Charm, 150);
                }
                _stringHeroDico.Remove("jobPickPocket");
                _crimeValue.Remove(97);
            }
        }
        /// <summary>
        /// Tavern fistfight condition for an undisguised player in a town. The disguised variant,
        /// fb_fistfight_cond2, also requires a townsperson partner and an active encounter inside
        /// the settlement.
        /// </summary>
        private bool fb_fistfight_cond()
        {
            if (Settlement.CurrentSettlement is not null && Settlement.CurrentSettlement.IsTown && CampaignMission.Current is not null && !Campaign.Current.IsMainHeroDisguised)
            {
                Location _location = CampaignMission.Current.Location;
                if (_location is not null && _location.StringId == "tavern")
                {
                    return Campaign.Current.ConversationManager.OneToOneConversationAgent is not null && !CharacterObject.OneToOneConversationCharacter.StringId.Contains("gangleader_bodyguard");
                }
                return false;
            }
            return false;
        }
        private bool fb_fistfight_cond2()
        {
            if (Settlement.CurrentSettlement is not null && Settlement.CurrentSettlement.IsTown && CampaignMission.Current is not null && Campaign.Current.IsMainHeroDisguised)
            {
                Location _location = CampaignMission.Current.Location;
                if (_location is not null && _location.StringId == "tavern")
                {
                    return Campaign.Current.ConversationManager.OneToOneConversationAgent is not null && !CharacterObject.OneToOneConversationCharacter.StringId.Contains("gangleader_bodyguard") && (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Townsman || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Townswoman) && PlayerEncounter.Current is not null && PlayerEncounter.InsideSettlement;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Alley thug condition. It succeeds only when the conversation agent belongs to an alley
        /// held by gangsters and the player's assigned gang leader for this settlement is still
        /// alive. If that leader owns the alley, the thug greets the player as boss. Otherwise
        /// _processchck is set and hostile lines are used. _processchck is reset first, so a true
        /// value from an earlier call does not carry over.
        /// </summary>
        private bool fb_thugalley_cond()
        {
            string compaGLstring;
            _processchck = false;

            TaleWorlds.MountAndBlade.Agent? agent = ConversationMission.OneToOneConversationAgent;
            AgentNavigator? _curagent = agent != null ? agent.GetComponent<CampaignAgentComponent>().AgentNavigator : null;
            if (_curagent?.MemberOfAlley is not null && _curagent.MemberOfAlley.State == Alley.AreaState.OccupiedByGangster)
            {
                // _assignedGl maps a settlement StringId to the assigned leader's hero StringId,
                // which is then searched for among living heroes only.
                if (_assignedGl.TryGetValue(Settlement.CurrentSettlement.StringId, out compaGLstring))
                {
                    Hero _compaGL = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == compaGLstring);

                    if (_compaGL is not null)
                    {
                        if (_curagent.MemberOfAlley.Owner == _compaGL)
                        {
                            MBTextManager.SetTextVariable("THUG_COMPA", new TextObject("{=Fov12xx18}Oi, you, what are you... Wait a sec, you're the big boss! All good 'round here..."));
                            MBTextManager.SetTextVariable("THUG_COMPAP", new TextObject("{=FoDiagm28}Good, do whatever is needed to hold the area!"));
                            MBTextManager.SetTextVariable("THUG_COMPAP2", new TextObject("{=Fov12xx19}You're lucky my goodfella needs you in this alley..."));
                        }
                        else
                        {
                            _processchck = true;
                            MBTextManager.SetTextVariable("THUG_COMPA", new TextObject("{=qT4nbaAY}Oi, you, what are you doing here?"));
                            MBTextManager.SetTextVariable("THUG_COMPAP", new TextObject("{=eQfL2UmE}None of your business."));
                            MBTextManager.SetTextVariable("THUG_COMPAP2", new TextObject("{=Fov12xx20}I'm here to put you to the sword, scum!"));
                        }
                        return true;
                    }

                }
            }
            return false;

        }
        /// <summary>
        /// Resolves a theft from a trader. It costs Honor and gains Valor, and it stamps this
        /// settlement's last-larceny time with CampaignTime.Now, overwriting any earlier stamp.
        /// Security drops by 1. The item taken depends on the trader's occupation, and the chosen
        /// roster element is kept in _fortune.
        /// </summary>
        private void grab_item_result()
        {
            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 5);
            _larcenyDailyTiming.Remove(Settlement.CurrentSettlement.StringId);
            _larcenyDailyTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
            Settlement.CurrentSettlement.Town.Security -= 1;
            int i = 0;
            // Weapons qualify at an item value from 301 to 9999, and only as one-handed or thrown.
            // Armour uses the same value band for hand, leg, head, cape and body pieces.
            static bool IsStealableWeapon(ItemRosterElement e) => e.EquipmentElement.ItemValue > 300 && e.EquipmentElement.ItemValue < 10000 && (e.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.OneHandedWeapon || e.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.Thrown);
            static bool IsStealableArmour(ItemRosterElement e) => e.EquipmentElement.ItemValue > 300 && e.EquipmentElement.ItemValue < 10000 && (e.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.HandArmor || e.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.LegArmor || e.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.HeadArmor || e.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.Cape || e.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.BodyArmor);
            switch (CharacterObject.OneToOneConversationCharacter.Occupation)
            {

                case Occupation.Weaponsmith:
                    // Each loop draws random stock until one item qualifies; the weapon and armour
                    // loops are skipped when the settlement holds no match.
                    while (i < 1 && Settlement.CurrentSettlement.ItemRoster.Any(IsStealableWeapon))
                    {
                        ItemRosterElement i_jewry = Settlement.CurrentSettlement.ItemRoster.GetRandomElement();
                        if (IsStealableWeapon(i_jewry))
                        {
                            MobileParty.MainParty.ItemRoster.AddToCounts(i_jewry.EquipmentElement.Item, 1);
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm32}You grabbed {GRAB}.").SetTextVariable("GRAB", i_jewry.EquipmentElement.Item.Name).ToString(), Colors.Green));
                            _fortune = i_jewry;
                            i++;
                        }


                    }
                    break;
                // Blacksmiths share the weaponsmith's weapon rule, so both occupations yield a
                // single one-handed or thrown weapon.
                case Occupation.Blacksmith:
                    while (i < 1 && Settlement.CurrentSettlement.ItemRoster.Any(IsStealableWeapon))
                    {
                        ItemRosterElement i_checker = Settlement.CurrentSettlement.ItemRoster.GetRandomElement();
                        if (IsStealableWeapon(i_checker))
                        {
                            MobileParty.MainParty.ItemRoster.AddToCounts(i_checker.EquipmentElement.Item, 1);
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm32}You grabbed {GRAB}.").SetTextVariable("GRAB", i_checker.EquipmentElement.Item.Name).ToString(), Colors.Green));
                            _fortune = i_checker;
                            i++;
                        }
                    }
                    break;
                case Occupation.Armorer:
                    while (i < 1 && Settlement.CurrentSettlement.ItemRoster.Any(IsStealableArmour))
                    {
                        ItemRosterElement i_checker = Settlement.CurrentSettlement.ItemRoster.GetRandomElement();

                        if (IsStealableArmour(i_checker))
                        {
                            MobileParty.MainParty.ItemRoster.AddToCounts(i_checker.EquipmentElement.Item, 1);
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm32}You grabbed {GRAB}.").SetTextVariable("GRAB", i_checker.EquipmentElement.Item.Name).ToString(), Colors.Green));
                            _fortune = i_checker;
                            i++;

                        }
                    }
                    break;
                // Any other trader yields a stack of one random Goods item, with its count from
                // RandomInt(3, 6) also stored under key 102. Draws repeat until a Goods element
                // comes up.
                default:
                    while (i < 1)
                    {
                        ItemRosterElement i_animal = Settlement.CurrentSettlement.ItemRoster.GetRandomElement();
                        if (i_animal.EquipmentElement.Item.ItemType == ItemObject.ItemTypeEnum.Goods)
                        {
                            int _animalnum = MBRandom.RandomInt(3, 6);

                            MobileParty.MainParty.ItemRoster.AddToCounts(i_animal.EquipmentElement.Item, _animalnum);
                            _crimeValue.Remove(102);
                            _crimeValue.Add(102, _animalnum);
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm32}You grabbed {GRAB}.").SetTextVariable("GRAB", i_animal.EquipmentElement.Item.Name).ToString(), Colors.Green));
                            _fortune = i_animal;
                            i++;

                        }


                    }
                    break;
            }
        }

        /// <summary>
        /// True for the five trading occupations, including the horse trader.
        /// </summary>
        private bool fb_IsTrader()
        {
            if (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Weaponsmith
        || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Armorer
        || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.GoodsTrader
        || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Blacksmith
        || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.HorseTrader)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Key 1140 takes precedence over disguise when choosing the DISG_CONV line. The condition
        /// passes only if one of the two holds and the partner is a trader.
        /// </summary>
        private bool fb_disg_conv_cond()
        {
            if (_crimeValue.ContainsKey(1140))
            {
                MBTextManager.SetTextVariable("DISG_CONV", new TextObject("{=Fov128x016}Good day to you soldier! All clear here, good to have you nearby to keep security high."));
            }
            else if (Campaign.Current.IsMainHeroDisguised)
            {
                MBTextManager.SetTextVariable("DISG_CONV", new TextObject("{=P98iCLjl}Get out of my face, you vile beggar.[if:convo_angry]"));
            }
            return ((_crimeValue.ContainsKey(1140) || Campaign.Current.IsMainHeroDisguised) && fb_IsTrader());


        }
        /// <summary>
        /// Same occupation test as fb_IsTrader but without the horse trader.
        /// </summary>
        private bool fb_IsTraderNoHorseTrader()
        {
            if (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Weaponsmith
        || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Armorer
        || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.GoodsTrader
        || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Blacksmith)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Stage 0 of key 105 targets the horse trader. Stage 1 targets the barber, stage 2 the
        /// blacksmith and stage 3 a gang leader bodyguard in a tavern.
        /// </summary>
        private bool fb_IsHorseTraderLarceny()
        {
            int i;
            if (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.HorseTrader && _crimeValue.TryGetValue(105, out i) && i == 0)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Barber larceny stage that also requires the player to be disguised.
        /// </summary>
        private bool InDisguiseSpeakingToBarber()
        {

            return Campaign.Current.IsMainHeroDisguised && fb_IsConvBarberLarceny();




        }
        /// <summary>
        /// Compares the conversation character with the barber defined by the current settlement's
        /// culture. With no current settlement the left side is null and the check fails.
        /// </summary>
        private bool fb_IsConvBarberLarceny()
        {
            int i;
            CharacterObject? _curtown = Settlement.CurrentSettlement?.Culture.Barber;
            CharacterObject _talker = CharacterObject.OneToOneConversationCharacter;

            if (_crimeValue.TryGetValue(105, out i) && i == 1 && _curtown == _talker)
            {
                return true;
            }


            return false;

        }
        private bool fb_IsBLacksmithLarceny()
        {
            int i;
            if (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Blacksmith && _crimeValue.TryGetValue(105, out i) && i == 2)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Stage 3 matches a gang leader bodyguard only while a mission runs inside a settlement
        /// and the current campaign location is the tavern.
        /// </summary>
        private bool fb_IsBdyGuardLarceny()
        {
            int i;
            if (_crimeValue.TryGetValue(105, out i) && i == 3 && CharacterObject.OneToOneConversationCharacter is not null && Mission.Current is not null && Settlement.CurrentSettlement is not null && CharacterObject.OneToOneConversationCharacter.StringId.Contains("gangleader_bodyguard"))
            {
                Location _location = CampaignMission.Current.Location;
                if (_location is not null && _location.StringId == "tavern")
                {

                    return true;
                }
            }
            return false;
        }
    }
}
