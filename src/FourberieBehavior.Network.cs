/*
 * Scores the player's network inside a kingdom, turns it into success chances for schemes against
 * a stored target, and lets the player make a companion a settlement's gang leader. SchemeNet adds
 * up seven per-kingdom scores, and the entry under key 500 of _crimeValue decides which of them
 * count and how much each is worth. SchemeBaNet and SchemeSucc add that total to SchemeBase, which
 * scores the hero stored under "enforcer", then cap the sum at 90 and adjust it for the target and
 * the scheme. All methods read static shared state, and CompaToGangLeader also writes to
 * _stringHeroDico and _assignedGl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fourberie;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;


namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Shows a single-choice picker of companions and, on confirmation, turns the chosen hero
        /// into the settlement's gang leader and records it in _assignedGl under the settlement's
        /// StringId.
        /// </summary>
        public static void CompaToGangLeader(Settlement set)
        {
            List<InquiryElement> list = new List<InquiryElement>();
            // First source of candidates: companion heroes in the main party's roster, without the
            // player.
            foreach (TroopRosterElement item in MobileParty.MainParty.MemberRoster.GetTroopRoster().Where((TroopRosterElement m) => m.Character.IsHero && m.Character.HeroObject.IsPlayerCompanion))
            {
                CharacterObject character = item.Character;
                if (!character.IsPlayerCharacter)
                {
                    string hint = CompaToGlCheck(character.HeroObject);
                    string childe = new TextObject("{=FoCrimEnt82}Roguery: {ROG}  ").SetTextVariable("ROG", character.GetSkillValue(DefaultSkills.Roguery).ToString()).SetTextVariable("TAC", character.GetSkillValue(DefaultSkills.Tactics).ToString()).ToString();
                    // An entry can be picked only when CompaToGlCheck returns an empty string.
                    // Otherwise its text is shown as the hint instead of the Roguery line.
                    list.Add(new InquiryElement(character.HeroObject, character.Name.ToString(), new ImageIdentifier(CampaignUIHelper.GetCharacterCode(character, true)), hint == "", hint == "" ? childe : hint));
                }
            }
            // Second source: companions staying in a non-hideout settlement who are neither values
            // in _stringHeroDico nor governors.
            if (set != null && !set.IsHideout)
            {
                foreach (Hero item2 in (List<Hero>)set.HeroesWithoutParty)
                {
                    if (item2.IsPlayerCompanion && !_stringHeroDico.ContainsValue(item2) && item2.GovernorOf == null)
                    {                       
                        string hint = CompaToGlCheck(item2);
                        string childe = new TextObject("{=FoCrimEnt82}Roguery: {ROG}  ").SetTextVariable("ROG", item2.GetSkillValue(DefaultSkills.Roguery).ToString()).SetTextVariable("TAC", item2.GetSkillValue(DefaultSkills.Tactics).ToString()).ToString();
                        string hint2 = new TextObject("{=FoAgeOp03}Staying in this settlement").ToString();
                        list.Add(new InquiryElement(item2, item2.Name.ToString(), new ImageIdentifier(CampaignUIHelper.GetCharacterCode(item2.CharacterObject, true)), hint == "", hint == "" ? childe + newl?.ToString() + hint2 : hint));
                    }
                }
            }
            string titleText = new TextObject("{=Fov12xx30}Choose a companion.").ToString();
            string text = new TextObject("{=FoCom58}Continue").ToString();
            string text2 = new TextObject("{=Fov12xx31}You will convert one of your companion into a gang leader to manage this town. This action is irreversible, so choose wisely.{newline}It will take a few days before the new gang leader becomes active.").ToString();
            // The picker needs exactly one choice (min 1, max 1), so the callback only reads the
            // first element.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText, text2, list, isExitShown: true, 1, 1, text, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any())
                {
                    InformationManager.HideInquiry();
                    Hero compassign = args.Select((InquiryElement element) => element.Identifier as Hero).First();
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx32}You have promoted {COMPA} to gang leader.").SetTextVariable("COMPA", compassign.ToString()).ToString()));
                    // Every _stringHeroDico key that points to the chosen hero is removed. This
                    // lets a hero who held several roles lose all of them, and the keys are copied
                    // into a list first so the dictionary can be changed while looping.
                    if (_stringHeroDico.ContainsValue(compassign))
                    {
                        foreach (var item3 in _stringHeroDico.Where(x => x.Value == compassign).ToList())
                        {
                            _stringHeroDico.Remove(item3.Key);
                        }
                    }
                    // A companion picked from the party is taken out of the roster and placed in
                    // the settlement. One already staying there is left where it is.
                    if (!set.HeroesWithoutParty.Contains(compassign))
                    {
                        PartyBase.MainParty.MemberRoster.RemoveTroop(compassign.CharacterObject);
                        EnterSettlementAction.ApplyForCharacterOnly(compassign, set);
                    }
                    // Remove comes before Add because Dictionary.Add throws when the key already
                    // exists. This way a new gang leader replaces the old entry for the same
                    // settlement.
                    _assignedGl.Remove(set.StringId);
                    _assignedGl.Add(set.StringId, compassign.StringId);
                    compassign.CompanionOf = null;
                    compassign.ChangeState(Hero.CharacterStates.Active);
                    compassign.BornSettlement = Settlement.CurrentSettlement;
                    compassign.Culture = set.Culture;
                    compassign.SetNewOccupation(Occupation.GangLeader);
                    compassign.AddPower(400f);
                    compassign.SupporterOf = Clan.PlayerClan;
                    HeroHelper.GetRandomClanForNotable(compassign);
                    // The relation is raised to 50 only when it is below 40. A hero at 45, for
                    // example, keeps 45.
                    if (compassign.GetRelationWithPlayer() < 40f)
                    {
                        CharacterRelationManager.SetHeroRelation(compassign, Hero.MainHero, 50);
                    }
                    // Every alley of the current settlement is given to the new gang leader.
                    foreach (Alley ownedAlley in Settlement.CurrentSettlement.Alleys)
                    {
                        ownedAlley.SetOwner(compassign);
                    }
                    // The screen switches to the "town_fourberie" menu and refreshes the context,
                    // if one exists, so the new state is shown.
                    GameMenu.SwitchToMenu("town_fourberie");
                    if (Campaign.Current.CurrentMenuContext != null)
                    {
                        Campaign.Current.CurrentMenuContext.Refresh();
                    }
                }
            }, null));
        }
        /// <summary>
        /// Returns the campaign time stored under key 500 as text, or null when no entry is there.
        /// </summary>
        public static string FSinceBase()
        {
            string result = null;
            if (_campaignTimeDictio.TryGetValue(500, out var value)) result = value.ToString();
            return result;
        }

        /// <summary>
        /// Counts notables in the kingdom's settlements who are friends of the player. When the
        /// key-500 value is 1, gang leaders weigh three times as much; otherwise every notable
        /// counts twice. Example: 4 notables and 2 gang leaders give 4+6=10 in the first case and
        /// (4+2)*2=12 in the other.
        /// </summary>
        public static int TotNotaFriendNet(Kingdom king)
        {
            int gls = 0;
            int notas = 0;
            foreach (Settlement item in (List<Settlement>)king.Settlements)
            {
                if (item != null) { foreach (Hero note in (List<Hero>)item.Notables) { if (note != null && note.IsFriend(Hero.MainHero)) { if (note.IsGangLeader) gls++; else notas++; } } }
            }
            // When key 500 is missing, TryGetValue leaves value at 0, so the method takes the
            // second branch.
            _crimeValue.TryGetValue(500, out var value);
            if (value == 1) { return (notas + gls * 3) ; }
            else return ((notas + gls)*2);
            
        }
        public static int TotClanFriendNet(Kingdom king)
        {            
            // Non-bandit clans of this kingdom whose relation with the player clan is above 10.
            // Each is worth 5, and none count when the key-500 value is 1.
            int count = Clan.NonBanditFactions.Count((Clan x) => x.Kingdom == king && x.GetRelationWithClan(Clan.PlayerClan) > 10);
           _crimeValue.TryGetValue(500, out var value);
            if (value == 1) return 0;
            else  return count * 5;
        }
        public static int TotKingAlleyowned(Kingdom king)
        {
            // The player's alleys in settlements whose owner clan belongs to this kingdom, 5
            // points each, counted only when the key-500 value is 1.
            int count = Hero.MainHero.OwnedAlleys.Count((Alley x) => x.Settlement.OwnerClan.Kingdom != null && x.Settlement.OwnerClan.Kingdom == king);
            _crimeValue.TryGetValue(500, out var value);
            if (value == 1) return count * 5;
            else return 0;
        }
        public static int TotKingTownNet(Kingdom king)
        {
            int assign = 0;
            int accomm = 0;
            // Because of the else-if, a settlement counts once at most. A settlement in
            // _assignedGl adds 15 through accomm. One that is only in _partnershipList and passes
            // GangRelaCheck adds 5 through assign. Example: 2 of the first kind and 1 of the
            // second give 35.
            foreach (Settlement item in king.Settlements)
            {
                if (_assignedGl.ContainsKey(item.StringId)) accomm += 1;
                else if (_partnershipList.Contains(item.StringId) && GangRelaCheck(item)) assign += 1;
            }
            _crimeValue.TryGetValue(500, out var value);
            if (value == 1) return assign * 5 + accomm * 15;
            else return 0;
        }
        public static int TotKingEmiNet(Kingdom king)
        {
            // Counts settlements in the kingdom where at least one hero without a party passes
            // IsPlayerClanMember. Each is worth 15 unless the key-500 value is 1.
            int count = king.Settlements.Count((Settlement s) => s.HeroesWithoutParty.Any((Hero h) => IsPlayerClanMember(h)));
            _crimeValue.TryGetValue(500, out var value);
            if (value == 1) return 0;
            else return count * 15;
        }
        public static int TotKingHideoutNet(Kingdom king)
        {
            _crimeValue.TryGetValue(500, out var value);

            if (value == 1)
            {
            int score = 0;
                if (_supportedBandits.Any())
                {
                    string[] source = _supportedBandits.Keys.ToArray();
                    // Only cultures whose _supportedBandits value is above 500 count. Each spotted
                    // hideout of such a culture adds 3 when its nearest non-hideout settlement
                    // belongs to this kingdom.
                    foreach (string cult in source.Where((string x) => _supportedBandits[x] > 500))
                    {
                        foreach (Hideout item in Hideout.All.Where((Hideout x) => x.IsSpotted && x.MapFaction.Culture.StringId == cult))
                        {
                            Settlement set = SettlementHelper.FindNearestSettlement((Settlement x) => !x.IsHideout, item.Settlement);
                            if (set != null && set.OwnerClan != null && set.OwnerClan.Kingdom != null && set.OwnerClan.Kingdom == king) score += 3;
                        }
                    }
                }
              return score;
            }
            else return 0;
        }
        public static int TotKingHomesteadsNet(Kingdom king)
        {
            // Homestead points come only from the add-on, and only when Main._homesteadsInstalled
            // is set. Otherwise they are 0.
            if (!(Main._homesteadsInstalled)) return 0;
            else return HomesSteadsAddOn.getKingHomeSteadsCount(king);
        }
        
        public static int SchemeNet(Kingdom king)
        {
            if (king is null)  return 0; //should never happen except if I call the function too early
            else
            {
                // Each part returns 0 in one of the key-500 modes, so the sum mixes different
                // parts in each mode. Homesteads are the one part that counts in both.
                int gls = TotNotaFriendNet(king);
                int clans = TotClanFriendNet(king);
                int towns = TotKingTownNet(king);
                int alleys = TotKingAlleyowned(king);
                int clanstown = TotKingEmiNet(king);
                int hides = TotKingHideoutNet(king);
                int homesteads = TotKingHomesteadsNet(king);
                return gls+clans+towns+alleys+clanstown+hides+homesteads;
            }
        }
        public static int SchemeBase() // represents the difficulty of the target and my chances of success
        {
            // calculate base based on enforcer skill and attitude
            if (_stringHeroDico.TryGetValue("enforcer", out var enf))
            {
                // Skill values are divided by 10 and capped at 20, so 150 Roguery gives 15 and 250
                // Tactics gives 20. Any non-zero Valor adds 5. Negative Mercy or Honor adds 5 and
                // positive subtracts 5. Positive Calculating adds 5. The result runs from -10 to
                // 60.
                int rog = Math.Min(enf.GetSkillValue(DefaultSkills.Roguery) / 10, 20);
                int tac = Math.Min(enf.GetSkillValue(DefaultSkills.Tactics) / 10, 20);
                int valor = enf.GetTraitLevel(DefaultTraits.Valor) < 0 ? 5 : enf.GetTraitLevel(DefaultTraits.Valor) > 0 ? 5 : 0;
                int mercy = enf.GetTraitLevel(DefaultTraits.Mercy) < 0 ? 5 : enf.GetTraitLevel(DefaultTraits.Mercy) > 0 ? -5 : 0;
                int honor = enf.GetTraitLevel(DefaultTraits.Honor) < 0 ? 5 : enf.GetTraitLevel(DefaultTraits.Honor) > 0 ? -5 : 0;
                int intel = enf.GetTraitLevel(DefaultTraits.Calculating) > 0 ? 5 : 0;
                int result = rog + tac + valor + mercy + honor + intel + 0;
                return result;
            }
            else return 0; //will never happen but just in case      
        }
        public static int SchemeBaNet(int schr)
        {
            // Any schr other than 7 targets "victim8". The penalty key is schr*100+50, so 750 for
            // 7 and 850 for 8.
            string vic = schr == 7 ? "victim7" : "victim8";            
            _crimeValue.TryGetValue(schr * 100 + 50, out var value);
                //make it harder if I fail with him 
            return Math.Min(SchemeBase() + SchemeNet(_stringHeroDico[vic].Clan.Kingdom), 90) - (value * 5);
        }
        public static int SchemeSucc(int schr, int sch, bool menu) //represents the actual probability of success associated with the scheme I will use
        {
            // calculate target difficulty
            string vic = schr == 7 ? "victim7" : "victim8";
            Hero tg = _stringHeroDico[vic];
            // A clan missing from _stringClanDico leaves attack at 0. Integer division halves it,
            // so 7 takes 3 away.
            _stringClanDico.TryGetValue(tg.Clan.StringId, out var attack);
            _crimeValue.TryGetValue(schr * 100 + 50, out var value);
            // Unlike SchemeBaNet, this adds the value stored under schr*100+50 instead of
            // subtracting five times it.
            int samclan = Math.Min(SchemeBase() + SchemeNet(_stringHeroDico[vic].Clan.Kingdom), 90)-attack/2 + value;
            int fiefs = tg.Clan.Fiefs.Count();
            int intel = tg.GetTraitLevel(DefaultTraits.Calculating) < 0 ? 5 : 0;
            int loyal = tg.Spouse != null ? 5 : 0;
            int fam = tg.Children.Count() > 0 ? 5 : 0;
            int liege = tg.IsFactionLeader ? -20 : 0;
            int chef = tg.Clan.Leader == tg ? -15 : 0;
            int valor = tg.GetTraitLevel(DefaultTraits.Valor) < 0 ? -5 : 0;
            int intel2 = tg.GetTraitLevel(DefaultTraits.Calculating) > 0 ? -5 : 0;
            int charity = tg.GetTraitLevel(DefaultTraits.Generosity) < 0 ? -5 : 0;
            int honor = tg.GetTraitLevel(DefaultTraits.Honor) > 0 ? -20 : 0;

            // Each scheme adds up its own set of target modifiers onto samclan and caps the sum at
            // 90. With menu false, the call also gives the player trait XP, so display code passes
            // true to read the chance without that side effect.
            if (sch == 1) //channel rats
            {
                if (!menu)
                {
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -2);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -2);
                }
                int result = Math.Min(samclan + fiefs + intel + loyal + fam + valor, 90);
                return result;
            }
            if (sch == 2)  //falsely accuse
            {
                if (!menu)
                {
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5);
                }
                int result = Math.Min(samclan + fiefs + intel + loyal + fam + liege + chef + charity, 90);
                return result;
            }
            if (sch == 3)  //execute directly
            {
                if (!menu)
                {
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -10);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -10);
                }
                int result = Math.Min(samclan + intel + liege + chef + valor + intel2, 90);
                return result;
            }
            if (sch == 4) //Blood money *
            {
               
                if (!menu)
                {
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Calculating, 1);
                }
                // Example: clan gold of 20000 gives poor 10 and rich 0. Gold of 50000 gives poor 0
                // and rich -20. Gold of exactly 30000 gives 0 for both, because the checks are
                // strict.
                int poor = tg.Clan.Gold < 15000 ? 20 : tg.Clan.Gold < 30000 ? 10 : 0;
                int rich = tg.Clan.Gold > 60000 ? -40 : tg.Clan.Gold > 45000 ? -20 : tg.Clan.Gold > 30000 ? -10 : 0;
                int result = Math.Min(samclan + honor + poor + rich, 90);
                return result;
            }
            if (sch == 5)  //indirect route repr
            {
                if (!menu)
                {
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -2);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -2);
                }
                int result = Math.Min(samclan + intel + liege + chef + valor + intel2, 90);
                return result;
            }
            if (sch == 6) // indirect route evi
            {
                if (!menu)
                {
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -10);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -10);
                }
                int result = Math.Min(samclan + intel + liege + chef + valor + intel2, 90);
                return result;
            }
            // A scheme number outside 1 to 6 returns 0 and gives no trait XP.
            return 0;

        }
    }
}
