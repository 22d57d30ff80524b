/*
 * Runs a town pit-fight side activity: a submenu and dialog lines let the player join a gang
 * leader's stable, start their own, train, fight, and court the town owner as a patron. State
 * lives in FourberieBehavior's shared dictionaries (integer keys in _crimeValue, role names in
 * _stringHeroDico, timestamps in _campaignTimeDictio) and in static fields that
 * FourbFightClubController also reads. Campaign event listeners keep the roles consistent when
 * heroes die, turn hostile or go to war, and apply weekly fame decay. Menu and inquiry callbacks
 * record the chosen fight type, weapon and spawn side, then open a mission in one shared Location
 * that is put into the current town's location complex by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fourberie;
using Helpers;
using SandBox;
using SandBox.Conversation;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Selection;
using TaleWorlds.Library;
using TaleWorlds.Library.EventSystem;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
	public partial class FourbFightClubBehavior : CampaignBehaviorBase
	{
		/// <summary>
		/// One Location instance serves every town. OpenMissionWithSettingPreviousLocation
		/// reattaches it to the current settlement's complex before each mission, and the spawn
		/// handler clears its characters first, so nothing from another town's visit stays in it.
		/// </summary>
		public static Location _pitFight = new Location("fo_pitFight", new TextObject("{=NotTXT}Pit Fight", null), new TextObject("{=NoTXT}Pit Fight", null), 30, true, false, "CanAlways", "CanAlways", "CanAlways", "CanAlways", new string[]
		{
			"fb_pit_fight_vlandia",
			"fb_pit_fight_aserai",
			"fb_pit_fight_khuzait",
			"fb_pit_fight_empire"
		}, null);

		/// <summary>
		/// Written by GetPlayerSide just before a mission opens. True puts the player on the
		/// "fb_fighter_a_*" spawn tags and the gang-trial opponent on "b"; false swaps them. When
		/// the player has no stable, GetPlayerSide leaves the previous value as it was.
		/// </summary>
		public static bool _isPlayerSideA = false;

		/// <summary>
		/// PitFighterTier maps fame below 1000 to tier 1, 1000 to 2499 to tier 2, 2500 to 3999 to
		/// tier 3, and 4000 or more to tier 4. The same thresholds drive the tier names and unlock
		/// rows in the career screen.
		/// </summary>
		public static readonly int _survivorFame = 1000;

		public static readonly int _warriorFame = 2500;

		public static readonly int _championFame = 4000;

		/// <summary>
		/// Upper bound that PitFightFameGain clamps to. Fame never rises above 5000 through that
		/// method.
		/// </summary>
		public static readonly int _maximumFame = 5000;

		/// <summary>
		/// Set by the inquiry callbacks before a mission starts: 1 for any hand-to-hand choice in
		/// PitFightStart, a random value from MBRandom.RandomInt(2, 5) for weapon fights, or the
		/// player's pick (random 1 to 4 range call on "let your opponent decide") in training.
		/// </summary>
		public static int _weaponType;

		public static int _playerTier;

		/// <summary>
		/// Copy of the remaining fight types, as digits, taken when PitFightStart builds its
		/// picker. TroopRosterManageTribute runs later, after the troop screen closes, and removes
		/// the chosen type's digit from this copy to update entry 901.
		/// </summary>
		private string _fightStatusToString;

		/// <summary>
		/// Every listener is non-serialized, so they are added again on each session. Menus and
		/// dialogs are built only from the session-launched event, which must fire before any pit
		/// menu can appear.
		/// </summary>
		public override void RegisterEvents()
		{
			CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, PitAddGameMenus);
			CampaignEvents.LocationCharactersAreReadyToSpawnEvent.AddNonSerializedListener(this, PitLocationCharactersAreReadyToSpawn);
			CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, PitWeeklyTick);
			CampaignEvents.DailyTickHeroEvent.AddNonSerializedListener(this, PitDailyTickHero);
			CampaignEvents.HeroKilledEvent.AddNonSerializedListener(this, PitOnheroKilled);
			CampaignEvents.HeroRelationChanged.AddNonSerializedListener(this, PitOnHeroRelationChanged);
			CampaignEvents.WarDeclared.AddNonSerializedListener(this, PitOnWarDeclared);
		}

		/// <summary>
		/// Drops the patron when a war starts between the player's map faction and the patron's.
		/// The 951 entry, which PatronSeeker and PitFightStart keep next to the patron, is cleared
		/// with it, as on every other patron-loss path here except the refusal in PatronStatus.
		/// </summary>
		private void PitOnWarDeclared(IFaction side1Faction, IFaction side2Faction, DeclareWarAction.DeclareWarDetail detail)
		{
			Hero hero;
			if (FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out hero))
			{
				if (side1Faction == Hero.MainHero.MapFaction || side2Faction == Hero.MainHero.MapFaction)
				{
					// Picks the faction on the other side from the player. Example: if
					// side1Faction is the player's faction, faction becomes side2Faction, and only
					// a patron in that faction is dropped.
					IFaction faction = (side1Faction == Hero.MainHero.MapFaction) ? side2Faction : side1Faction;
					if (hero.MapFaction == faction)
					{
						FourberieBehavior._stringHeroDico.Remove("pitPatron");
						FourberieBehavior._crimeValue.Remove(951);
						InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x87}You have no patron anymore.", null).ToString(), Colors.Red));
					}
				}
			}
		}

		/// <summary>
		/// Reacts only to relation changes made by the player. The IsEnemy test runs after the
		/// change, so a drop that crosses into enemy range ends the stable, the pending stable
		/// test, or the patronage for whichever role that hero held.
		/// </summary>
		private void PitOnHeroRelationChanged(Hero effectiveHero, Hero effectiveHeroGainedRelationWith, int relationChange, bool showNotification, ChangeRelationAction.ChangeRelationDetail detail, Hero originalHero, Hero originalGainedRelationWith)
		{
			if (effectiveHero != null && effectiveHero.IsHumanPlayerCharacter && effectiveHeroGainedRelationWith != null)
			{
				Hero hero;
				// A stable the player owns is stored with the player as protector; the
				// IsHumanPlayerCharacter test keeps that case from being cleared here.
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero) && !hero.IsHumanPlayerCharacter && effectiveHeroGainedRelationWith == hero && effectiveHeroGainedRelationWith.IsEnemy(Hero.MainHero))
				{
					FourberieBehavior._stringHeroDico.Remove("pitProtector");
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x86}You are no longer part of a stable.", null).ToString(), Colors.Red));
				}
				Hero hero2;
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtectorTest", out hero2) && effectiveHeroGainedRelationWith == hero2 && effectiveHeroGainedRelationWith.IsEnemy(Hero.MainHero))
				{
					FourberieBehavior._stringHeroDico.Remove("pitProtectorTest");
				}
				Hero hero3;
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out hero3) && effectiveHeroGainedRelationWith == hero3 && effectiveHeroGainedRelationWith.IsEnemy(Hero.MainHero))
				{
					FourberieBehavior._stringHeroDico.Remove("pitPatron");
					FourberieBehavior._crimeValue.Remove(951);
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x87}You have no patron anymore.", null).ToString(), Colors.Red));
				}
			}
		}

		/// <summary>
		/// A hero's death clears each role they held. The three checks are independent, so one hero
		/// who is both protector and patron loses both roles in a single call. The player's own
		/// death is ignored.
		/// </summary>
		private void PitOnheroKilled(Hero victim, Hero killer, KillCharacterAction.KillCharacterActionDetail arg3, bool arg4)
		{
			if (victim != null && !victim.IsHumanPlayerCharacter)
			{
				Hero hero;
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero) && hero == victim)
				{
					FourberieBehavior._stringHeroDico.Remove("pitProtector");
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x88}{VAL} died. You are no longer part of a stable.", null).SetTextVariable("VAL", hero.Name).ToString(), Colors.Red));
				}
				Hero hero2;
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtectorTest", out hero2) && hero2 == victim)
				{
					FourberieBehavior._stringHeroDico.Remove("pitProtectorTest");
				}
				Hero hero3;
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out hero3) && hero3 == victim)
				{
					FourberieBehavior._stringHeroDico.Remove("pitPatron");
					FourberieBehavior._crimeValue.Remove(951);
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x89}Your patron died.", null).ToString(), Colors.Red));
				}
			}
		}

		/// <summary>
		/// Runs once per hero per day. The player's tick handles fighter attrition and the patron's
		/// tier rule; the other checks fire only on the protector's or test hero's own tick,
		/// because they compare the ticked hero with the stored one.
		/// </summary>
		private void PitDailyTickHero(Hero hero)
		{
			if (hero != null && hero.IsAlive)
			{
				if (hero.IsHumanPlayerCharacter)
				{
					int num;
					// Entry 920 is the number of fighters in the player's own stable. On a roll of
					// MBRandom.RandomInt(0, 101) that is 5 or less, one fighter is lost, so the
					// count drains slowly and stops at 0.
					if (FourberieBehavior._crimeValue.TryGetValue(920, out num) && num > 0 && MBRandom.RandomInt(0, 101) <= 5)
					{
						FourberieBehavior._crimeValue[920] = num - 1;
					}
					// A patron is kept only at champion tier (4, fame 4000 or more). Weekly decay
					// or a lost fight that drops fame below 4000 ends the patronage on the next
					// daily tick.
					if (FourberieBehavior._stringHeroDico.ContainsKey("pitPatron") && PitFighterTier(950) < 4)
					{
						FourberieBehavior._stringHeroDico.Remove("pitPatron");
						FourberieBehavior._crimeValue.Remove(951);
						InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x90}You are no longer a champion and have lost your patron.", null).ToString(), Colors.Red));
					}
				}
				Hero hero2;
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtectorTest", out hero2) && hero == hero2 && hero.IsEnemy(Hero.MainHero))
				{
					FourberieBehavior._stringHeroDico.Remove("pitProtectorTest");
				}
				Hero hero3;
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero3) && !hero3.IsHumanPlayerCharacter && hero == hero3)
				{
					if (hero.IsEnemy(Hero.MainHero))
					{
						FourberieBehavior._stringHeroDico.Remove("pitProtector");
						InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x86}You are no longer part of a stable.", null).ToString(), Colors.Red));
						return;
					}
					// A joined stable also needs its leader to stay the hero that
					// GangLeaderPowerInSettlement returns for their home town. If that call
					// returns a different, non-null hero, the stable ends. A null result leaves it
					// in place.
					if (hero.HomeSettlement != null)
					{
						Hero hero4 = FourberieBehavior.GangLeaderPowerInSettlement(hero.HomeSettlement);
						if (!(hero4 == null) && hero4 != hero3)
						{
							InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x91}{GL} is no longer the most powerful gang leader in {TOWN}. You are no longer part of a stable.", null).SetTextVariable("GL", hero3.EncyclopediaLinkWithName).SetTextVariable("TOWN", hero3.HomeSettlement.EncyclopediaLinkWithName).ToString(), Colors.Red));
							FourberieBehavior._stringHeroDico.Remove("pitProtector");
						}
					}
				}
			}
		}

		/// <summary>
		/// Called from the session-launched event; both builders register with the same starter, so
		/// menus and dialogs exist together.
		/// </summary>
		private void PitAddGameMenus(CampaignGameStarter obj)
		{
			this.MenuPitFight(obj);
			this.DialogsPitFight(obj);
		}

		/// <summary>
		/// Weekly fame decay for a started career. With amountFame 100 and tierOppo 10,
		/// Math.Max(tier - 10, 0) is 0 for every tier from 1 to 4, so the loss is a flat 100 a
		/// week, which matches the career screen text.
		/// </summary>
		private void PitWeeklyTick()
		{
			if (FourberieBehavior._crimeValue.ContainsKey(950))
			{
				FourbFightClubBehavior.PitFightFameLoss(950, 100, 10, null);
			}
		}

		/// <summary>
		/// Fills the pit before its mission starts. The pit Location is shared by every town, so it
		/// is emptied first. The crowd, half of it women, takes the free common points. On a fight
		/// night the night's guest watches, a gang trial brings the trial's gang leader to the
		/// opponent side, and a patronage trial brings the town owner as the patron.
		/// </summary>
		private void PitLocationCharactersAreReadyToSpawn(Dictionary<string, int> unusedUsablePointCount)
		{
			Settlement settlement = Settlement.CurrentSettlement;
			// The event fires for any location mission; the StringId check limits this handler to
			// the pit.
			if (settlement != null && CampaignMission.Current.Location != null && CampaignMission.Current.Location.StringId == "fo_pitFight")
			{
				_pitFight.RemoveAllCharacters();
				int spectators;
				// The crowd fills all free "npc_common" points. Example: 7 free points give 7 / 2
				// = 3 characters in the first call and 7 - 3 = 4 in the second, so odd counts
				// still use every point.
				if (unusedUsablePointCount.TryGetValue("npc_common", out spectators) && spectators > 0)
				{
					FourbFightClubSpawner.FourbCreateNPC(settlement.Culture, true, LocationCharacter.CharacterRelations.Neutral, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "npc_common", spectators / 2, _pitFight);
					FourbFightClubSpawner.FourbCreateNPC(settlement.Culture, false, LocationCharacter.CharacterRelations.Neutral, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "npc_common", spectators - spectators / 2, _pitFight);
				}
				bool isFightNow = false;
				// Only the isFightNow flag is used here; the returned fight day is ignored.
				GetPitFightDay(ref isFightNow);
				Hero guest;
				if (isFightNow && FourberieBehavior._stringHeroDico.TryGetValue("pitGuest", out guest) && guest != null && !guest.IsHumanPlayerCharacter)
				{
					_pitFight.AddCharacter(PitHeroCharacter(guest, "fb_pit_guest", LocationCharacter.CharacterRelations.Neutral, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors)));
				}
				Hero trialGl;
				if (FourbFightClubController._isGangTrial && FourberieBehavior._stringHeroDico.TryGetValue("trialGl", out trialGl))
				{
					// The gang-trial opponent always takes the opposite side from the player.
					// Example: player on side A gives the tag "fb_fighter_b_1".
					string sideB = _isPlayerSideA ? "b" : "a";
					_pitFight.AddCharacter(PitHeroCharacter(trialGl, "fb_fighter_" + sideB + "_1", LocationCharacter.CharacterRelations.Enemy, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors)));
				}
				Hero owner = settlement.Owner;
				if (FourbFightClubController._isPatronTrial && owner != null && !owner.IsHumanPlayerCharacter)
				{
					// The controller finds the patron's agent by this character to open the trial
					// conversation.
					FourbFightClubController._patronChara = owner.CharacterObject;
					_pitFight.AddCharacter(PitHeroCharacter(owner, "fb_pit_patron", LocationCharacter.CharacterRelations.Neutral, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors)));
				}
			}
		}

		/// <summary>
		/// Wraps a campaign hero as a LocationCharacter so they can be placed in the pit. It uses
		/// the settlement variant of the hero's race monster and no horse, and the spawn tag
		/// decides where they appear.
		/// </summary>
		private static LocationCharacter PitHeroCharacter(Hero hero, string spawnTag, LocationCharacter.CharacterRelations relation, LocationCharacter.AddBehaviorsDelegate addBehaviorsDelegate)
		{
			CharacterObject characterObject = hero.CharacterObject;
			Monster monster = FaceGen.GetMonsterWithSuffix(characterObject.Race, "_settlement");
			AgentData agentData = new AgentData(new SimpleAgentOrigin(characterObject, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(true);
			return new LocationCharacter(agentData, addBehaviorsDelegate, spawnTag, true, relation, null, true, false, null, false, false, true);
		}

		/// <summary>
		/// Registers dialog lines. Two player lines on "hero_main_options" offer "About the pit
		/// fights..." to the town's strongest gang leader: one before the career starts (no fame
		/// entry 950) and one after. The gang leader's reply then branches by stable state.
		/// Separate lines on "start" cover the patron and guest heroes inside the pit, and
		/// townsfolk met while walking around.
		/// </summary>
		private void DialogsPitFight(CampaignGameStarter obj)
		{
			obj.AddPlayerLine("pitstart_player_FRec1", "hero_main_options", "pitnotstarted_1", "{=Fov123x92}About the pit fights...", new ConversationSentence.OnConditionDelegate(this.fb_pitNotStarted_cond), null, 100, null, null);
			obj.AddDialogLine("pitstart_gang_FRec1", "pitnotstarted_1", "pitnotstarted_2", "{=Fov123x93}Well, I'm not sure what to tell you... But we are always looking for new victi... I mean future champions, like you... Go to the tavern, start a brawl and convince me you're worth joining my stable.[if:convo_huge_smile]", null, null, 100, null);
			obj.AddPlayerLine("pitstart_player_FRec2", "pitnotstarted_2", "close_window", "{=Fov123x94}Fine! I'll show you how good I am.", null, delegate()
			{
				// Remove then Add replaces an earlier test hero. Dictionary.Add would throw on a
				// duplicate key.
				FourberieBehavior._stringHeroDico.Remove("pitProtectorTest");
				FourberieBehavior._stringHeroDico.Add("pitProtectorTest", Hero.OneToOneConversationHero);
			}, 100, null, null);
			obj.AddPlayerLine("pitstart_player_FRec3", "pitnotstarted_2", "close_window", "{=FoDiaFl12}Actually, I still have to think about it...", null, null, 100, null, null);
			obj.AddPlayerLine("pitstart_player_FRec11", "hero_main_options", "pitstarted_1", "{=Fov123x92}About the pit fights...", new ConversationSentence.OnConditionDelegate(this.fb_pitStarted_cond), null, 100, null, null);
			obj.AddDialogLine("pitstart_gang_FRec2", "pitstarted_1", "pitstarted_2", "{=Fov123x95}Less talking, more fighting. The pit never waits for its champions... or victims![if:convo_huge_smile]", new ConversationSentence.OnConditionDelegate(this.fb_pitEnrolled_cond), null, 100, null);
			obj.AddPlayerLine("pitstart_player_FRec22", "pitstarted_2", "close_window", "{=Fov123x96}Sure thing...", null, null, 100, null, null);
			obj.AddDialogLine("pitstart_gang_FRec3", "pitstarted_1", "pitstarted_3", "{=Fov123x97}So, you are indeed a fighter... How'd you like to join my stable and crack skulls for me?[if:convo_huge_smile]", new ConversationSentence.OnConditionDelegate(this.fb_pitNotEnrolled_cond), null, 100, null);
			// Joining a new stable costs relation with the old protector of 5 plus the current
			// tier. Example: a tier 3 fighter loses 8 relation with the previous gang leader.
			obj.AddPlayerLine("pitstart_player_FRec33", "pitstarted_3", "close_window", "{=Fov123x98}I'm in!", null, delegate()
			{
				Hero hero;
				if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero))
				{
					int num = 5 + FourbFightClubBehavior.PitFighterTier(950);
					ChangeRelationAction.ApplyPlayerRelation(hero, -num, true, true);
				}
				FourberieBehavior._stringHeroDico.Remove("pitProtector");
				FourberieBehavior._stringHeroDico.Add("pitProtector", Hero.OneToOneConversationHero);
			}, 100, new ConversationSentence.OnClickableConditionDelegate(this.fb_pitchangeprotector_hint), null);
			obj.AddPlayerLine("pitstart_player_FRec333", "pitstarted_3", "close_window", "{=FoDiaFl12}Actually, I still have to think about it...", null, null, 100, null, null);
			obj.AddDialogLine("pitstart_gang_FRec4", "pitstarted_1", "pitstarted_4", "{=Fov123x99}You have your own stable, so do I.{newline}Unlike those boring tournaments, the pit never disappoints me. So entertaining...[if:convo_huge_smile]", new ConversationSentence.OnConditionDelegate(this.fb_pitPlayerStable_cond), null, 100, null);
			obj.AddPlayerLine("pitstart_player_FRec44", "pitstarted_4", "close_window", "{=Fov123x96}Sure thing...", null, null, 100, null, null);
			// Both lines use the same condition. It fills HERO_PITCONV and PLAY_PITCONV, so the
			// text comes from fb_pitheroconv_cond and changes with the situation.
			obj.AddDialogLine("pit_talk_hero", "start", "fbpit_talk_start", "{HERO_PITCONV}", new ConversationSentence.OnConditionDelegate(this.fb_pitheroconv_cond), null, 130, null);
			obj.AddPlayerLine("pit_play_hero", "fbpit_talk_start", "close_window", "{PLAY_PITCONV}", new ConversationSentence.OnConditionDelegate(this.fb_pitheroconv_cond), delegate()
			{
				// Only during a patron trial with a fight running (entry 900) does the player's
				// reply start the bout. It does this by arming the controller's cheer timer and
				// its start flag.
				if (FourbFightClubController._isPatronTrial && FourberieBehavior._crimeValue.ContainsKey(900))
				{
					FourbFightClubController._basicCheerTimer = new BasicMissionTimer();
					FourbFightClubController._startFight = true;
				}
			}, 100, null, null);
			// Townsfolk chatter loops back to "start" and is offered only while entry 910 exists.
			// PitWalkAround sets that entry before the walk-around mission.
			obj.AddDialogLine("town_or_village_talkpit", "start", "start", "{=Fov123x100}Pit fights are so exciting! The blood, the suffering... even the thrill of losing my denars...", new ConversationSentence.OnConditionDelegate(this.conversation_townsperson_start_on_condition), null, 150, null);
			obj.AddPlayerLine("town_or_village_pltalkpit", "start", "close_window", "{=D33fIGQe}Never mind.", new ConversationSentence.OnConditionDelegate(this.conversation_townsperson_start_on_condition), null, 150, null, null);
		}

		/// <summary>
		/// Entry 910 marks a walk-around visit. Gang leader bodyguards are excluded by their
		/// StringId even though they pass the occupation test.
		/// </summary>
		private bool conversation_townsperson_start_on_condition()
		{
			return FourberieBehavior._crimeValue.ContainsKey(910) && Campaign.Current.ConversationManager.OneToOneConversationAgent != null && (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Townsfolk || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Villager) && !CharacterObject.OneToOneConversationCharacter.StringId.Contains("gangleader_bodyguard") && PlayerEncounter.Current != null && PlayerEncounter.InsideSettlement;
		}

		/// <summary>
		/// Chooses the pit conversation text for the hero being spoken to. While a fight is set up
		/// (entry 900) only the trial patron matches. Otherwise, during a walk-around (910), only
		/// the night's guest does. Because of the else-if, the guest line never appears while 900
		/// exists.
		/// </summary>
		private bool fb_pitheroconv_cond()
		{
			CharacterObject oneToOneConversationCharacter = ConversationMission.OneToOneConversationCharacter;
			Settlement currentSettlement = Settlement.CurrentSettlement;
			if (currentSettlement != null && oneToOneConversationCharacter != null && oneToOneConversationCharacter.IsHero)
			{
				if (FourberieBehavior._crimeValue.ContainsKey(900))
				{
					if (FourbFightClubController._isPatronTrial && FourbFightClubController._patronChara != null && oneToOneConversationCharacter == FourbFightClubController._patronChara)
					{
						MBTextManager.SetTextVariable("HERO_PITCONV", new TextObject("{=Fov123x101}So, you pretend to be a champion...{newline}Prove your skills and you will be rewarded accordingly.", null), false);
						MBTextManager.SetTextVariable("PLAY_PITCONV", new TextObject("{=Fov123x102}I'm ready!", null), false);
						return true;
					}
				}
				else if (FourberieBehavior._crimeValue.ContainsKey(910))
				{
					Hero hero;
					if (FourberieBehavior._stringHeroDico.TryGetValue("pitGuest", out hero) && hero != null && hero.CharacterObject == oneToOneConversationCharacter)
					{
						MBTextManager.SetTextVariable("HERO_PITCONV", new TextObject("{=Fov123x103}I'm here for the show. My stable is sure to put on a good performance tonight!", null), false);
						MBTextManager.SetTextVariable("PLAY_PITCONV", new TextObject("{=Fov123x104}I see...", null), false);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the "town_fightclub" submenu and the town option that leads to it. Each option's
		/// condition method decides whether it is hidden (false) or shown disabled with a tooltip
		/// via MenuHelper.SetOptionProperties.
		/// </summary>
		private void MenuPitFight(CampaignGameStarter obj)
		{
			obj.AddGameMenuOption("town", "town_pit", "{=Fov123x105}Go to the pit area", new GameMenuOption.OnConditionDelegate(this.MainPitCond), delegate(MenuCallbackArgs _)
			{
				GameMenu.SwitchToMenu("town_fightclub");
			}, false, -4, false, null);
			obj.AddGameMenu("town_fightclub", "{INTROPIT}{newline}{INFOPIT}", new OnInitDelegate(FbMenuMainInit), GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);
			obj.AddGameMenuOption("town_fightclub", "pit_fight", "{=Fov123x106}Pit Fights", new GameMenuOption.OnConditionDelegate(this.PitFighterCond), delegate(MenuCallbackArgs args)
			{
				Hero patron;
				// With no patron the out value stays null. PatronPaycheck then returns 0 for every
				// type, so DisplayPatronBonus adds nothing to the fight names.
				FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out patron);
				this.PitFightStart(patron, 1, args);
			}, false, 1, false, null);
			obj.AddGameMenuOption("town_fightclub", "pit_training", "{=Fov123x107}Training", new GameMenuOption.OnConditionDelegate(this.PitTrainCond), delegate(MenuCallbackArgs h)
			{
				// The training flag is set before the weapon picker opens, so the controller sees
				// training mode when the mission loads.
				FourbFightClubController._isTraining = true;
				FourbFightClubBehavior.PitTrainingStart(1);
			}, false, 2, false, null);
			obj.AddGameMenuOption("town_fightclub", "pit_visit", "{=Fov11xx54}Walk around", new GameMenuOption.OnConditionDelegate(WalkAroundPit), delegate(MenuCallbackArgs h)
			{
				this.PitWalkAround(1);
			}, false, 3, false, null);
			obj.AddGameMenuOption("town_fightclub", "pit_career", "{=Fov123x92}About the pit fights...", new GameMenuOption.OnConditionDelegate(OpenDialogToOwner), delegate(MenuCallbackArgs args)
			{
				Settlement currentSettlement = Settlement.CurrentSettlement;
				Hero owner = FourberieBehavior.GangLeaderPowerInSettlement(currentSettlement);
				// Opens a map conversation with the town's strongest gang leader.
				// OpenDialogToOwner shows this option only before the career starts and outside
				// the player's territory, which is when the "not started" dialog branch applies.
				CampaignMapConversation.OpenConversation(new ConversationCharacterData(CharacterObject.PlayerCharacter, null, false, false, false, false, false, false), new ConversationCharacterData(owner.CharacterObject, null, false, false, false, true, false, false));
			}, false, 4, false, null);
			obj.AddGameMenuOption("town_fightclub", "pit_career", "{=Fov123x108}Your career", new GameMenuOption.OnConditionDelegate(CareerMenu), delegate(MenuCallbackArgs args)
			{
				this.PitFighterCareerStatus();
			}, false, 5, false, null);
			obj.AddGameMenuOption("town_fightclub", "pit_patron", "{=Fov123x109}Patronage Trial", new GameMenuOption.OnConditionDelegate(PatronTrialMenu), delegate(MenuCallbackArgs args)
			{
				this.PatronSeeker(args);
			}, false, 6, false, null);
			obj.AddGameMenuOption("town_fightclub", "pit_patron", "{=Fov123x110}Patronage", new GameMenuOption.OnConditionDelegate(PatronMenu), delegate(MenuCallbackArgs args)
			{
				this.PatronStatus();
			}, false, 7, false, null);
			obj.AddGameMenuOption("town_fightclub", "pit_patron", "{=Fov123x111}Your stable", new GameMenuOption.OnConditionDelegate(YourStableMenu), delegate(MenuCallbackArgs args)
			{
				this.YourStableStatus();
			}, false, 8, false, null);
			obj.AddGameMenuOption("town_fightclub", "town_fb_back", "{=FoCom13}Go back", new GameMenuOption.OnConditionDelegate(BackCondition), delegate(MenuCallbackArgs args)
			{
				GameMenu.SwitchToMenu("town");
			}, true, -1, false, null);
		}

		/// <summary>
		/// Shows one of three stable screens. If the player owns the stable, it offers to convert
		/// troops into fighters. If the player is in someone else's stable, it offers to leave it
		/// and found one. With no stable at all, it offers to found one. The last two call this
		/// method again after acceptance, so the owner screen follows at once.
		/// </summary>
		private void YourStableStatus()
		{
			Hero hero;
			if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero))
			{
				if (hero.IsHumanPlayerCharacter)
				{
					int num;
					FourberieBehavior._crimeValue.TryGetValue(920, out num);
					List<InquiryElement> list = new List<InquiryElement>();
					// The player stable holds at most 30 fighters. Example: 22 in entry 920 leaves
					// 8, which becomes the party screen's limit. At 30 the conversion row is
					// disabled.
					int num2 = 30;
					int num3 = num2 - num;
					string text = new TextObject("{=Fov123x112}Convert troops into fighters", null).ToString();
					string text2 = new TextObject("{=Fov123x113}Number of fighters : {VAL} / {MAX}", null).SetTextVariable("VAL", num).SetTextVariable("MAX", num2).ToString();
					list.Add(new InquiryElement("10", text, null, num3 > 0, string.Empty));
					list.Add(new InquiryElement("11", text2, null));
					string text3 = new TextObject("{=Fov123x111}Your stable", null).ToString();
					string text4 = new TextObject("{=Fov123x114}Your stable is of the culture of {CUL}.", null).SetTextVariable("CUL", Hero.MainHero.Culture.Name).ToString();
					string text5 = new TextObject("{=Fov123x115}*Income is determined by the number of fighters.", null).ToString();
					string text6 = new TextObject("{=Fov123x116}*Some of your fighters may die over time.", null).SetTextVariable("VAL", 100).SetTextVariable("VAL2", 3).ToString();
					string text7 = new TextObject("{=Fov123x117}Daily income is around {VAL}{GOLD_ICON}.", null).SetTextVariable("VAL", FourberieBehavior.PitPlayerStable()).ToString();
					string inquiryText = new TextObject("{=NoTXT}{VAL1}{newline}{VAL2}{newline}{VAL3}{newline}{VAL4}", null).SetTextVariable("VAL1", text4).SetTextVariable("VAL2", text7).SetTextVariable("VAL3", text5).SetTextVariable("VAL4", text6).ToString();
					string text8 = new TextObject("{=DM6luo3c}Continue", null).ToString();
					MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text3, inquiryText, list, true, 1, 1, text8, null, delegate(List<InquiryElement> args)
					{
						if (args != null && args.Any<InquiryElement>())
						{
							InformationManager.HideInquiry();
							string selectedId = args.Select((InquiryElement element) => element.Identifier as string).First<string>();
							int choice = int.Parse(selectedId);
							if (choice == 10)
							{
								FourbConvertTroops(num3);
							}
						}
					}, null, "", false), true, false);
					return;
				}
				string okText = new TextObject("{=FoCom01}Okay", null).ToString();
				string notNowText = new TextObject("{=FoCom25}Not now", null).ToString();
				// The same penalty formula as joining another stable: 5 plus tier. Example: a
				// champion pays 9 relation.
				int relationPena = 5 + FourbFightClubBehavior.PitFighterTier(950);
				string quitText = new TextObject(new TextObject("{=Fov123x118}You will quit {OLD}'s stable (-{REL} relation penality).", null).SetTextVariable("OLD", hero.EncyclopediaLinkWithName).SetTextVariable("REL", relationPena).ToString(), null).ToString();
				string inquiryText2 = new TextObject("{=Fov123x119}Do you want to create your own stable?{newline}Convert low tier troops into fighters to make some denars.{newline}{VAL}", null).SetTextVariable("VAL", quitText).ToString();
				InformationManager.ShowInquiry(new InquiryData(new TextObject("{=Fov123x111}Your stable", null).ToString(), inquiryText2, true, true, okText, notNowText, delegate()
				{
					ChangeRelationAction.ApplyPlayerRelation(hero, -relationPena, true, true);
					FourberieBehavior._stringHeroDico.Remove("pitProtector");
					FourberieBehavior._stringHeroDico.Add("pitProtector", Hero.MainHero);
					this.YourStableStatus();
				}, delegate()
				{
				}, "", 0f, null, null, null), false, false);
				return;
			}
			else
			{
				string inquiryText3 = new TextObject("{=Fov123x119}Do you want to create your own stable?{newline}Convert low tier troops into fighters to make some denars.{newline}{VAL}", null).ToString();
				string okText2 = new TextObject("{=FoCom01}Okay", null).ToString();
				string notNowText2 = new TextObject("{=FoCom25}Not now", null).ToString();
				InformationManager.ShowInquiry(new InquiryData(new TextObject("{=Fov123x111}Your stable", null).ToString(), inquiryText3, true, true, okText2, notNowText2, delegate()
				{
					// A new stable owner with no career yet starts at 500 fame, which is tier 1.
					// An existing fame entry is kept.
					if (!FourberieBehavior._crimeValue.ContainsKey(950))
					{
						FourberieBehavior._crimeValue.Add(950, 500);
					}
					FourberieBehavior._stringHeroDico.Remove("pitProtector");
					FourberieBehavior._stringHeroDico.Add("pitProtector", Hero.MainHero);
					this.YourStableStatus();
				}, delegate()
				{
				}, "", 0f, null, null, null), false, false);
				return;
			}
		}

		/// <summary>
		/// Opens a party screen whose left side starts as an empty dummy roster. Troops moved there
		/// are counted as new fighters when Done is pressed. maxCount becomes the left-side limit
		/// that RecruitDoneButtonCondition enforces.
		/// </summary>
		public static void FourbConvertTroops(int maxCount)
		{
			TroopRoster leftTroopRoster = TroopRoster.CreateDummyTroopRoster();
			PartyScreenManager.OpenScreenWithCondition(new IsTroopTransferableDelegate(RecruitIsTransferable), new PartyPresentationDoneButtonConditionDelegate(RecruitDoneButtonCondition), new PartyPresentationDoneButtonDelegate(RecruitLadsOnDoneClicked), null, PartyScreenLogic.TransferState.Transferable, PartyScreenLogic.TransferState.NotTransferable, new TextObject("{=Fov123x71}New recruits", null), maxCount, false, false, PartyScreenMode.QuestTroopManage, leftTroopRoster, null);
		}

		private static bool RecruitLadsOnDoneClicked(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty)
		{
			int num;
			FourberieBehavior._crimeValue.TryGetValue(920, out num);
			// Adds every man moved to the left roster to the fighter count. TryGetValue yields 0
			// when the entry is absent, so the first conversion starts from 0.
			FourberieBehavior._crimeValue[920] = num + leftMemberRoster.TotalManCount;
			return true;
		}

		private static Tuple<bool, TextObject> RecruitDoneButtonCondition(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum)
		{
			// Blocks Done while more than the allowed number of troops are on the left and shows
			// the limit to the player.
			if (leftMemberRoster.TotalManCount > leftLimitNum)
			{
				TextObject item = new TextObject("{=Fov123x120}Maximum number of new recruits is {LIMITREC}.", null).SetTextVariable("LIMITREC", leftLimitNum);
				return new Tuple<bool, TextObject>(false, item);
			}
			return new Tuple<bool, TextObject>(true, null);
		}

		private static bool RecruitIsTransferable(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase LeftOwnerParty)
		{
			// Only regular troops can become fighters. Heroes stay in the party.
			return !character.IsHero;
		}

		private void PitWalkAround(int sceneLvl)
		{
			// Remove then Add forces entry 910 to 1 whether or not it existed. It stays set during
			// the walk-around so townsfolk can speak their pit line.
			FourberieBehavior._crimeValue.Remove(910);
			FourberieBehavior._crimeValue.Add(910, 1);
			// A null scene name makes the opener choose the pit scene by town culture, and the
			// player spawns at the generic "spawnpoint_player" tag.
			OpenMissionWithSettingPreviousLocation(null, "spawnpoint_player", sceneLvl);
		}

		/// <summary>
		/// Shows the weapon picker for training or for the gang trial and then opens the mission.
		/// In a gang trial the list swaps the morningstar for axe and shield. When entry 92 equals
		/// 100, the four weapon rows are disabled and only "let your opponent decide" can be
		/// picked.
		/// </summary>
		public static void PitTrainingStart(int sceneLvl)
		{
			List<InquiryElement> list = new List<InquiryElement>();
			string inquiryText = new TextObject("{=Fov123x121}Bonus to your fame after each victory.{newline}Great for improving your athletics skill.", null).ToString();
			string text = "<img src=\"General\\EquipmentIcons\\equipment_type_one_handed\" extend =\"8\">";
			string text2 = "<img src=\"General\\EquipmentIcons\\equipment_type_two_handed\" extend=\"8\">";
			string text3 = "<img src=\"General\\EquipmentIcons\\equipment_type_hand_armor\" extend=\"10\">";
			if (FourbFightClubController._isGangTrial)
			{
				int num;
				FourberieBehavior._crimeValue.TryGetValue(92, out num);
				string inquiryText2 = new TextObject("{=Fov123x122}You can't choose the weapon type.", null).ToString();
				string text4 = "<img src=\"General\\EquipmentIcons\\equipment_type_shield\" extend=\"8\">";
				list.Add(new InquiryElement("1", text3 + "   " + new TextObject("{=Fov123x221}Hand-to-hand", null).ToString(), null, num != 100, (num == 100) ? inquiryText2 : string.Empty));
				list.Add(new InquiryElement("2", text + "   " + new TextObject("{=Fov123x217}Dagger", null).ToString(), null, num != 100, (num == 100) ? inquiryText2 : string.Empty));
				list.Add(new InquiryElement("3", text4 + "   " + new TextObject("{=Fov123x218}Axe and shield", null).ToString(), null, num != 100, (num == 100) ? inquiryText2 : string.Empty));
				list.Add(new InquiryElement("4", text2 + "   " + new TextObject("{=Fov123x219}Maul", null).ToString(), null, num != 100, (num == 100) ? inquiryText2 : string.Empty));
			}
			else
			{
				list.Add(new InquiryElement("1", text3 + "   " + new TextObject("{=Fov123x221}Hand-to-hand", null).ToString(), null, true, inquiryText));
				list.Add(new InquiryElement("2", text + "   " + new TextObject("{=Fov123x217}Dagger", null).ToString(), null));
				list.Add(new InquiryElement("3", text2 + "   " + new TextObject("{=Fov123x219}Maul", null).ToString(), null));
				list.Add(new InquiryElement("4", text + "   " + new TextObject("{=Fov123x220}Morningstar", null).ToString(), null));
			}
			// Identifier "10" is the random pick. It is resolved below before _weaponType is set.
			list.Add(new InquiryElement("10", new TextObject("{=Fov123x123}Let your opponent decide", null).ToString(), null));
			MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=Fov123x124}Choose the weapon type", null).ToString(), "", list, true, 1, 1, new TextObject("{=DM6luo3c}Continue", null).ToString(), null, delegate(List<InquiryElement> args)
			{
				if (args != null && args.Any<InquiryElement>())
				{
					InformationManager.HideInquiry();
					string selectedId = args.Select((InquiryElement element) => element.Identifier as string).First<string>();
					int num2 = int.Parse(selectedId);
					if (num2 == 10)
					{
						if (FourbFightClubController._isGangTrial)
						{
							// In a gang trial, leaving the weapon to the opponent also grants 10
							// Valor trait experience. Outside a trial the random pick has no side
							// effect.
							num2 = MBRandom.RandomInt(1, 4);
							Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
						}
						else
						{
							num2 = MBRandom.RandomInt(1, 4);
						}
					}
					_weaponType = num2;
					// Entry 900 marks a fight as set up. Training always writes 1. PitFightStart
					// writes the chosen fight type instead. The conversation conditions test for
					// this entry.
					FourberieBehavior._crimeValue.Remove(900);
					FourberieBehavior._crimeValue.Add(900, 1);
					string str = "b";
					GetPlayerSide(Settlement.CurrentSettlement);
					if (_isPlayerSideA)
					{
						str = "a";
					}
					OpenMissionWithSettingPreviousLocation(null, "fb_fighter_" + str + "_1", sceneLvl);
				}
			}, null, "", false), true, false);
		}

		/// <summary>
		/// Shows the fight-type picker and, on selection, records the type and weapon, then opens
		/// the mission or the troop selection. Two disabled header rows with identifier "0" divide
		/// the list into hand-to-hand choices (11, 41, 31, 51) and weapon choices (1, 4, 3, 5). A
		/// type stays selectable only while its digit is still in the status digits: entry 901 in a
		/// normal night, or 951 during a patron trial.
		/// </summary>
		private void PitFightStart(Hero patron, int sceneLvl, MenuCallbackArgs argsCall)
		{
			int num;
			FourberieBehavior._crimeValue.TryGetValue(901, out num);
			if (FourbFightClubController._isPatronTrial)
			{
				FourberieBehavior._crimeValue.TryGetValue(951, out num);
			}
			// Example: at the start of a night entry 901 is 1435, so all four types are open.
			// After a duel, "1" is removed and 435 is stored, so both Duel rows are disabled from
			// then on.
			string fightStatusToString = num.ToString();
			this._fightStatusToString = fightStatusToString;
			List<InquiryElement> list = new List<InquiryElement>();
			string text = new TextObject("{=Fov123x121}Bonus to your fame after each victory.{newline}Great for improving your athletics skill.", null).ToString();
			string text2 = new TextObject("{=Fov123x125}Only \"Champion\" tier fighters have a weapon in group fights.", null).ToString();
			string text3 = new TextObject("{=Fov123x126}Opponent will always match your tier level.", null).ToString();
			string text4 = new TextObject("{=Fov123x127}Opponent tier increases after each round. Has the highest Fame reward.", null).ToString();
			string text5 = new TextObject("{=Fov123x128}3 versus 3 group fight.", null).ToString();
			string text6 = new TextObject("{=Fov123x129}5 versus 5 group fight.", null).ToString();
			string text7 = "<img src=\"General\\EquipmentIcons\\equipment_type_hand_armor\" extend=\"10\">";
			list.Add(new InquiryElement("0", string.Concat(new string[]
			{
				text7,
				"     ",
				new TextObject("{=Fov123x130}Hand-to-hand only", null).ToString(),
				"     ",
				text7.ToString()
			}), null, false, text));
			list.Add(new InquiryElement("11", new TextObject("{=Fov123x131}Duel", null).ToString() + DisplayPatronBonus(patron, 1), null, fightStatusToString.Contains("1"), text3));
			list.Add(new InquiryElement("41", new TextObject("{=Fov123x132}Four in a row", null).ToString() + DisplayPatronBonus(patron, 4), null, fightStatusToString.Contains("4"), text4));
			list.Add(new InquiryElement("31", new TextObject("{=Fov123x133}Three of a kind", null).ToString() + DisplayPatronBonus(patron, 3), null, fightStatusToString.Contains("3"), text5));
			list.Add(new InquiryElement("51", new TextObject("{=Fov123x134}Five of a kind", null).ToString() + DisplayPatronBonus(patron, 5), null, fightStatusToString.Contains("5"), text6));
			string text8 = "<img src=\"General\\EquipmentIcons\\equipment_type_one_handed\" extend =\"8\">";
			string text9 = "<img src=\"General\\EquipmentIcons\\equipment_type_two_handed\" extend=\"8\">";
			list.Add(new InquiryElement("0", string.Concat(new string[]
			{
				text8,
				"     ",
				new TextObject("{=Fov123x135}Weapons only", null).ToString(),
				"     ",
				text9.ToString()
			}), null, false, text2));
			list.Add(new InquiryElement("1", new TextObject("{=Fov123x131}Duel", null).ToString() + DisplayPatronBonus(patron, 1), null, fightStatusToString.Contains("1"), text3));
			list.Add(new InquiryElement("4", new TextObject("{=Fov123x132}Four in a row", null).ToString() + DisplayPatronBonus(patron, 4), null, fightStatusToString.Contains("4"), text4));
			list.Add(new InquiryElement("3", new TextObject("{=Fov123x133}Three of a kind", null).ToString() + DisplayPatronBonus(patron, 3), null, fightStatusToString.Contains("3"), text5));
			list.Add(new InquiryElement("5", new TextObject("{=Fov123x134}Five of a kind", null).ToString() + DisplayPatronBonus(patron, 5), null, fightStatusToString.Contains("5"), text6));
			string titleText = new TextObject("{=Fov123x136}Choose the type of fight", null).ToString();
			string inquiryText = new TextObject("{=Fov123x137}The pit values the bravery of their fighters. Complete four fights for additional rewards (denars, relation, renown).", null).ToString();
			MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText, inquiryText, list, !FourbFightClubController._isPatronTrial, 1, 1, new TextObject("{=DM6luo3c}Continue", null).ToString(), null, delegate(List<InquiryElement> args)
			{
				if (args != null && args.Any<InquiryElement>())
				{
					InformationManager.HideInquiry();
					string selectedId = args.Select((InquiryElement element) => element.Identifier as string).First<string>();
					int type = int.Parse(selectedId);
					// Weapon fights get a random weapon. The hand-to-hand identifiers override it
					// with 1. num3 is the spawn index: 1 (front) for champions and 2 for lower
					// tiers. Duels and four-in-a-row fights always use 1. Players who own their
					// stable also always use 1.
					_weaponType = MBRandom.RandomInt(2, 5);
					int num2 = FourbFightClubBehavior.PitFighterTier(950);
					// Example: a tier 3 fighter picking "3" (three of a kind with weapons) keeps
					// num3 = 2 and spawns at "fb_fighter_a_2" or "fb_fighter_b_2".
					int num3 = (num2 == 4) ? 1 : 2;
					if (type == 11)
					{
						type = 1;
						_weaponType = 1;
						num3 = 1;
					}
					else if (type == 41)
					{
						type = 4;
						_weaponType = 1;
						num3 = 1;
					}
					else if (type == 31)
					{
						type = 3;
						_weaponType = 1;
					}
					else if (type == 51)
					{
						type = 5;
						_weaponType = 1;
					}
					else if (type == 1 || type == 4)
					{
						num3 = 1;
					}
					Hero hero;
					if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero) && hero.IsHumanPlayerCharacter)
					{
						num3 = 1;
					}
					FourberieBehavior._crimeValue.Remove(900);
					// Both 900 and 951 get the chosen type. 900 marks the running fight. In a
					// patron trial, 951 stops holding the allowed set and holds the chosen type.
					FourberieBehavior._crimeValue.Add(900, type);
					FourberieBehavior._crimeValue.Remove(951);
					FourberieBehavior._crimeValue.Add(951, type);
					string text10 = "b";
					GetPlayerSide(Settlement.CurrentSettlement);
					if (_isPlayerSideA)
					{
						text10 = "a";
					}
					// A player who owns a stable picks teammates for group fights. The pool is
					// every hero in the party plus 2 dummy fighters for three of a kind, or 4 for
					// five of a kind. Example: five of a kind with one companion gives 1 + 4 = 5
					// healthy, and the cap is Math.Min(5, 5) = 5. The mission opens later, from
					// TroopRosterManageTribute.
					if (hero.IsHumanPlayerCharacter && (type == 3 || type == 5))
					{
						TroopRoster dummyTroopRoster = TroopRoster.CreateDummyTroopRoster();
						TroopRoster dummyTroopRoster2 = TroopRoster.CreateDummyTroopRoster();
						using (List<TroopRosterElement>.Enumerator enumerator = PartyBase.MainParty.MemberRoster.GetTroopRoster().GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								TroopRosterElement rosterElement = enumerator.Current;
								if (rosterElement.Character.IsHero)
								{
									dummyTroopRoster.Add(rosterElement);
								}
							}
						}
						CharacterObject dummyFighter = MBObjectManager.Instance.GetObject<CharacterObject>("fb_fighter_dummy");
						int num4 = 2;
						if (type == 5)
						{
							num4 = 4;
						}
						dummyTroopRoster.AddToCounts(dummyFighter, num4, false, 0, 0, true, -1);
						dummyTroopRoster2.AddToCounts(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.IsPlayerCharacter), 1, false, 0, 0, true, -1);
						int maxSelectableTroopCount = Math.Min(dummyTroopRoster.TotalHealthyCount, type);
						argsCall.MenuContext.OpenTroopSelection(dummyTroopRoster, dummyTroopRoster2, new Func<CharacterObject, bool>(this.CanChangeStatusOfTroop), new Action<TroopRoster>(this.TroopRosterManageTribute), maxSelectableTroopCount, 1);
						return;
					}
					string sceneName = string.Empty;
					if (!FourbFightClubController._isPatronTrial)
					{
						// Removes the chosen type's digit and stores what is left. Example: "435"
						// after a three of a kind becomes "45", stored as 45. Once every digit is
						// gone the empty string becomes 0, which PitFighterCond reports as no more
						// fights tonight.
						string value = type.ToString();
						int num5 = 0;
						fightStatusToString = fightStatusToString.Replace(value, "");
						if (!fightStatusToString.IsEmpty<char>())
						{
							num5 = int.Parse(fightStatusToString);
						}
						FourberieBehavior._crimeValue[901] = num5;
						sceneName = "fb_fighter_" + text10 + "_" + num3.ToString();
					}
					else
					{
						// A patron trial leaves 901 untouched and spawns the player at the center
						// tag, so trial fights do not use up the night's fight types.
						sceneName = "fb_fight_center";
					}
					OpenMissionWithSettingPreviousLocation(null, sceneName, sceneLvl);
				}
			}, null, "", false), true, false);
		}

		/// <summary>
		/// Done handler of the troop selection opened in PitFightStart. It repeats the digit
		/// removal, using entry 900 as the chosen type. It passes the selected companions to the
		/// controller and opens the mission. The player always spawns at index 1 here. A patron
		/// trial uses scene level 2 and the center spawn instead.
		/// </summary>
		private void TroopRosterManageTribute(TroopRoster troopRoster)
		{
			if (!FourbFightClubController._isPatronTrial)
			{
				int num;
				FourberieBehavior._crimeValue.TryGetValue(900, out num);
				string value = num.ToString();
				int num2 = 0;
				this._fightStatusToString = this._fightStatusToString.Replace(value, "");
				if (!this._fightStatusToString.IsEmpty<char>())
				{
					num2 = int.Parse(this._fightStatusToString);
				}
				FourberieBehavior._crimeValue[901] = num2;
			}
			// When the returned roster has more than one hero, every hero other than the player is
			// added to the controller's character and hero lists.
			if (troopRoster.TotalHeroes > 1)
			{
				using (List<TroopRosterElement>.Enumerator enumerator = troopRoster.GetTroopRoster().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						TroopRosterElement rosterElement = enumerator.Current;
						if (!rosterElement.Character.IsPlayerCharacter && rosterElement.Character.IsHero)
						{
							FourbFightClubController._agentChara.Add(rosterElement.Character);
							FourbFightClubController._agentHero.Add(rosterElement.Character.HeroObject);
						}
					}
				}
			}
			int num3 = 1;
			string str = "b";
			GetPlayerSide(Settlement.CurrentSettlement);
			if (_isPlayerSideA)
			{
				str = "a";
			}
			string str2 = "fb_fighter_" + str + "_" + 1.ToString();
			if (FourbFightClubController._isPatronTrial)
			{
				num3 = 2;
				str2 = "fb_fight_center";
			}
			OpenMissionWithSettingPreviousLocation(null, str2, num3);
		}

		/// <summary>
		/// Keeps the player selected at all times and excludes characters flagged as not
		/// transferable in hideouts.
		/// </summary>
		private bool CanChangeStatusOfTroop(CharacterObject character)
		{
			return !character.IsPlayerCharacter && !character.IsNotTransferableInHideouts;
		}

		/// <summary>
		/// Shows the patron's terms. The base donation is the patron's clan gold divided by 150
		/// (example: 30000 gold gives 200). Each row reflects a branch of PatronPaycheck. Honor
		/// favours duels when positive and four in a row when negative. Calculating favours three
		/// of a kind when positive and five of a kind when negative. Valor is listed only when
		/// Calculating is 0. Generosity adds or removes 10%.
		/// </summary>
		private void PatronStatus()
		{
			Hero hero;
			if (FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out hero))
			{
				int num = hero.Clan.Gold / 150;
				int traitLevel = hero.GetTraitLevel(DefaultTraits.Calculating);
				int traitLevel2 = hero.GetTraitLevel(DefaultTraits.Generosity);
				int traitLevel3 = hero.GetTraitLevel(DefaultTraits.Honor);
				int traitLevel4 = hero.GetTraitLevel(DefaultTraits.Valor);
				string text = "<img src=\"SPGeneral\\SPTraits\\calculating_" + traitLevel.ToString() + "\" extend=\"16\">";
				string text2 = "<img src=\"SPGeneral\\SPTraits\\generosity_" + traitLevel2.ToString() + "\" extend=\"16\">";
				string text3 = "<img src=\"SPGeneral\\SPTraits\\honor_" + traitLevel3.ToString() + "\" extend=\"16\">";
				string text4 = "<img src=\"SPGeneral\\SPTraits\\valor_" + traitLevel4.ToString() + "\" extend=\"16\">";
				int num2;
				FourberieBehavior._crimeValue.TryGetValue(950, out num2);
				List<InquiryElement> list = new List<InquiryElement>();
				string text5 = string.Empty;
				string text6 = string.Empty;
				string text7 = new TextObject("{=Fov123x138}{VAL}'s trait: ", null).SetTextVariable("VAL", hero.Name).ToString();
				if (traitLevel2 != 0)
				{
					// Trait levels can be negative, so the level is shifted by the absolute
					// MinValue to form the text variation id, which maps the lowest level to "0".
					text5 = GameTexts.FindText("str_trait_name_" + DefaultTraits.Generosity.StringId.ToLower(), (traitLevel2 + Math.Abs(DefaultTraits.Generosity.MinValue)).ToString()).ToString();
					if (traitLevel2 > 0)
					{
						text6 = new TextObject("{=Fov123x139}{VAL} to donations", null).SetTextVariable("VAL", "+10%").ToString();
					}
					else
					{
						text6 = new TextObject("{=Fov123x139}{VAL} to donations", null).SetTextVariable("VAL", "-10%").ToString();
					}
					list.Add(new InquiryElement("1", new TextObject("{=NoTXT}{ICON} {VAL}", null).SetTextVariable("ICON", text2).SetTextVariable("VAL", text6).ToString(), null, true, text7 + text5));
				}
				if (traitLevel3 != 0)
				{
					text5 = GameTexts.FindText("str_trait_name_" + DefaultTraits.Honor.StringId.ToLower(), (traitLevel3 + Math.Abs(DefaultTraits.Honor.MinValue)).ToString()).ToString();
					if (traitLevel3 > 0)
					{
						text6 = new TextObject("{=Fov123x140}Win {TYPE} type fights ({VAL})", null).SetTextVariable("VAL", "+25%").SetTextVariable("TYPE", new TextObject("{=Fov123x131}Duel", null).ToString()).ToString();
					}
					else
					{
						text6 = new TextObject("{=Fov123x140}Win {TYPE} type fights ({VAL})", null).SetTextVariable("VAL", "+25%").SetTextVariable("TYPE", new TextObject("{=Fov123x132}Four in a row", null).ToString()).ToString();
					}
					list.Add(new InquiryElement("2", new TextObject("{=NoTXT}{ICON} {VAL}", null).SetTextVariable("ICON", text3).SetTextVariable("VAL", text6).ToString(), null, true, text7 + text5));
				}
				if (traitLevel != 0)
				{
					text5 = GameTexts.FindText("str_trait_name_" + DefaultTraits.Calculating.StringId.ToLower(), (traitLevel + Math.Abs(DefaultTraits.Calculating.MinValue)).ToString()).ToString();
					if (traitLevel < 0)
					{
						text6 = new TextObject("{=Fov123x140}Win {TYPE} type fights ({VAL})", null).SetTextVariable("VAL", "+25%").SetTextVariable("TYPE", new TextObject("{=Fov123x134}Five of a kind", null).ToString()).ToString();
					}
					else
					{
						text6 = new TextObject("{=Fov123x140}Win {TYPE} type fights ({VAL})", null).SetTextVariable("VAL", "+25%").SetTextVariable("TYPE", new TextObject("{=Fov123x133}Three of a kind", null).ToString()).ToString();
					}
					list.Add(new InquiryElement("4", new TextObject("{=NoTXT}{ICON} {VAL}", null).SetTextVariable("ICON", text).SetTextVariable("VAL", text6).ToString(), null, true, text7 + text5));
				}
				else if (traitLevel4 != 0)
				{
					text5 = GameTexts.FindText("str_trait_name_" + DefaultTraits.Valor.StringId.ToLower(), (traitLevel4 + Math.Abs(DefaultTraits.Valor.MinValue)).ToString()).ToString();
					if (traitLevel4 > 0)
					{
						text6 = new TextObject("{=Fov123x140}Win {TYPE} type fights ({VAL})", null).SetTextVariable("VAL", "+25%").SetTextVariable("TYPE", new TextObject("{=Fov123x132}Four in a row", null).ToString()).ToString();
					}
					else
					{
						text6 = new TextObject("{=Fov123x140}Win {TYPE} type fights ({VAL})", null).SetTextVariable("VAL", "+25%").SetTextVariable("TYPE", new TextObject("{=Fov123x131}Duel", null).ToString()).ToString();
					}
					list.Add(new InquiryElement("3", new TextObject("{=NoTXT}{ICON} {VAL}", null).SetTextVariable("ICON", text4).SetTextVariable("VAL", text6).ToString(), null, true, text7 + text5));
				}
				// Refusing the patronage costs 10 relation and returns to the pit menu so the
				// patron options refresh.
				int refutePena = 10;
				string text8 = new TextObject("{=Fov123x141}Current relation is {VAL}.", null).SetTextVariable("VAL", hero.GetRelationWithPlayer()).ToString();
				list.Add(new InquiryElement("5", new TextObject("{=Fov123x142}Refute patronage (-{REL} relation).", null).SetTextVariable("REL", refutePena).ToString(), null, true, text8));
				string text9 = new TextObject("{=Fov123x110}Patronage", null).ToString();
				string text10 = new TextObject("{=Fov123x143}You are the favorite of {VAL} of {CLAN}, clan of {KING}.", null).SetTextVariable("VAL", hero.Name).SetTextVariable("CLAN", hero.Clan.Name).SetTextVariable("KING", hero.Clan.MapFaction.Name).ToString();
				string text11 = new TextObject("{=Fov123x144}*Win fights under the given conditions and receive donations from your patron.", null).ToString();
				string text12 = new TextObject("{=Fov123x145}*Lose your champion title, and you will lose your patron.", null).SetTextVariable("VAL", 100).SetTextVariable("VAL2", 3).ToString();
				string text13 = new TextObject("{=Fov123x146}Base donation per victory is {VAL}{GOLD_ICON} (without bonus and penalty).", null).SetTextVariable("VAL", num).ToString();
				string inquiryText = new TextObject("{=NoTXT}{VAL1}{newline}{VAL2}{newline}{VAL3}{newline}{VAL4}", null).SetTextVariable("VAL1", text10).SetTextVariable("VAL2", text13).SetTextVariable("VAL3", text11).SetTextVariable("VAL4", text12).ToString();
				string text14 = new TextObject("{=DM6luo3c}Continue", null).ToString();
				MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text9, inquiryText, list, true, 1, 1, text14, null, delegate(List<InquiryElement> args)
				{
					if (args != null && args.Any<InquiryElement>())
					{
						InformationManager.HideInquiry();
						string selectedId = args.Select((InquiryElement element) => element.Identifier as string).First<string>();
						if (selectedId == "5")
						{
							FourberieBehavior._stringHeroDico.Remove("pitPatron");
							ChangeRelationAction.ApplyPlayerRelation(hero, -refutePena, true, true);
							GameMenu.SwitchToMenu("town_fightclub");
						}
					}
				}, null, "", false), false, false);
			}
		}

		/// <summary>
		/// Asks whether to seek the town owner as patron. On acceptance, the owner clan's heroes
		/// become known, and those in this town are marked as met. The trial flag is set, entry 951
		/// is set to the allowed fight types, and the moment is stamped for the 6-day wait that
		/// PatronTrialMenu checks. The fight picker then opens at scene level 2.
		/// </summary>
		private void PatronSeeker(MenuCallbackArgs argsCall)
		{
			Hero owner = Settlement.CurrentSettlement.Owner;
			string text = new TextObject("{=Fov123x147}Do you want to become the favorite of {VAL} of {CLAN}, clan of {KING}, ruler of this town? You will have to prove your valor in a trial first.", null).SetTextVariable("VAL", owner.Name).SetTextVariable("CLAN", owner.Clan.Name).SetTextVariable("KING", owner.Clan.MapFaction.Name).ToString();
			string okText = new TextObject("{=FoCom01}Okay", null).ToString();
			string notNowText = new TextObject("{=FoCom25}Not now", null).ToString();
			InformationManager.ShowInquiry(new InquiryData(new TextObject("{=Fov123x148}Patron seeker", null).ToString(), text, true, true, okText, notNowText, delegate()
			{
				foreach (Hero hero in Settlement.CurrentSettlement.OwnerClan.Heroes)
				{
					hero.IsKnownToPlayer = true;
					if (hero.CurrentSettlement != null && hero.CurrentSettlement == Settlement.CurrentSettlement)
					{
						hero.SetHasMet();
					}
				}
				FourbFightClubController._isPatronTrial = true;
				// PatronTrialSelection returns the fight types that earn this owner's trait bonus
				// as a number of digits. PitFightStart reads those digits from 951 to enable only
				// those types during the trial.
				int num = FourbFightClubBehavior.PatronTrialSelection(owner);
				FourberieBehavior._crimeValue.Remove(951);
				FourberieBehavior._crimeValue.Add(951, num);
				FourberieBehavior._campaignTimeDictio.Remove(951);
				FourberieBehavior._campaignTimeDictio.Add(951, CampaignTime.Now);
				this.PitFightStart(owner, 2, argsCall);
			}, delegate()
			{
			}, "", 0f, null, null, null), false, false);
		}

		/// <summary>
		/// Builds the career screen from fame (950), wins (9501), losses (9502) and knockouts
		/// (9503). Example: 1800 fame gives current tier Survivor, next tier Warrior and the shown
		/// threshold 2500. A champion sees the 4000 threshold and no next-tier note.
		/// </summary>
		private void PitFighterCareerStatus()
		{
			int num;
			FourberieBehavior._crimeValue.TryGetValue(950, out num);
			Hero hero;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero);
			int num2;
			FourberieBehavior._crimeValue.TryGetValue(9501, out num2);
			int num3;
			FourberieBehavior._crimeValue.TryGetValue(9502, out num3);
			int num4;
			FourberieBehavior._crimeValue.TryGetValue(9503, out num4);
			List<InquiryElement> list = new List<InquiryElement>();
			string text = new TextObject("{=Fov123x149}Maggot", null).ToString();
			string text2 = new TextObject("{=Fov123x150}Survivor", null).ToString();
			string text3 = new TextObject("{=Fov123x151}Warrior", null).ToString();
			string text4 = new TextObject("{=Fov123x152}Champion", null).ToString();
			string text5 = new TextObject("{=Fov123x153}Next tier: ", null).ToString();
			string inquiryText = string.Empty;
			string titleText = string.Empty;
			string text6 = new TextObject("{=Fov123x154}*Hand-to-hand damage increases with your athletics skill.", null).ToString();
			string text7 = new TextObject("{=Fov123x155}*Fame is ephemere, decreasing by {VAL} each week.{newline}*Your career will end if your stay at 0 fame for more than {VAL2} weeks.", null).SetTextVariable("VAL", 100).SetTextVariable("VAL2", 3).ToString();
			int survivorFame = _survivorFame;
			int warriorFame = _warriorFame;
			int championFame = _championFame;
			string text8 = (num >= championFame) ? text4 : ((num >= warriorFame) ? text3 : ((num >= survivorFame) ? text2 : text));
			string text9 = (text8 == text) ? text2 : ((text8 == text2) ? text3 : ((text8 == text3) ? text4 : text));
			int num5 = (text8 == text) ? survivorFame : ((text8 == text2) ? warriorFame : ((text8 == text3) ? championFame : championFame));
			string text10 = new TextObject("{=Fov123x156}(Next tier is {NEXT}.)", null).SetTextVariable("NEXT", text9).ToString();
			list.Add(new InquiryElement("1", new TextObject("{=Fov123x157}(Current tier is {CUR}.)", null).SetTextVariable("CUR", text8).ToString(), null, true, null));
			string text11 = "<img src=\"General\\Icons\\icon_quest_failed_mark\" extend=\"5\">";
			string text12 = "<img src=\"General\\Icons\\icon_quest_done_checkmark\" extend=\"5\">";
			string text13 = "<img src=\"General\\Mission\\PersonalKillfeed\\assist_icon\" extend =\"5\">";
			int num6 = num2 + num3;
			string text14 = new TextObject("{=Fov123x244}Number of fights done: {VAL}", null).SetTextVariable("VAL", num6).ToString();
			string text15 = new TextObject("{=Fov123x245}Won: {VAL}", null).SetTextVariable("VAL", num2).ToString();
			string text16 = new TextObject("{=Fov123x246}Lost: {VAL}", null).SetTextVariable("VAL", num3).ToString();
			string text17 = new TextObject("{=Fov123x247}KOs: {VAL}", null).SetTextVariable("VAL", num4).ToString();
			list.Add(new InquiryElement("7", text14, null, true, text12 + text15 + "  " + text11 + text16 + "  " + text13 + text17));
			list.Add(new InquiryElement("2", new TextObject("{=Fov123x158}Fame: {FAME} / {TRESH}  {CURNEXT}", null).SetTextVariable("FAME", num).SetTextVariable("TRESH", num5).SetTextVariable("CURNEXT", (text8 != text4) ? text10 : string.Empty).ToString(), null, true, null));
			// In the player's own stable every perk row is enabled. In a joined stable each perk
			// unlocks by fame, and locked rows carry the "Next tier:" prefix.
			if (hero.IsHumanPlayerCharacter)
			{
				list.Add(new InquiryElement("3", new TextObject("{=Fov123x159}{BONUS}Can train in any town.", null).SetTextVariable("BONUS", string.Empty).ToString(), null, true, null));
				list.Add(new InquiryElement("4", new TextObject("{=Fov123x160}{BONUS}Can fight in any town.", null).SetTextVariable("BONUS", string.Empty).ToString(), null, true, null));
				list.Add(new InquiryElement("5", new TextObject("{=Fov123x161}{BONUS}Take the lead in group fights.", null).SetTextVariable("BONUS", string.Empty).ToString(), null, true, null));
				list.Add(new InquiryElement("6", new TextObject("{=Fov123x162}{BONUS}Can have a patron.", null).SetTextVariable("BONUS", string.Empty).ToString(), null, true, null));
				titleText = new TextObject("{=Fov123x163}Your have your own stable.", null).ToString();
				inquiryText = new TextObject("{=Fov123x164}Income from your stable is around {VAL}{GOLD_ICON}.", null).SetTextVariable("VAL", FourberieBehavior.PitPlayerStable()).ToString();
			}
			else
			{
				titleText = new TextObject("{=Fov123x165}You are part of {VAL}'s stable (culture is {CUL}).", null).SetTextVariable("VAL", hero.EncyclopediaLinkWithName).SetTextVariable("CUL", hero.HomeSettlement.Culture.Name).ToString();
				if (text8 == text)
				{
					list.Add(new InquiryElement("3", new TextObject("{=Fov123x166}{BONUS}Can train in other towns of same culture.", null).SetTextVariable("BONUS", string.Empty).ToString(), null, true, titleText));
				}
				list.Add(new InquiryElement("3", new TextObject("{=Fov123x159}{BONUS}Can train in any town.", null).SetTextVariable("BONUS", (num >= survivorFame) ? string.Empty : text5).ToString(), null, num >= survivorFame, null));
				if (num < warriorFame)
				{
					list.Add(new InquiryElement("3", new TextObject("{=Fov123x167}{BONUS}Can fight in other towns of same culture.", null).SetTextVariable("BONUS", string.Empty).ToString(), null, true, titleText));
				}
				if (num >= survivorFame)
				{
					list.Add(new InquiryElement("4", new TextObject("{=Fov123x160}{BONUS}Can fight in any town.", null).SetTextVariable("BONUS", (num >= warriorFame) ? string.Empty : text5).ToString(), null, num >= warriorFame, null));
				}
				if (num >= warriorFame)
				{
					list.Add(new InquiryElement("5", new TextObject("{=Fov123x161}{BONUS}Take the lead in group fights.", null).SetTextVariable("BONUS", (num >= championFame) ? string.Empty : text5).ToString(), null, num >= championFame, null));
					list.Add(new InquiryElement("6", new TextObject("{=Fov123x162}{BONUS}Can have a patron.", null).SetTextVariable("BONUS", (num >= championFame) ? string.Empty : text5).ToString(), null, num >= championFame, null));
				}
				if (text8 != text4)
				{
					// The next-tier paycheck preview passes next = 1 to PitFighterPaycheck, so it
					// is computed one tier up. It is not shown to champions.
					list.Add(new InquiryElement("2", new TextObject("{=Fov123x168}{BONUS}New paycheck {PAY}{GOLD_ICON}.", null).SetTextVariable("BONUS", text5).SetTextVariable("PAY", PitFighterPaycheck(950, 1)).ToString(), null, false, null));
				}
				titleText = new TextObject("{=Fov123x165}You are part of {VAL}'s stable (culture is {CUL}).", null).SetTextVariable("VAL", hero.EncyclopediaLinkWithName).SetTextVariable("CUL", hero.HomeSettlement.Culture.Name).ToString();
				inquiryText = new TextObject("{=Fov123x169}Daily paycheck is around {VAL}{GOLD_ICON}.", null).SetTextVariable("VAL", PitFighterPaycheck(950, 0)).ToString();
			}
			string text18 = new TextObject("{=Fov123x170}Pit Fighter career", null).ToString();
			string inquiryText3 = new TextObject("{=NoTXT}{VAL1}{newline}{VAL2}{newline}{VAL3}{newline}{VAL4}", null).SetTextVariable("VAL1", titleText).SetTextVariable("VAL2", inquiryText).SetTextVariable("VAL3", text6).SetTextVariable("VAL4", text7).ToString();
			string text19 = new TextObject("{=DM6luo3c}Continue", null).ToString();
			MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text18, inquiryText3, list, true, 1, 1, text19, null, delegate(List<InquiryElement> args)
			{
				if (args != null && args.Any<InquiryElement>())
				{
					InformationManager.HideInquiry();
					string selectedId = args.Select((InquiryElement element) => element.Identifier as string).First<string>();
					int.Parse(selectedId);
				}
			}, null, "", false), false, false);
		}

		/// <summary>
		/// Lowers fame by amountFame times one plus the tier gap above the opponent. Example: a
		/// tier 4 fighter losing 100 to a tier 2 opponent loses 100 + 100 × 2 = 300. Nothing
		/// happens during a gang trial. A null reason keeps a partial loss silent.
		/// </summary>
		public static void PitFightFameLoss(int fighterID, int amountFame, int tierOppo, string reason)
		{
			if (FourbFightClubController._isGangTrial)
			{
				return;
			}
			int num = Math.Max(PitFighterTier(fighterID) - tierOppo, 0);
			int num2 = amountFame + amountFame * num;
			int num3;
			FourberieBehavior._crimeValue.TryGetValue(fighterID, out num3);
			if (num3 - num2 > 0)
			{
				FourberieBehavior._crimeValue[fighterID] = num3 - num2;
				if (reason != null)
				{
					string arg = new TextObject("{=Fov123x222}Fame", null).ToString();
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=NoTXT}-{FAME} : {WHY}", null).SetTextVariable("FAME", num2.ToString() + " " + arg).SetTextVariable("WHY", reason).ToString(), Colors.Red));
					return;
				}
			}
			else
			{
				// Reaching 0 starts a zero-fame clock (timestamp 900 in _campaignTimeDictio,
				// separate from the _crimeValue entries). The career ends only on a later loss
				// more than 3 weeks after that stamp, and only for a joined stable. It costs
				// relation of 5 plus tier and removes the stable and the fame entry.
				FourberieBehavior._crimeValue[fighterID] = 0;
				InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x171}Fame is 0.", null).ToString(), Colors.Red));
				CampaignTime campaignTime;
				if (FourberieBehavior._campaignTimeDictio.TryGetValue(900, out campaignTime))
				{
					if ((double)campaignTime.ElapsedWeeksUntilNow > 3.0)
					{
						Hero hero;
						if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero) && !hero.IsHumanPlayerCharacter)
						{
							int num4 = 5 + PitFighterTier(950);
							ChangeRelationAction.ApplyPlayerRelation(hero, -num4, true, true);
							FourberieBehavior._stringHeroDico.Remove("pitProtector");
							FourberieBehavior._crimeValue.Remove(950);
							return;
						}
					}
				}
				else
				{
					FourberieBehavior._campaignTimeDictio.Add(900, CampaignTime.Now);
				}
			}
		}

		/// <summary>
		/// Adds amountFame plus half of it per tier the opponent stands above the fighter, plus
		/// another half for a hand-to-hand win. Example: 200 fame, a tier 1 fighter beating a tier
		/// 3 opponent by hand gives 200 + 100 × 2 + 100 = 500. Any gain clears the zero-fame clock.
		/// A total of 5000 or more is set to exactly 5000.
		/// </summary>
		public static void PitFightFameGain(int fighterID, int amountFame, int tierOppo, string reason, bool handBonus)
		{
			if (FourbFightClubController._isGangTrial)
			{
				return;
			}
			FourberieBehavior._campaignTimeDictio.Remove(900);
			int num = Math.Max(tierOppo - PitFighterTier(fighterID), 0);
			int num2 = amountFame / 2;
			int num3 = amountFame + num2 * num;
			string text = string.Empty;
			if (handBonus)
			{
				num3 += num2;
				text = new TextObject("{=Fov123x172} (Hand-to-hand bonus +{VAL}.)", null).SetTextVariable("VAL", num2).ToString();
			}
			int num4;
			FourberieBehavior._crimeValue.TryGetValue(fighterID, out num4);
			if (num4 + num3 < FourbFightClubBehavior._maximumFame)
			{
				FourberieBehavior._crimeValue[fighterID] = num4 + num3;
				string arg = new TextObject("{=Fov123x222}Fame", null).ToString();
				InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=NoTXT}+{FAME} : {WHY}{H2H}", null).SetTextVariable("FAME", num3.ToString() + " " + arg).SetTextVariable("WHY", reason).SetTextVariable("H2H", text).ToString(), Colors.Green));
				return;
			}
			FourberieBehavior._crimeValue[fighterID] = FourbFightClubBehavior._maximumFame;
			InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x173}Maximum Fame reached.", null).ToString(), Colors.Green));
		}

		/// <summary>
		/// Starts from the digits "1345" (type 2 is skipped) and removes each type the patron's
		/// traits give no bonus for. Example: positive Honor and positive Calculating keep 1 and 3,
		/// giving 13. If no type matches, the result is 1, a duel.
		/// </summary>
		public static int PatronTrialSelection(Hero patron)
		{
			string text = "1345";
			for (int i = 1; i < 6; i++)
			{
				if (i != 2)
				{
					bool flag = false;
					// The flag, not the amount, decides. A patron whose clan holds under 150 gold
					// gets a base of 0 but still marks the matching types.
					PatronPaycheck(patron, i, false, ref flag);
					if (!flag)
					{
						text = text.Replace(i.ToString(), "");
					}
				}
			}
			if (text.IsEmpty<char>())
			{
				text = "1";
			}
			return int.Parse(text);
		}

		/// <summary>
		/// Computes the donation for a win of the given fight type. The first matching trait sets
		/// the base to clan gold / 150 and multiplies it by 1.25. A second match multiplies again.
		/// Generosity then scales by 1.1 or 0.9. Example: 15000 gold gives 100, a duel with
		/// positive Honor gives 125, and positive Generosity gives 137.5, truncated to 137. With no
		/// match the result stays 0, and Generosity cannot raise it.
		/// </summary>
		public static int PatronPaycheck(Hero patron, int type, bool applyPayment, ref bool fightTypeChecked)
		{
			float num = 0f;
			fightTypeChecked = false;
			if (patron != null)
			{
				int num2 = 150;
				int traitLevel = patron.GetTraitLevel(DefaultTraits.Calculating);
				int traitLevel2 = patron.GetTraitLevel(DefaultTraits.Generosity);
				int traitLevel3 = patron.GetTraitLevel(DefaultTraits.Honor);
				int traitLevel4 = patron.GetTraitLevel(DefaultTraits.Valor);
				if (traitLevel3 != 0)
				{
					if (traitLevel3 > 0)
					{
						if (type == 1)
						{
							if (num == 0f)
							{
								num = (float)(patron.Clan.Gold / num2);
							}
							num *= 1.25f;
							fightTypeChecked = true;
						}
					}
					else if (type == 4)
					{
						if (num == 0f)
						{
							num = (float)(patron.Clan.Gold / num2);
						}
						num *= 1.25f;
						fightTypeChecked = true;
					}
				}
				// Valor is checked only when Calculating is 0 because of the else-if. A patron
				// with negative Valor and positive Honor matches duels twice: 100 × 1.25 × 1.25 =
				// 156.
				if (traitLevel != 0)
				{
					if (traitLevel < 0)
					{
						if (type == 5)
						{
							if (num == 0f)
							{
								num = (float)(patron.Clan.Gold / num2);
							}
							num *= 1.25f;
							fightTypeChecked = true;
						}
					}
					else if (type == 3)
					{
						if (num == 0f)
						{
							num = (float)(patron.Clan.Gold / num2);
						}
						num *= 1.25f;
						fightTypeChecked = true;
					}
				}
				else if (traitLevel4 != 0)
				{
					if (traitLevel4 > 0)
					{
						if (type == 4)
						{
							if (num == 0f)
							{
								num = (float)(patron.Clan.Gold / num2);
							}
							num *= 1.25f;
							fightTypeChecked = true;
						}
					}
					else if (type == 1)
					{
						if (num == 0f)
						{
							num = (float)(patron.Clan.Gold / num2);
						}
						num *= 1.25f;
						fightTypeChecked = true;
					}
				}
				if (traitLevel2 != 0)
				{
					if (traitLevel2 > 0)
					{
						num *= 1.1f;
					}
					else
					{
						num *= 0.9f;
					}
				}
				// Paying grants the donation from no giver, plus 1 relation with the patron and 2
				// renown. Callers that only preview the amount pass false.
				if (applyPayment && num > 0f)
				{
					GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, (int)num, false);
					ChangeRelationAction.ApplyPlayerRelation(patron, 1, true, true);
					GainRenownAction.Apply(Hero.MainHero, 2f, false);
				}
			}
			return (int)num;
		}

		/// <summary>
		/// Returns the suffix shown after a fight name. It is empty when the patron gives nothing
		/// for that type. During a trial it shows the trial label instead of an amount.
		/// </summary>
		public static string DisplayPatronBonus(Hero patron, int fightType)
		{
			string result = string.Empty;
			bool flag = false;
			int num = FourbFightClubBehavior.PatronPaycheck(patron, fightType, false, ref flag);
			if (num > 0)
			{
				if (FourbFightClubController._isPatronTrial)
				{
					result = "        " + new TextObject("{=Fov123x109}Patronage Trial", null).ToString();
				}
				else
				{
					result = "        " + new TextObject("{=Fov123x174}Patronage +{VAL}{GOLD_ICON}", null).SetTextVariable("VAL", num).ToString();
				}
			}
			return result;
		}

		/// <summary>
		/// A missing fame entry reads as 0 and gives tier 1. Tiers run from 1 to 4 with the static
		/// fame thresholds.
		/// </summary>
		public static int PitFighterTier(int fighterID)
		{
			int num;
			FourberieBehavior._crimeValue.TryGetValue(fighterID, out num);
			int survivorFame = _survivorFame;
			int warriorFame = _warriorFame;
			int championFame = _championFame;
			if (num >= championFame)
			{
				return 4;
			}
			if (num >= warriorFame)
			{
				return 3;
			}
			if (num >= survivorFame)
			{
				return 2;
			}
			return 1;
		}

		/// <summary>
		/// Maps Athletics skill into 0 to 4 in steps of 50. Example: 120 skill is at least 100 but
		/// below 150, so it returns 2.
		/// </summary>
		public static int PitFighterAthleticsTier(CharacterObject charaObject)
		{
			int skillValue = charaObject.GetSkillValue(DefaultSkills.Athletics);
			int result;
			if (skillValue >= 200)
			{
				result = 4;
			}
			else if (skillValue >= 150)
			{
				result = 3;
			}
			else if (skillValue >= 100)
			{
				result = 2;
			}
			else if (skillValue >= 50)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Daily pay is a per-tier rate times the tier, plus the protector's home town prosperity /
		/// 150. The default prosperity is 2000 when the protector has no town home. Example: tier 2
		/// at prosperity 4500 gives 20 × 2 + 30 = 70. With next = 1 a tier 2 fighter is priced as
		/// tier 3: 40 × 3 + 30 = 150.
		/// </summary>
		public static int PitFighterPaycheck(int fighterID, int next)
		{
			int num = 2000;
			Hero hero;
			if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero) && hero != null && hero.HomeSettlement != null && hero.HomeSettlement.IsTown)
			{
				num = (int)hero.HomeSettlement.Town.Prosperity;
			}
			int num2 = PitFighterTier(fighterID) + next;
			int num3 = num / 150;
			int num4 = (num2 > 3) ? 60 : ((num2 > 2) ? 40 : ((num2 > 1) ? 20 : 3));
			return num4 * num2 + num3;
		}

		/// <summary>
		/// Finds the next fight day in the season and whether a fight is running now. Fights happen
		/// every 3 days, or every 7 when the town owner is merciful. They run from 22:00 on a fight
		/// day until 04:00 the next day. The day is made 1-based with + 1 so the modulo lands on
		/// multiples of the interval.
		/// </summary>
		public static int GetPitFightDay(ref bool isFightNow)
		{
			int hourOfDay = CampaignTime.Now.GetHourOfDay;
			int num = CampaignTime.Now.GetDayOfSeason + 1;
			int num2 = 3;
			int num3 = 0;
			int num4 = 0;
			if (Settlement.CurrentSettlement.Owner != null && Settlement.CurrentSettlement.Owner.GetTraitLevel(DefaultTraits.Mercy) > 0)
			{
				num2 = 7;
			}
			if (num % num2 == 0)
			{
				num3 = num;
			}
			else if (num != 1 && (num - 1) % num2 == 0)
			{
				num3 = num - 1 + num2;
				num4 = num;
			}
			else
			{
				// Otherwise scans forward to the first multiple. Example: day 5 with interval 3
				// returns 6.
				for (int i = num; i <= num + num2; i++)
				{
					if (i % num2 == 0)
					{
						num3 = i;
						break;
					}
				}
			}
			if ((num == num3 && hourOfDay >= 22) || (num == num4 && hourOfDay <= 4))
			{
				isFightNow = true;
			}
			else
			{
				isFightNow = false;
			}
			return num3;
		}

		/// <summary>
		/// Picks a random town other than the current one and of a different culture, then returns
		/// the strongest gang leader there as the night's guest.
		/// </summary>
		public static Hero GetTodayGuest()
		{
			List<Settlement> list = new List<Settlement>();
			Settlement setCur = Settlement.CurrentSettlement;
			using (IEnumerator<Settlement> enumerator = Campaign.Current.Settlements.Where((Settlement x) => x.IsTown && x != setCur).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Settlement settlement = enumerator.Current;
					if (settlement.Culture != setCur.Culture)
					{
						list.Add(settlement);
					}
				}
			}
			Settlement randomElement = list.GetRandomElement<Settlement>();
			return FourberieBehavior.GangLeaderPowerInSettlement(randomElement);
		}

		/// <summary>
		/// Own stable: side A in the player's territory and side B elsewhere. Joined stable: side A
		/// in the protector's home town or any town of the same culture, and side B otherwise. With
		/// no protector the previous side stays.
		/// </summary>
		public static void GetPlayerSide(Settlement setCur)
		{
			Hero hero;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero);
			if (hero != null)
			{
				if (hero.IsHumanPlayerCharacter)
				{
					if (FourberieBehavior._territoryList.Contains(setCur.StringId))
					{
						_isPlayerSideA = true;
						return;
					}
					_isPlayerSideA = false;
					return;
				}
				else
				{
					if (hero.HomeSettlement == setCur)
					{
						_isPlayerSideA = true;
						return;
					}
					if (hero.HomeSettlement.Culture == setCur.Culture)
					{
						_isPlayerSideA = true;
						return;
					}
					_isPlayerSideA = false;
				}
			}
		}

		/// <summary>
		/// Offers the first pit dialog only before any fame entry exists. The town must not be in
		/// the player's territory. The speaker must be this town's strongest gang leader, outside
		/// the player clan, with relation to the player of at least -10.
		/// </summary>
		private bool fb_pitNotStarted_cond()
		{
			if (!FourberieBehavior._crimeValue.ContainsKey(950))
			{
				Settlement settlement = Settlement.CurrentSettlement;
				if (settlement != null && !FourberieBehavior._territoryList.Contains(settlement.StringId) && Hero.OneToOneConversationHero.CurrentSettlement != null && Hero.OneToOneConversationHero.IsGangLeader && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan)
				{
					Hero hero = FourberieBehavior.GangLeaderPowerInSettlement(settlement);
					if (Hero.OneToOneConversationHero == hero && !FourberieBehavior._territoryList.Contains(settlement.StringId) && hero.GetRelationWithPlayer() >= -10f)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same checks as fb_pitNotStarted_cond, reversed on the fame entry. The gang leader's
		/// reply then branches on the three stable conditions below.
		/// </summary>
		private bool fb_pitStarted_cond()
		{
			if (FourberieBehavior._crimeValue.ContainsKey(950))
			{
				Settlement settlement = Settlement.CurrentSettlement;
				if (settlement != null && !FourberieBehavior._territoryList.Contains(settlement.StringId) && Hero.OneToOneConversationHero.CurrentSettlement != null && Hero.OneToOneConversationHero.IsGangLeader && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan)
				{
					Hero hero = FourberieBehavior.GangLeaderPowerInSettlement(settlement);
					if (Hero.OneToOneConversationHero == hero && !FourberieBehavior._territoryList.Contains(settlement.StringId) && hero.GetRelationWithPlayer() >= -10f)
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool fb_pitEnrolled_cond()
		{
			Hero hero;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero);
			return Hero.OneToOneConversationHero == hero;
		}

		/// <summary>
		/// True with no stable, or when the stable belongs to another gang leader. It is false for
		/// the player's own stable, which fb_pitPlayerStable_cond handles.
		/// </summary>
		private bool fb_pitNotEnrolled_cond()
		{
			Hero hero;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero);
			return hero == null || (hero != null && !hero.IsHumanPlayerCharacter && Hero.OneToOneConversationHero != hero);
		}

		private bool fb_pitPlayerStable_cond()
		{
			Hero hero;
			return FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero) && hero.IsHumanPlayerCharacter;
		}

		/// <summary>
		/// Always clickable. The hint shows the relation penalty for leaving a current stable,
		/// computed as on the join consequence, or a plain join text.
		/// </summary>
		private bool fb_pitchangeprotector_hint(out TextObject hintText)
		{
			Hero hero;
			if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero))
			{
				int num = 5 + FourbFightClubBehavior.PitFighterTier(950);
				hintText = new TextObject("{=Fov123x118}You will quit {OLD}'s stable (-{REL} relation penality).", null).SetTextVariable("OLD", hero.EncyclopediaLinkWithName).SetTextVariable("REL", num);
				return true;
			}
			hintText = new TextObject("{=Fov123x248}Join a new stable.", null);
			return true;
		}

		private static bool BackCondition(MenuCallbackArgs args)
		{
			args.optionLeaveType = GameMenuOption.LeaveType.Leave;
			return true;
		}

		/// <summary>
		/// Hidden outside fight hours. It is always enabled while shown.
		/// </summary>
		private static bool WalkAroundPit(MenuCallbackArgs args)
		{
			bool flag = false;
			GetPitFightDay(ref flag);
			if (!flag)
			{
				return false;
			}
			args.optionLeaveType = GameMenuOption.LeaveType.Mission;
			bool flag2 = false;
			bool isEnabled = true;
			TextObject textObject = new TextObject("OK", null);
			return Helpers.MenuHelper.SetOptionProperties(args, isEnabled, flag2, textObject);
		}

		/// <summary>
		/// Hidden once a career exists or in the player's own territory. While a stable test with a
		/// hero in this town is pending, the tooltip points the player to the tavern brawl instead.
		/// </summary>
		private static bool OpenDialogToOwner(MenuCallbackArgs args)
		{
			if (FourberieBehavior._crimeValue.ContainsKey(950))
			{
				return false;
			}
			if (FourberieBehavior._territoryList.Contains(Settlement.CurrentSettlement.StringId))
			{
				return false;
			}
			args.optionLeaveType = GameMenuOption.LeaveType.Conversation;
			Settlement currentSettlement = Settlement.CurrentSettlement;
			TextObject tooltip = new TextObject("{=Fov129x049}Speak with the owner of the pit.", null);
			Hero hero;
			if (FourberieBehavior._stringHeroDico.TryGetValue("pitProtectorTest", out hero) && hero.CurrentSettlement != null && hero.CurrentSettlement == currentSettlement)
			{
				tooltip = new TextObject("{=Fov129x050}Go to the tavern and win a hand-to-hand fight.", null);
			}
			args.Tooltip = tooltip;
			return true;
		}

		/// <summary>
		/// Hidden until the career starts. Without a stable the option is shown disabled, with
		/// advice that depends on whether the town is the player's territory.
		/// </summary>
		private static bool CareerMenu(MenuCallbackArgs args)
		{
			if (!FourberieBehavior._crimeValue.ContainsKey(950))
			{
				return false;
			}
			args.optionLeaveType = GameMenuOption.LeaveType.TroopSelection;
			bool flag = false;
			bool isEnabled = true;
			TextObject textObject = new TextObject("OK", null);
			Settlement currentSettlement = Settlement.CurrentSettlement;
			Hero hero;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero);
			if (hero == null)
			{
				flag = true;
				isEnabled = false;
				if (FourberieBehavior._territoryList.Contains(currentSettlement.StringId))
				{
					textObject = new TextObject("{=Fov123x175}Need to be part of a stable. You can create your own stable.", null);
				}
				else
				{
					textObject = new TextObject("{=Fov123x176}Need to be part of a stable. Speak with the gang leader who owns the place.", null);
				}
			}
			return Helpers.MenuHelper.SetOptionProperties(args, isEnabled, flag, textObject);
		}

		/// <summary>
		/// Shown only in towns listed in the player's territory, where a stable can be founded or
		/// managed.
		/// </summary>
		private static bool YourStableMenu(MenuCallbackArgs args)
		{
			args.optionLeaveType = GameMenuOption.LeaveType.ManageGarrison;
			Settlement currentSettlement = Settlement.CurrentSettlement;
			if (!FourberieBehavior._territoryList.Contains(currentSettlement.StringId))
			{
				return false;
			}
			bool flag = false;
			bool isEnabled = true;
			TextObject textObject = new TextObject("OK", null);
			return Helpers.MenuHelper.SetOptionProperties(args, isEnabled, flag, textObject);
		}

		/// <summary>
		/// Hidden if a patron already exists, if the player owns the town, below champion tier, or
		/// without a stable. When shown, the first failing check disables it: no owner, merciful
		/// owner, hostile owner, war, the 6-day wait, outside 12:00 to 18:00, or a wounded player.
		/// </summary>
		private static bool PatronTrialMenu(MenuCallbackArgs args)
		{
			Hero hero;
			if (FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out hero))
			{
				return false;
			}
			args.optionLeaveType = GameMenuOption.LeaveType.Ransom;
			Settlement currentSettlement = Settlement.CurrentSettlement;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero);
			Hero owner = currentSettlement.Owner;
			CampaignTime campaignTime;
			FourberieBehavior._campaignTimeDictio.TryGetValue(951, out campaignTime);
			int num = 6;
			// Days since the last trial, rounded to one decimal. Example: 2.34 days becomes 2.3,
			// so the tooltip reads "wait 3.7 day(s)".
			double num2 = Math.Round((double)campaignTime.ElapsedDaysUntilNow, 1);
			double number = (double)num - num2;
			if (owner != null && owner == Hero.MainHero)
			{
				return false;
			}
			if (FourbFightClubBehavior.PitFighterTier(950) < 4)
			{
				return false;
			}
			if (hero == null)
			{
				return false;
			}
			bool flag = false;
			bool isEnabled = true;
			TextObject textObject = new TextObject("OK", null);
			if (owner == null)
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x177}The town has no owner.", null);
			}
			else if (owner.GetTraitLevel(DefaultTraits.Mercy) > 0)
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x178}The owner of the town has no interest in pit fights (Merciful trait).", null);
			}
			else if (owner.IsEnemy(Hero.MainHero))
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x179}The owner of the town hates you.", null);
			}
			else if (Hero.MainHero.MapFaction.IsAtWarWith(owner.MapFaction))
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x180}You are at war with this faction.", null);
			}
			else if (num2 < (double)num)
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", number.ToString("0.0"));
			}
			else if (CampaignTime.Now.GetHourOfDay > 18 || CampaignTime.Now.GetHourOfDay < 12)
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x181}Only possible afternoon.", null);
			}
			else if (Hero.MainHero.IsWounded)
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=FoCom66}You are wounded.", null);
			}
			return Helpers.MenuHelper.SetOptionProperties(args, isEnabled, flag, textObject);
		}

		private static bool PatronMenu(MenuCallbackArgs args)
		{
			Hero hero;
			if (!FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out hero))
			{
				return false;
			}
			args.optionLeaveType = GameMenuOption.LeaveType.Ransom;
			bool flag = false;
			bool isEnabled = true;
			TextObject textObject = new TextObject("OK", null);
			return Helpers.MenuHelper.SetOptionProperties(args, isEnabled, flag, textObject);
		}

		/// <summary>
		/// Disabled when the town has no gang leader to own a pit, or when that leader is the
		/// player's enemy.
		/// </summary>
		private bool MainPitCond(MenuCallbackArgs args)
		{
			args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
			bool flag = false;
			bool isEnabled = true;
			TextObject textObject = new TextObject("OK", null);
			Settlement currentSettlement = Settlement.CurrentSettlement;
			Hero hero = FourberieBehavior.GangLeaderPowerInSettlement(currentSettlement);
			if (hero == null)
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov128x020}There is no pit in this town.", null);
			}
			else if (hero.IsEnemy(Hero.MainHero))
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x182}The owner of the pit, {GANGLEAD}, hates you.", null).SetTextVariable("GANGLEAD", hero.Name.ToString());
			}
			return Helpers.MenuHelper.SetOptionProperties(args, isEnabled, flag, textObject);
		}

		/// <summary>
		/// Hidden until the career starts. Disabled without a stable, for a tier 1 fighter in a
		/// town outside the protector's culture, during fight hours, in daytime, or while wounded.
		/// </summary>
		private bool PitTrainCond(MenuCallbackArgs args)
		{
			if (!FourberieBehavior._crimeValue.ContainsKey(950))
			{
				return false;
			}
			bool flag = false;
			GetPitFightDay(ref flag);
			args.optionLeaveType = GameMenuOption.LeaveType.PracticeFight;
			bool flag2 = false;
			bool isEnabled = true;
			TextObject textObject = new TextObject("OK", null);
			Settlement currentSettlement = Settlement.CurrentSettlement;
			Hero hero;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero);
			int num = FourbFightClubBehavior.PitFighterTier(950);
			if (hero == null)
			{
				flag2 = true;
				isEnabled = false;
				if (FourberieBehavior._territoryList.Contains(currentSettlement.StringId))
				{
					textObject = new TextObject("{=Fov123x175}Need to be part of a stable. You can create your own stable.", null);
				}
				else
				{
					textObject = new TextObject("{=Fov123x176}Need to be part of a stable. Speak with the gang leader who owns the place.", null);
				}
			}
			else if (!hero.IsHumanPlayerCharacter && num == 1 && currentSettlement.Culture != hero.HomeSettlement.Culture)
			{
				flag2 = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x183}Pit fighter Tier is too low.", null);
			}
			else if (flag)
			{
				flag2 = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x184}No training possible tonight!", null);
			}
			else if (CampaignTime.Now.IsDayTime)
			{
				flag2 = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x185}Only accessible at night.", null);
			}
			else if (Hero.MainHero.IsWounded)
			{
				flag2 = true;
				isEnabled = false;
				textObject = new TextObject("{=FoCom66}You are wounded.", null);
			}
			return Helpers.MenuHelper.SetOptionProperties(args, isEnabled, flag2, textObject);
		}

		/// <summary>
		/// The checks run in order. Outside fight hours it names the next fight day and season.
		/// Without a stable, or for a joined-stable fighter below tier 3 in another culture's town,
		/// it is disabled. Entry 901 at 0 means all four types are used up tonight.
		/// </summary>
		private bool PitFighterCond(MenuCallbackArgs args)
		{
			bool isFightNow = false;
			int pitFightDay = GetPitFightDay(ref isFightNow);
			args.optionLeaveType = GameMenuOption.LeaveType.HostileAction;
			bool flag = false;
			bool isEnabled = true;
			TextObject textObject = new TextObject("OK", null);
			Settlement currentSettlement = Settlement.CurrentSettlement;
			Hero hero;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero);
			int num = FourbFightClubBehavior.PitFighterTier(950);
			if (!isFightNow)
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x186}The next fights are planned for {VAL2} {VAL}, at sundown.", null).SetTextVariable("VAL", pitFightDay).SetTextVariable("VAL2", GameTexts.FindText("str_season_" + CampaignTime.Now.GetSeasonOfYear.ToString(), null).ToString());
			}
			else if (hero == null)
			{
				flag = true;
				isEnabled = false;
				if (FourberieBehavior._territoryList.Contains(currentSettlement.StringId))
				{
					textObject = new TextObject("{=Fov123x175}Need to be part of a stable. You can create your own stable.", null);
				}
				else
				{
					textObject = new TextObject("{=Fov123x176}Need to be part of a stable. Speak with the gang leader who owns the place.", null);
				}
			}
			else if (!hero.IsHumanPlayerCharacter && num < 3 && currentSettlement.Culture != hero.HomeSettlement.Culture)
			{
				flag = true;
				isEnabled = false;
				textObject = new TextObject("{=Fov123x183}Pit fighter Tier is too low.", null);
			}
			else
			{
				int num2;
				if (isFightNow && FourberieBehavior._crimeValue.TryGetValue(901, out num2) && num2 == 0)
				{
					flag = true;
					isEnabled = false;
					textObject = new TextObject("{=Fov123x187}No more fights for tonight!", null);
				}
				else if (Hero.MainHero.IsWounded)
				{
					flag = true;
					isEnabled = false;
					textObject = new TextObject("{=FoCom66}You are wounded.", null);
				}
			}
			return Helpers.MenuHelper.SetOptionProperties(args, isEnabled, flag, textObject);
		}

		/// <summary>
		/// Builds the INTROPIT and INFOPIT texts for the pit menu. During fight hours it also pays
		/// out the previous set's bonus and resets the night's state. That is why the menu init has
		/// side effects.
		/// </summary>
		private static void FbMenuMainInit(MenuCallbackArgs args)
		{
			Settlement currentSettlement = Settlement.CurrentSettlement;
			if (currentSettlement != null)
			{
				args.MenuContext.SetBackgroundMeshName(currentSettlement.SettlementComponent.WaitMeshName);
			}
			TextObject textObject = new TextObject("{=Fov123x188}The place smells of sweat and blood. The enthusiasm of the crowd contrasts with the violence of the show...", null);
			MBTextManager.SetTextVariable("INTROPIT", textObject, false);
			Settlement currentSettlement2 = Settlement.CurrentSettlement;
			CultureObject culture = currentSettlement2.Culture;
			Hero hero = FourberieBehavior.GangLeaderPowerInSettlement(currentSettlement2);
			Hero hero2;
			FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero2);
			Hero owner = currentSettlement2.Owner;
			string text = string.Empty;
			string text2 = string.Empty;
			string text3 = string.Empty;
			if (owner != null)
			{
				if (owner.GetTraitLevel(DefaultTraits.Mercy) > 0)
				{
					text = new TextObject("{=Fov123x189}The ruler of this town, {VAL}, is not keen on allowing this kind of event.", null).SetTextVariable("VAL", owner.EncyclopediaLinkWithName).ToString();
				}
				else
				{
					text = new TextObject("{=Fov123x190}The ruler of this town, {VAL}, allows this kind of event.", null).SetTextVariable("VAL", owner.EncyclopediaLinkWithName).ToString();
				}
			}
			if (FourberieBehavior._territoryList.Contains(currentSettlement2.StringId))
			{
				text2 = new TextObject("{=Fov123x191}You own this place.", null).SetTextVariable("VAL", hero.EncyclopediaLinkWithName).SetTextVariable("CULT", culture.Name).ToString();
			}
			else if (hero != null)
			{
				if (hero2 != null && hero == hero2)
				{
					text2 = new TextObject("{=Fov123x192}{VAL} owns this place. The culture is {CULT}. You are a fighter of {GENDER} stable.", null).SetTextVariable("VAL", hero.EncyclopediaLinkWithName).SetTextVariable("CULT", culture.Name).SetTextVariable("GENDER", hero.IsFemale ? "her" : "his").ToString();
				}
				else
				{
					text2 = new TextObject("{=Fov123x193}{VAL} owns this place. The culture is {CULT}.", null).SetTextVariable("VAL", hero.EncyclopediaLinkWithName).SetTextVariable("CULT", culture.Name).ToString();
				}
			}
			bool flag = false;
			GetPitFightDay(ref flag);
			if (flag)
			{
				int num;
				FourberieBehavior._crimeValue.TryGetValue(901, out num);
				// When all four fight types are done, entry 903's bonus is paid once. The renown
				// equals the bonus, and the protector gains relation and power. A bonus above 1
				// adds relation with the pit owner and the guest. Above 3 it gives party
				// experience. 903 is removed afterward so reopening the menu pays nothing.
				if (num == 0)
				{
					int bonus;
					if (FourberieBehavior._crimeValue.TryGetValue(903, out bonus) && bonus > 0)
					{
						GainRenownAction.Apply(Hero.MainHero, (float)bonus, false);
						if (hero2 != null && !hero2.IsHumanPlayerCharacter)
						{
							ChangeRelationAction.ApplyPlayerRelation(hero2, bonus, true, true);
							hero2.AddPower((float)bonus);
						}
						if (bonus > 1)
						{
							if (hero != null && hero != hero2 && !hero.IsEnemy(Hero.MainHero))
							{
								ChangeRelationAction.ApplyPlayerRelation(hero, 2, true, true);
							}
							Hero hero3;
							if (FourberieBehavior._stringHeroDico.TryGetValue("pitGuest", out hero3) && hero3 != null && hero3 != hero2 && !hero3.IsEnemy(Hero.MainHero))
							{
								ChangeRelationAction.ApplyPlayerRelation(hero3, 2, true, true);
							}
						}
						if (bonus > 3)
						{
							FourberieBehavior.XpFornoMercyNoHonorinParty(0f, MobileParty.MainParty.MemberRoster);
						}
					}
					FourberieBehavior._crimeValue.Remove(903);
				}
				CampaignTime campaignTime;
				FourberieBehavior._campaignTimeDictio.TryGetValue(902, out campaignTime);
				Hero randomElement;
				FourberieBehavior._stringHeroDico.TryGetValue("pitGuest", out randomElement);
				// Resets the night when over 8 hours have passed since stamp 902. A fight window
				// lasts 6 hours (22:00 to 04:00), so this happens once per night. Entry 901 goes
				// back to 1435 (all four type digits), 903 to 0, and a new guest is chosen.
				if (campaignTime.ElapsedHoursUntilNow > 8f)
				{
					// The player's own protector is the guest when this pit's culture differs from
					// the protector's home culture. Otherwise a random foreign gang leader is
					// chosen.
					if (hero2 != null && culture != hero2.HomeSettlement.Culture)
					{
						randomElement = hero2;
					}
					else
					{
						randomElement = GetTodayGuest();
					}
					FourberieBehavior._crimeValue.Remove(901);
					FourberieBehavior._crimeValue.Add(901, 1435);
					FourberieBehavior._crimeValue.Remove(903);
					FourberieBehavior._crimeValue.Add(903, 0);
					FourberieBehavior._stringHeroDico.Remove("pitGuest");
					FourberieBehavior._stringHeroDico.Add("pitGuest", randomElement);
					FourberieBehavior._campaignTimeDictio.Remove(902);
					FourberieBehavior._campaignTimeDictio.Add(902, CampaignTime.Now);
				}
				if (randomElement != null)
				{
					if (hero2 != null && randomElement == hero2)
					{
						if (randomElement.IsHumanPlayerCharacter)
						{
							text3 = new TextObject("{=Fov123x194}Your stable is the guest tonight.", null).ToString();
						}
						else
						{
							text3 = new TextObject("{=Fov123x195}You are part of tonight's guest stable.", null).ToString();
						}
					}
					else
					{
						text3 = new TextObject("{=Fov123x196}Tonight's guest is the stable of {GL} from {VAL}.", null).SetTextVariable("GL", randomElement.EncyclopediaLinkWithName).SetTextVariable("VAL", randomElement.HomeSettlement.EncyclopediaLinkWithName).ToString();
						if (!randomElement.HasMet)
						{
							randomElement.SetHasMet();
						}
					}
				}
				else
				{
					text3 = new TextObject("{=Fov123x197}There is no guest tonight.", null).ToString();
				}
			}
			TextObject textObject2 = new TextObject("{=NoTXT}{RULER}{newline}{GANG}{newline}{GUEST}", null).SetTextVariable("RULER", text).SetTextVariable("GANG", text2).SetTextVariable("GUEST", text3);
			MBTextManager.SetTextVariable("INFOPIT", textObject2, false);
		}

		/// <summary>
		/// Puts the shared pit Location into the current town's LocationComplex by reading its
		/// private "_locations" dictionary through reflection. Any old entry is replaced so the
		/// Location belongs to this town. The mission then opens with the given spawn tag and scene
		/// level.
		/// </summary>
		private static void OpenMissionWithSettingPreviousLocation(string sceneName, string spawnPlayer, int sceneLvl)
		{
			Settlement currentSettlement = Settlement.CurrentSettlement;
			LocationComplex locationComplex = currentSettlement.LocationComplex;
			FieldInfo field = locationComplex.GetType().GetField("_locations", BindingFlags.Instance | BindingFlags.NonPublic);
			Dictionary<string, Location> dictionary = (Dictionary<string, Location>)field.GetValue(locationComplex);
			if (dictionary.ContainsKey("fo_pitFight"))
			{
				dictionary.Remove("fo_pitFight");
			}
			_pitFight.SetOwnerComplex(locationComplex);
			dictionary.Add("fo_pitFight", _pitFight);
			if (field != null)
			{
				field.SetValue(locationComplex, dictionary);
			}
			CultureObject culture = currentSettlement.Culture;
			if (sceneName == null)
			{
				// With no scene given, the town's culture picks the pit scene. Any culture not
				// listed falls back to the Vlandian scene.
				switch (culture.StringId)
				{
				case "battania":
					sceneName = "fb_pit_fight_battania";
					break;
				case "aserai":
					sceneName = "fb_pit_fight_aserai";
					break;
				case "khuzait":
					sceneName = "fb_pit_fight_khuzait";
					break;
				case "empire":
					sceneName = "fb_pit_fight_empire";
					break;
				case "sturgia":
					sceneName = "fb_pit_fight_sturgia";
					break;
				default:
					sceneName = "fb_pit_fight_vlandia";
					break;
				}
			}
			SandBoxMissions.OpenTownCenterMission(sceneName, sceneLvl, _pitFight, null, spawnPlayer);
		}

		/// <summary>
		/// Saves nothing. The static fields of this class are not written by this behavior.
		/// </summary>
		public override void SyncData(IDataStore dataStore)
		{
		}
	}
}
