using SandBox;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    /// <summary>
    /// Builds the agents and location characters for the safehouse from the player's party and the
    /// criminal party.
    /// </summary>
    public class FourbSafeHouseSpawner
    {
        /////////////////////////NANAs////////////////////////
        public static void AddCompanionsAndClanMembersToSafehouse(Location location, string spawntag)
        {
            FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out Hero enforcer);
            foreach (TroopRosterElement enumerator in MobileParty.MainParty.MemberRoster.GetTroopRoster().Where((TroopRosterElement h) => ((BasicCharacterObject)h.Character).IsHero && !((BasicCharacterObject)h.Character).IsPlayerCharacter).ToList())
            {
                CharacterObject character = enumerator.Character;
                // The evening tag overrides every role. Otherwise, once a hero sets the tag, it
                // carries over to later heroes who match neither role.
                if (spawntag != "fb_evening")
                {
                    if (character.HeroObject == enforcer)
                    {
                        spawntag = "fb_enforcer";
                    }
                    else if (character.HeroObject.IsPlayerCompanion)
                    {
                        spawntag = "fb_companion";
                    }
                }

                AgentData agentData = new AgentData(new PartyAgentOrigin(PartyBase.MainParty, character, -1, default(UniqueTroopDescriptor), false)).Monster(FaceGen.GetBaseMonsterFromRace(((BasicCharacterObject)character).Race)).NoHorses(noHorses: true);
                location.AddCharacter(new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), spawntag, true, LocationCharacter.CharacterRelations.Neutral, null, false, false, null, false, true, true));
            }
        }
        /// <summary>
        /// Draws one troop weighted by level from the pending spawn list, using up one from its
        /// count. When the list is empty, the crime base culture's basic troop is used.
        /// </summary>
        public static AgentData TakeLadsFromTroopList()
        {
            CharacterObject rndm;
            if (FourbSafeHouseBehavior._listTroopsToSpawn.Count > 0)
            {
                List<((CharacterObject, int), float)> m = new List<((CharacterObject, int), float)>();
                foreach ((CharacterObject, int) item in FourbSafeHouseBehavior._listTroopsToSpawn)
                {
                    m.Add(((item.Item1, item.Item2), (float)item.Item1.Level));
                }

                var (sujet, index) = MBRandom.ChooseWeighted(m, out int randomindex);
                rndm = sujet;
                // A count of 1 or less removes the entry; a higher count is lowered by one.
                if (index <= 1)
                {
                    FourbSafeHouseBehavior._listTroopsToSpawn.RemoveAt(randomindex);
                }
                else
                {
                    FourbSafeHouseBehavior._listTroopsToSpawn[randomindex] = (sujet, index - 1);
                }
            }
            else 
            { 
                rndm = FourberieBehavior._crimebase.Culture.BasicTroop;
            }
            Monster monster = FaceGen.GetMonsterWithSuffix(rndm.Race, "_settlement");
            Banner secondaryBannerData = Hero.MainHero.ClanBanner;

            return new AgentData(new SimpleAgentOrigin(rndm, -1, secondaryBannerData, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(noHorses: true);
        }
        /// <summary>
        /// Moves healthy troops from the criminal party to the main party. Key 1000 is the
        /// percentage held back. For example, 40 healthy troops with 25 held back gives 30 to
        /// release.
        /// </summary>
        public static void TakeLadsFromTroopRoster()
        {
            int noobs = 0;
            List<((CharacterObject, int), float)> m = new List<((CharacterObject, int), float)>();

            foreach (TroopRosterElement troop in FourberieBehavior._crimebprty.MemberRoster.GetTroopRoster())
            {
                CharacterObject backgAssassin = troop.Character;

                int crimeroster = troop.Number - troop.WoundedNumber;
                m.Add(((backgAssassin, crimeroster), (float)backgAssassin.Level));
                noobs += crimeroster;
            }
            FourberieBehavior._crimeValue.TryGetValue(1000, out int silent);
            int liberate = noobs * (100 - silent)/100;
            // The loop stops once the count reaches 10, so the last 10 are never moved. If the
            // list empties while the count is still above 10, it never ends, because the count is
            // lowered only when the list has entries.
            while (liberate > 10)
            {
                if (m.Count > 0)
                {
                    var (sujet, index) = MBRandom.ChooseWeighted(m, out int randomindex);
                    CharacterObject _charsl = sujet;
                    // The last unit of an entry is dropped from the pool without being
                    // transferred; only the decrement branch moves a troop.
                    if (index <= 1)
                    {
                        m.RemoveAt(randomindex);
                    }
                    else
                    {
                        m[randomindex] = ((_charsl, index - 1), (float)_charsl.Level);
                        FourberieBehavior._crimebprty.MemberRoster.AddToCounts(_charsl, -1, false, 0, 0, true, -1);
                        MobileParty.MainParty.MemberRoster.AddToCounts(_charsl, 1, false, 0, 0, true, -1);
                    }
                    liberate--;
                }
            }

        }
        ////////////////////PNJs////////////////
        public static LocationCharacter CreateMasterAssassin(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            CharacterObject characterObject = MBObjectManager.Instance.GetObject<CharacterObject>("fb_assassin_master");

            Monster monstertype = FaceGen.GetMonsterWithSuffix(characterObject.Race, "_settlement");

            Tuple<string, Monster> monsterWithSuffix = new Tuple<string, Monster>(ActionSetCode.GenerateActionSetNameWithSuffix(monstertype, characterObject.IsFemale, "_villain"), monstertype);
            AgentData agentData = new AgentData(new SimpleAgentOrigin(characterObject, -1, null, default(UniqueTroopDescriptor))).Monster(monsterWithSuffix.Item2);
            return new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), "fb_agent_duel", true, relation, monsterWithSuffix.Item1, true, false, null, false, true, false);
        }
    }
}
