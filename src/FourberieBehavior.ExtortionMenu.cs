/*
 * Runs the village extortion side mission, from a town menu offer to the payout after the fight.
 * Accepting the offer stores a random bound village in _extovillage, tracks it on the map, stamps
 * the town in _townExtoTiming and seeds _crimeValue key 93 with 0. In that village, the attack
 * option leads to one of three paths: the hostile-action menu if the player is at war with its
 * faction, a conversation with a notable, or a timed night wait that ends in a troop selection.
 * After the battle, exto_after_fight_init hands the result to ExtoPlayerEncounterResult.
 * AftermathExto then settles rewards by outcome code and clears _extovillage and key 93.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
	public partial class FourberieBehavior : CampaignBehaviorBase
	{
		
		/// <summary>
		/// Each outcome code in val (1 to 6) picks a mix of crime heat, relation with the gang
		/// leader, relation change for every local notable, and gang leader power. Gold is 1900
		/// plus the village hearth, except that code 6 pays nothing and code 3 pays half. For
		/// example, hearth 300 with code 3 gives (1900 + 300) / 2 = 1100 denars.
		/// </summary>
		private void AftermathExto(int val)
		{
			// The target stays in _extovillage until the end of this method, so it must still be
			// set when this runs.
			Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_extovillage.Settlement, false);
			Settlement settlement = _extovillage.Bound;
			// The hero is looked up for the town the village is bound to, not for the village. It
			// can be null, which the check further down allows for.
			Hero sidekick = GangLeaderPowerInSettlement(settlement);
			Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
			XpFornoMercyNoHonorinParty(250f, MobileParty.MainParty.MemberRoster);
			Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
			int gain = 0;
			float heat;
			int rel;
			int sidebonus;
			float power;
			if ((val != 6))
			{
				// The hearth is truncated to a whole number before it is added to the base 1900.
				int lhair = (int)_extovillage.Hearth;
				gain = (1900 + lhair);
			}
			heat = 0f;
			rel = 0;
			sidebonus = 0;
			power = 0f;
			if ((val == 1))
			{
				heat = 2f;
				rel = 4;
				sidebonus = -3;
				power = 5f;
			}
			else
			{
				if ((val == 2))
				{
					rel = 4;
					power = 5f;
				}
				else
				{
					if ((val == 3))
					{
						gain = (gain / 2);
						rel = -2;
						sidebonus = 2;
					}
					else
					{
						if ((val == 4))
						{
							heat = 5f;
							rel = 4;
							sidebonus = -1;
							power = 5f;
						}
						else
						{
							if ((val == 5))
							{
								heat = 10f;
								rel = 4;
								sidebonus = -3;
								power = 5f;
								// Code 5 also loots 10 units of the village's main product. When
								// the village type has none, it uses the "grain" item object
								// instead.
								ItemObject product = _extovillage.VillageType.PrimaryProduction;
								if ((product == null))
								{
									product = MBObjectManager.Instance.GetObject<ItemObject>("grain");
								}
								MobileParty.MainParty.ItemRoster.AddToCounts(product, 10);
							}
							else
							{
								if ((val == 6))
								{
									rel = 2;
									power = 5f;
								}
							}
						}
					}
				}
			}
			// The notables come from the settlement the player is in when this runs, and every
			// living one gets the same change.
			if ((sidebonus != 0))
			{
				List<Hero> notables = Settlement.CurrentSettlement.Notables;
				foreach (Hero n in notables)
				{
					if ((n != null && n.IsAlive))
					{
						ChangeRelationAction.ApplyPlayerRelation(n, sidebonus, true, true);
					}
				}
			}
			// The crime rating goes to the faction of the current settlement, so a positive heat
			// value raises the player's crime with that faction.
			if ((heat != 0f))
			{
				ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, heat, true);
			}
			if ((gain > 0))
			{
				GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, gain, false);
			}
			// Only code 1, the night-attack success, pays the bribed militia: 100 denars for each
			// survivor counted under key 93. For example, 7 survivors cost 700 denars. A count of
			// 0 or a missing key costs nothing.
			if ((val == 1))
			{
				int befhenchmen;
				if ((_crimeValue.TryGetValue(93, out befhenchmen) && (befhenchmen > 0)))
				{
					int price = (befhenchmen * 100);
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoEx31}As agreed, you paid the militia men who backed you up ({INV} survived).").SetTextVariable("INV", befhenchmen).ToString()));
					GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, price, false);
				}
			}
			if ((sidekick != null))
			{
				if ((rel != 0))
				{
					ChangeRelationAction.ApplyPlayerRelation(sidekick, rel, true, true);
				}
				if ((power > 0f))
				{
					sidekick.AddPower(power);
				}
			}
			// Every outcome except 3 costs 5 Honor and 5 Mercy trait xp.
			if ((val != 3))
			{
				Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
				Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5);
			}
			// Clearing the target and key 93 ends the mission, so ExtoActivated no longer matches
			// the village.
			_extovillage = null;
			_crimeValue.Remove(93);
			InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoEx15}Notable extortion completed.").ToString(), Colors.Green));
		}
		
		/// <summary>
		/// Being static, this method can only reach _stringHeroDico and _crimeValue if those fields
		/// are static too. It raises the supported gang leader to at least 400 power and drops the
		/// attacked one to at most 50. For example, 250 and 120 become 400 and 50, and values
		/// already past those limits are left alone.
		/// </summary>
		public static void AftermathGlBash(Hero supported, Hero attacked)
		{
			Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
			Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
			ChangeRelationAction.ApplyPlayerRelation(supported, 5, true, true);
			if ((supported.Power < 400f))
			{
				float milpower = (400f - supported.Power);
				supported.AddPower(milpower);
			}
			if ((attacked.Power > 50f))
			{
				float unpower = (attacked.Power - 50f);
				attacked.AddPower(-unpower);
			}
			// Removing these two entries and key 99 clears the state of this gang leader fight.
			_stringHeroDico.Remove("lowPowerGl");
			_stringHeroDico.Remove("highPowerGl");
			_crimeValue.Remove(99);
		}
		
		/// <summary>
		/// Picks a random village among those bound to the current settlement that are neither
		/// looted nor being raided. If every bound village is in one of those states, it picks from
		/// all of them.
		/// </summary>
		private Village GetRandomVillage()
		{
			List<Village> villages = new List<Village>();
			foreach (Village village in Settlement.CurrentSettlement.BoundVillages)
			{
				if (village.VillageState != Village.VillageStates.Looted && village.VillageState != Village.VillageStates.BeingRaided)
					villages.Add(village);
			}
			if (villages.Count == 0)
			{
				foreach (Village village in Settlement.CurrentSettlement.BoundVillages)
				{
					villages.Add(village);
				}
				return villages[MBRandom.RandomInt(0, villages.Count)];
			}
			else
				return villages[MBRandom.RandomInt(0, villages.Count)];
		}

		/// <summary>
		/// The option shows only in the village stored in _extovillage. Elsewhere it returns false
		/// and stays hidden. There it is greyed out with a reason while the player is in an army or
		/// wounded. When both are true, the wounded reason is shown because it is assigned last.
		/// </summary>
		private bool ExtoActivated(MenuCallbackArgs args)
		{
			args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
			if (Settlement.CurrentSettlement.Village == _extovillage)
			{
				var isDisabled = false; 
				var enableOptions = true;
				var reason = new TextObject("OK");
				
				if (Hero.MainHero.PartyBelongedTo != null && Hero.MainHero.PartyBelongedTo.Army != null) 
				{
					isDisabled = true;
					enableOptions = false;
					reason = new TextObject("{=FoCom65}Not available while in an army.");
				}
				if (Hero.MainHero.IsWounded)
				{
					isDisabled = true;
					enableOptions = false;
					reason = new TextObject("{=FoCom66}You are wounded.");
				}
				return MenuHelper.SetOptionProperties(args, enableOptions, isDisabled, reason);
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Used as the lock rule in the troop selection, so the player character and troops marked
		/// non-transferable cannot be toggled.
		/// </summary>
		private bool CanChangeStatusOfTroop(CharacterObject character)
		{
			return (!character.IsPlayerCharacter && !character.IsNotTransferableInHideouts);
		}
		
		/// <summary>
		/// Registers the town offer, the village attack and abandon options, the night wait, and
		/// the menus for the success, fight, raid, failure and post-battle results.
		/// </summary>
		private void MenuExtortionF(CampaignGameStarter campaignGameSystemStarter)
		{
			campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitexto", "{=FoEx01}Notable extortion", new GameMenuOption.OnConditionDelegate(ActionExto_cond), delegate(MenuCallbackArgs _)
				{
					// Any click clears this town's timestamp, so choosing "Not now" also leaves it
					// cleared. Only accepting stores the time again.
					_townExtoTiming.Remove(Settlement.CurrentSettlement.StringId);
					Village extovillage = GetRandomVillage();
					InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoEx13}Kind reminder").ToString(), new TextObject("{=FoEx04}Local gang leader {GANGLEAD} wants you to go to the nearby village of {EXTOVILL}. The notables there are always late with their payments and need to be taught some discipline. You may keep any denars that you can shake out of them.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).SetTextVariable("EXTOVILL", extovillage.ToString()).ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate()
					{
						_extovillage = null;
						_extovillage = extovillage;
						Campaign.Current.VisualTrackerManager.RegisterObject(_extovillage.Settlement);
						// The timestamp is removed before it is added, so Add never meets a key
						// that is already there.
						_townExtoTiming.Remove(Settlement.CurrentSettlement.StringId);
						_townExtoTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
						// Key 93 starts at 0 as the survivor count that AftermathExto later bills
						// at 100 denars each.
						_crimeValue.Remove(93);
						_crimeValue.Add(93, 0);
						GameMenu.SwitchToMenu("town_fourberie");
					}, delegate()
					{
						GameMenu.SwitchToMenu("town_fourberie");
					}, "", 0f, null, null, null), true, false);
				}, false, -1, false);
			
			// At war, the player is sent to the regular hostile actions. If the village belongs to
			// the player's faction, or at least one notable has a relation of 0 or more, a
			// conversation opens with a random living notable. Otherwise the night attack with
			// bribed militia starts through StartTimerAction6.
			campaignGameSystemStarter.AddGameMenuOption("village", "exto_attack", "{=FoEx05}Give the locals a lesson.", new GameMenuOption.OnConditionDelegate(ExtoActivated), delegate(MenuCallbackArgs x)
				{
					Settlement current = Settlement.CurrentSettlement;
					if (current.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction))
					{
						InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom67}War opportunity").ToString(), new TextObject("{=FoEx16}You are at war with the faction of this village. Forcing them to give you supplies or volunteers may also be a good lesson for them...").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
						GameMenu.SwitchToMenu("village_hostile_action");
					}
					else
					{
						if (((current.MapFaction == Clan.PlayerClan.MapFaction) || (current.Notables.Count((Hero n) => (n.GetRelationWithPlayer() >= 0f)) > 0)))
						{
							CampaignMapConversation.OpenConversation(new ConversationCharacterData(CharacterObject.PlayerCharacter, null, false, false, false, false, false, false), new ConversationCharacterData(current.Notables.GetRandomElementWithPredicate((Hero h) => h.IsAlive).CharacterObject, null, false, false, false, false, false, false));
						}
						else
						{
							InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoEx06}Like a militia").ToString(), new TextObject("{=FoEx17}Attacking a village may be considered a declaration of war.{newline}You left your troops behind and decided to approach at night for the sake of discretion.{newline}On the way, you bribed some militia men to back you up (100 denars each, to be paid afterwards).").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
							StartTimerAction6();
						}
					}
				}, false, -1, false);
			
			// Abandoning from the hostile-action or looted menus clears the target and key 93
			// without rewards or penalties, then leaves the village.
			campaignGameSystemStarter.AddGameMenuOption("village_hostile_action", "exto_giveup", "{=FoCom68}Abandon the Fourberie mission", new GameMenuOption.OnConditionDelegate(ExtoActivated), delegate(MenuCallbackArgs x) 
				{
					_extovillage = null;
					_crimeValue.Remove(93);
					PlayerEncounter.LeaveSettlement();
					PlayerEncounter.Finish(true);
				}, false, -1, false);
			
			campaignGameSystemStarter.AddGameMenuOption("village_looted", "exto_giveup", "{=FoCom68}Abandon the Fourberie mission", new GameMenuOption.OnConditionDelegate(ExtoActivated), delegate(MenuCallbackArgs x) 
				{
					_extovillage = null;
					_crimeValue.Remove(93);
					PlayerEncounter.LeaveSettlement();
					PlayerEncounter.Finish(true);
				}, false, -1, false);
			
			// Progress is the hours since _startTime divided by _duration. For example, 3 hours
			// into a 6 hour wait shows 0.5. When the wait completes, the game switches to the
			// attack menu.
			campaignGameSystemStarter.AddWaitGameMenu("village_exto_wait", "{=FoEx08}The attack will start at night...", delegate(MenuCallbackArgs args)
				{
					args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
					args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
				}, delegate(MenuCallbackArgs args)
				{
					args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
					args.optionLeaveType = GameMenuOption.LeaveType.Wait;
					return true;
				}, delegate(MenuCallbackArgs args)
				{
					GameMenu.SwitchToMenu("village_extoattack");
				}, delegate(MenuCallbackArgs args, CampaignTime dt)
				{
					args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration);
				}, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);
			
			// Leaving the wait returns to the normal village menu and keeps the mission state, so
			// the attack option is offered again.
			campaignGameSystemStarter.AddGameMenuOption("village_exto_wait", "fb_village_wait_leave", "{=FoCom26}Wait a second!", (MenuCallbackArgs args) => 
				{
					args.optionLeaveType = GameMenuOption.LeaveType.Leave;
					return true;
				}, delegate(MenuCallbackArgs args) 
				{
					GameMenu.SwitchToMenu("village");
				}, false, -1, false);

			campaignGameSystemStarter.AddGameMenu("village_extosuccess", "{=FoEx09}It was a hard fight, but the notables learned not to miss their payments...", delegate {}, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

			// Success settles the mission with outcome 1, the one that also pays the surviving
			// militia.
			campaignGameSystemStarter.AddGameMenuOption("village_extosuccess", "village_fb_back", "{=FoCom27}Sure!", new GameMenuOption.OnConditionDelegate(BackCondition), delegate(MenuCallbackArgs _)
				{
					AftermathExto(1);
					PlayerEncounter.LeaveSettlement();
					PlayerEncounter.Finish();
				}, false, -1, false);
			
			campaignGameSystemStarter.AddGameMenu("village_extoattack", "{=FoEx10}Apparently the notables heard about your visit and decided to welcome you accordingly!", delegate(MenuCallbackArgs args)
				{
					Village village = Settlement.CurrentSettlement.Village;
					args.MenuContext.SetBackgroundMeshName(village.WaitMeshName);
				}, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

			// If the village is being raided, the fight is replaced by the raid menu. Otherwise
			// the selectable roster holds elite melee militia plus every hero in the party. The
			// preselected roster holds the same militia plus the player, who cannot be deselected.
			// The choice is passed to TroopRosterManageExto.
			campaignGameSystemStarter.AddGameMenuOption("village_extoattack", "town_fb_back", "{=FoCom28}Great!", new GameMenuOption.OnConditionDelegate(AttackCondition), delegate(MenuCallbackArgs args) 
				{
					if (Settlement.CurrentSettlement.IsUnderRaid)
					{
						GameMenu.SwitchToMenu("village_exto_endfight");
					}
					else
					{
						TroopRoster playerTroops = TroopRoster.CreateDummyTroopRoster();
						TroopRoster companions = TroopRoster.CreateDummyTroopRoster();
						// Helpers are 9 plus one for every 30 militia, with integer division. For
						// example, 90 militia give 9 + 3 = 12.
						int militiaHelpers = (9 + (int)Settlement.CurrentSettlement.Village.Militia / 30);
						playerTroops.AddToCounts(Settlement.CurrentSettlement.Culture.MeleeEliteMilitiaTroop, militiaHelpers, false, 0, 0, true, -1);
						companions.AddToCounts(Settlement.CurrentSettlement.Culture.MeleeEliteMilitiaTroop, militiaHelpers, false, 0, 0, true, -1);
						foreach (TroopRosterElement elem in MobileParty.MainParty.MemberRoster.GetTroopRoster())
						{
							if (elem.Character.IsHero)
							{
								playerTroops.Add(elem);
							}
						}
						companions.AddToCounts(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.IsPlayerCharacter), 1, false, 0, 0, true, -1);

						// The selection cap is the healthy count of the selectable roster, capped
						// at 15. For example, 12 militia plus 3 healthy heroes reach the cap of 15
						// exactly.
						int count = Math.Min(playerTroops.TotalHealthyCount, 15);
						args.MenuContext.OpenTroopSelection(playerTroops, companions, new Func<CharacterObject, bool>(CanChangeStatusOfTroop), new Action<TroopRoster>(TroopRosterManageExto), count, 1);
					}
				}, false, -1, false);
			
			// Leaving here ends the encounter but keeps _extovillage, so the mission can be tried
			// again later.
			campaignGameSystemStarter.AddGameMenuOption("village_extoattack", "town_fb_end", "{=FoCom12}Stop and leave", new GameMenuOption.OnConditionDelegate(BackCondition), delegate(MenuCallbackArgs _)
				{
					PlayerEncounter.LeaveSettlement();
					PlayerEncounter.Finish(true);
				}, false, -1, false);
			
			campaignGameSystemStarter.AddGameMenu("village_exto_endfight", "{=FoEx11}The village is being raided.", delegate {}, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

			// A raid ends the mission: the target is cleared and the battle is finalized before
			// the player leaves.
			campaignGameSystemStarter.AddGameMenuOption("village_exto_endfight", "village_fb_back", "{=FoCom24}Damn it!", new GameMenuOption.OnConditionDelegate(BackCondition), delegate(MenuCallbackArgs _)
				{
					_extovillage = null;
					PlayerEncounter.Current.FinalizeBattle();
					PlayerEncounter.LeaveSettlement();
					PlayerEncounter.Finish();
				}, false, -1, false);
			
			campaignGameSystemStarter.AddGameMenu("village_exto_fail", "{=FoEx12}The notables have no further use for you and decided to let you go. They took some denars as compensation.", delegate { }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

			// Failure costs 1000 plus the hearth of the current village. For example, hearth 250
			// costs 1250 denars.
			campaignGameSystemStarter.AddGameMenuOption("village_exto_fail", "village_fb_back", "{=FoCom24}Damn it!", new GameMenuOption.OnConditionDelegate(BackCondition), delegate(MenuCallbackArgs _)
				{
					int hair = (int)Settlement.CurrentSettlement.Village.Hearth;
					int denarsaver = 1000 + hair;
					GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, denarsaver, false);
					Settlement villsettle = _extovillage.Settlement;
					// The grudge and the extra crime apply only when the owning clan is in a
					// kingdom, is not a rebel clan, and its faction is not led by the player.
					if (villsettle.OwnerClan != null && villsettle.OwnerClan.Kingdom != null && !villsettle.OwnerClan.IsRebelClan
						&& villsettle.OwnerClan.MapFaction.Leader != Hero.MainHero)
					{
						Clan kingdomlord = villsettle.OwnerClan;
						ClanGrudgeChange(kingdomlord.StringId, 3, kingdomlord.EncyclopediaLinkWithName.ToString());
						ChangeCrimeRatingAction.Apply(villsettle.MapFaction, 10f, true);
					}
					_extovillage = null;
					PlayerEncounter.LeaveSettlement();
					PlayerEncounter.Finish(true);
				}, false, -1, false);

			// The text is empty because the init callback only processes the battle result.
			campaignGameSystemStarter.AddGameMenu("village_exto_init", "", new OnInitDelegate(exto_after_fight_init), GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
		}
		
		
		/// <summary>
		/// This acts only when _BanditryMissionStarted is set. The winner is read before
		/// FinalizeBattle, and the flag is reset afterwards so a later visit to this menu does not
		/// process the same battle twice.
		/// </summary>
		private void exto_after_fight_init(MenuCallbackArgs args)
		{
			if (_BanditryMissionStarted)
			{
				bool flag = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
				PlayerEncounter.Current.FinalizeBattle();
				ExtoPlayerEncounterResult(flag);
				_BanditryMissionStarted = false;
			}
		}
		
	}
}
