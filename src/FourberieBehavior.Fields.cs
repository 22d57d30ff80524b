/*
 * Holds the behavior's static state: one flag, tables that map string keys to CampaignTime values,
 * counters keyed by string or int, and lists of agents, parties and troop entries. Every field is
 * static and gets its value from its initializer. So one shared copy serves every instance of the
 * behavior, and it lasts as long as the type stays loaded, not as long as one campaign.
 */
using HarmonyLib;
using Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterCreationContent;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Buildings;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia.Items;
using TaleWorlds.CampaignSystem.ViewModelCollection.KingdomManagement.Kingdom;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.Core.ViewModelCollection.Selector;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        //??Flags & control
        public static bool _isBanditryMission = false;

        //??Dictionary<Key,Value>
        public static Dictionary<string, CampaignTime> _townScamTiming = new Dictionary<string, CampaignTime>();
        /// <summary>
        /// Like the scam table above, each of these maps a string key to a single CampaignTime.
        /// Assigning through the indexer replaces the earlier time for that key, while Add with a
        /// key already present throws.
        /// </summary>
        public static Dictionary<string, CampaignTime> _townTributeTiming = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _townExtoTiming = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _townRobTiming = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _townInsuScamTiming = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _townCarambushTiming = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _townDomiTiming = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _lastVisitSetAlley = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _larcenyDailyTiming = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _larcenyJobsTiming = new Dictionary<string, CampaignTime>();
        public static Dictionary<string, CampaignTime> _InfiltrationAlertTiming = new Dictionary<string, CampaignTime>();
        /// <summary>
        /// Counts keyed by string. A missing key has no implicit zero: reading it through the
        /// indexer throws KeyNotFoundException, while TryGetValue returns false and yields 0.
        /// </summary>
        public static Dictionary<string, int> _supportedBandits = new Dictionary<string, int>();
        public static Dictionary<string, int> _stringIntDico = new Dictionary<string, int>();
        /// <summary>
        /// Maps an int key to a CampaignTime, the same value type as the string-keyed timing tables
        /// above.
        /// </summary>
        public static Dictionary<int, CampaignTime> _campaignTimeDictio = new Dictionary<int, CampaignTime>();
        /// <summary>
        /// Keys are Hero objects, so lookups rely on Hero's own equality rather than on any string
        /// id.
        /// </summary>
        public static Dictionary<Hero, Equipment> _equipSwitch = new Dictionary<Hero, Equipment>();
        /// <summary>
        /// The riot's guard and townsfolk templates' battle gear as it was before the fight, keyed
        /// by the template's own equipment set.
        /// </summary>
        public static Dictionary<Equipment, Equipment> _riotTemplateGear = new Dictionary<Equipment, Equipment>();
        /// <summary>
        /// Maps one string to another, and holds at most one value per key.
        /// </summary>
        public static Dictionary<string, string> _assignedGl = new Dictionary<string, string>();

        //??Lists<Type>
        public static List<string> _partnerRecomList = new List<string>();
        public static List<string> _territoryList = new List<string>();
        public static List<string> _partnershipList = new List<string>();
        public static Dictionary<int, int> _crimeValue = new Dictionary<int, int>();
        public static Dictionary<string, int> _stringClanDico = new Dictionary<string, int>();
        /// <summary>
        /// Both agent lists are plain List&lt;Agent&gt;. The same agent can be added more than
        /// once, and Contains scans the whole list.
        /// </summary>
        public static List<Agent> _pickvictims = new List<Agent>();
        public static List<Agent> _talkedVictims = new List<Agent>();
        /// <summary>
        /// Starts at Vec3.Invalid, the engine's marker for no position, rather than at the origin,
        /// which is a real point.
        /// </summary>
        public static Vec3 _fightPosition = Vec3.Invalid;
        /// <summary>
        /// The two side lists start empty. Because they are static, their contents stay from one
        /// mission to the next until something clears them.
        /// </summary>
        public static List<Agent> playerSideAgents = new List<Agent>();
        public static List<Agent> opponentSideAgents = new List<Agent>();
        /// <summary>
        /// One shared TextObject that holds only a line break.
        /// </summary>
        public static TextObject newl = new TextObject("\n");
        public static List<MobileParty> _banditsFollowers = new List<MobileParty>();
        /// <summary>
        /// The main party's troops set aside while a banditry fight uses only the chosen ones
        /// (TroopCutCopy, TroopCopyBack).
        /// </summary>
        public static List<TroopRosterElement> _playerTroopsF = new List<TroopRosterElement>();
        /// <summary>
        /// Maps string keys to Hero objects, with at most one hero per key.
        /// </summary>
        public static Dictionary<string, Hero> _stringHeroDico = new Dictionary<string, Hero>();
        // _garrisonTroops represents a list that contains an absolute troop entry and its amounts
        public static readonly List<(CharacterObject, int)> _garrisonTroops = new List<(CharacterObject, int)>();
    }
}
