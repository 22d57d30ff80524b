/*
 * Adds campaign menus and menu options for criminal activities. These cover entering a town
 * through helpers or a bribe, joining encounters, calling bandit followers into battles and
 * sieges, and opening a scheme room. They also cover a paid draw of random market items, paid
 * wound healing, and the outcome menus of a prison break, a trap and an assassination.
 * SubMenuFourbF and MenuFourbF each receive the game starter and register everything; within each,
 * a menu is added before its own options. Condition delegates decide whether an option shows or is
 * enabled. Consequence delegates switch menus, move gold, or set and remove integer keys in the
 * shared _crimeValue dictionary. HealYourWound and the fortune option read keys 2, 3 and 560 of
 * that dictionary to halve their prices.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Fourberie
{

	public partial class FourberieBehavior : CampaignBehaviorBase
	{	
		//game menus
		private void SubMenuFourbF(CampaignGameStarter campaignGameSystemStarter)
		{
			// Success menu with an empty init; its only exit is the continue option registered
			// next.
			campaignGameSystemStarter.AddGameMenu("fb_prison_break_success", "{=FoDiagm81}The prison break was a success! Now it's time to leave this town.", new OnInitDelegate((MenuCallbackArgs args) =>
			{
			}), GameOverlays.MenuOverlayType.None, (GameMenu.MenuFlags)0, null);
			campaignGameSystemStarter.AddGameMenuOption("fb_prison_break_success", "continue", "{=DM6luo3c}Continue", new GameMenuOption.OnConditionDelegate(game_menu_continue_on_condition), new GameMenuOption.OnConsequenceDelegate(settlement_prison_break_success_continue_on_consequence), false, -1, false, null);

			// The flag is set after switching to the town menu so that the player counts as inside
			// the settlement. Key 110 is removed before being added so that an existing entry is
			// replaced instead of Add throwing on a duplicate key.
			campaignGameSystemStarter.AddGameMenuOption("town_outside", "town_visitsubfourb", "{=FoCom53}Call some lads to get you in.", new GameMenuOption.OnConditionDelegate(this.SubEnter_cond), delegate (MenuCallbackArgs _)
			{
				GameMenu.SwitchToMenu("town");
				PlayerEncounter.LocationEncounter.IsInsideOfASettlement = true;
				_crimeValue.Remove(110);
				_crimeValue.Add(110, 1);
			}, false, 1, false, null);
			// The bribe price is town prosperity truncated to an int, so prosperity 4321.7 costs
			// 4321 gold. With less gold the player only sees a message, and nothing else changes.
			campaignGameSystemStarter.AddGameMenuOption("town_outside", "town_visitsubfourb", "{=FoOutlaw10}Bribe the guards to let you in.", new GameMenuOption.OnConditionDelegate(this.EnterBandit_cond), delegate (MenuCallbackArgs _)
			{
				if (Hero.MainHero.Gold < (int)Settlement.CurrentSettlement.Town.Prosperity)
				{
					InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money.", null).ToString(), new TextObject("{=FoCom32}Come back when you have the money!", null).ToString(), true, false, new TextObject("{=FoCom01}Okay", null).ToString(), "", null, null, "", 0f, null, null, null), false, false);
				}
				else
				{
					// Charges the same truncated prosperity amount that was checked above, then
					// enters the town exactly like the previous option.
					GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, (int)Settlement.CurrentSettlement.Town.Prosperity, false);
					GameMenu.SwitchToMenu("town");
					PlayerEncounter.LocationEncounter.IsInsideOfASettlement = true;
					_crimeValue.Remove(110);
					_crimeValue.Add(110, 1);
				}
			}, false, 1, false, null);

			// These join-encounter options use this class's own conditions but the consequences
			// defined below.
			campaignGameSystemStarter.AddGameMenuOption("join_encounter", "join_encounter_help_attackers", "{=h3yEHb4U}Help {ATTACKER}.", new GameMenuOption.OnConditionDelegate(EncouHelpAtt_cond), new GameMenuOption.OnConsequenceDelegate(game_menu_join_encounter_help_attackers_on_consequence), false, -1, false, null);
			campaignGameSystemStarter.AddGameMenuOption("join_encounter", "join_encounter_help_defenders", "{=FwIgakj8}Help {DEFENDER}.", new GameMenuOption.OnConditionDelegate(EncouHelpDef_cond), new GameMenuOption.OnConsequenceDelegate(game_menu_join_encounter_help_defenders_on_consequence), false, -1, false, null);
			
			// All three follower options call GatherBanditsRequest; which one shows depends on the
			// player's side and whether they command a siege.
			campaignGameSystemStarter.AddGameMenuOption("encounter", "get_help_defenders", "{=FoOutlaw27}Add followers to your party", new GameMenuOption.OnConditionDelegate(add_def_bandits_cond), new GameMenuOption.OnConsequenceDelegate(this.get_help_bandits_conse), false, -1, false, null);
			campaignGameSystemStarter.AddGameMenuOption("encounter", "get_help_attackers", "{=FoOutlaw27}Add followers to your party", new GameMenuOption.OnConditionDelegate(add_att_bandits_cond), new GameMenuOption.OnConsequenceDelegate(this.get_help_bandits_conse), false, -1, false, null);
			campaignGameSystemStarter.AddGameMenuOption("menu_siege_strategies", "get_help_attackers", "{=FoOutlaw27}Add followers to your party", new GameMenuOption.OnConditionDelegate(get_help_sieg_bandits_cond), new GameMenuOption.OnConsequenceDelegate(this.get_help_bandits_conse), false, -1, false, null);


		}
		/// <summary>
		/// Shows only when the player defends in a map event, the follower list is non-empty, and
		/// none of its parties is already on the attacking side. The leave type is set even when
		/// the result is false.
		/// </summary>
		private bool add_def_bandits_cond(MenuCallbackArgs args)
		{
			args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
			MapEvent mapEvent = MapEvent.PlayerMapEvent;
			return mapEvent != null && _banditsFollowers != null && _banditsFollowers.Any<MobileParty>() && mapEvent.PlayerSide == BattleSideEnum.Defender && !_banditsFollowers.Any((MobileParty mobPty) => mapEvent.AttackerSide.Parties.Any((MapEventParty party) => party.Party == mobPty.Party));
		}
		/// <summary>
		/// Mirror of the defender check: the player attacks, and no follower party is already among
		/// the defenders.
		/// </summary>
		private bool add_att_bandits_cond(MenuCallbackArgs args)
		{
			args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
			MapEvent mapEvent = MapEvent.PlayerMapEvent;
			return mapEvent != null && _banditsFollowers != null && _banditsFollowers.Any<MobileParty>() && mapEvent.PlayerSide == BattleSideEnum.Attacker && !_banditsFollowers.Any((MobileParty mobPty) => mapEvent.DefenderSide.Parties.Any((MapEventParty party) => party.Party == mobPty.Party));
		}
		/// <summary>
		/// Returns false only when the list exists but is empty and the player is not besieging.
		/// With a null list, or while besieging, the option is shown and may only be disabled.
		/// </summary>
		private bool get_help_sieg_bandits_cond(MenuCallbackArgs args)
		{
			args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
			if (_banditsFollowers != null && !_banditsFollowers.Any<MobileParty>() && MobileParty.MainParty.BesiegedSettlement == null)
			{
				return false;
			}
			else
			{
				// Each link is null-checked before the besieger camp's leader is compared with the
				// main party.
				if (MobileParty.MainParty.BesiegedSettlement != null && MobileParty.MainParty.BesiegedSettlement.SiegeEvent != null && MobileParty.MainParty.BesiegedSettlement.SiegeEvent.BesiegerCamp != null && MobileParty.MainParty.BesiegedSettlement.SiegeEvent.BesiegerCamp.LeaderParty == MobileParty.MainParty)
				{
					if (Hero.MainHero.IsWounded)
					{
						args.IsEnabled = false;
						args.Tooltip = new TextObject("{=gzYuWR28}You are wounded, and in no condition to lead an assault.", null);
					}
				}
				else
				{
					args.IsEnabled = false;
					args.Tooltip = new TextObject("{=1Hd19nq5}You are not in command of this siege.", null);
				}
				// Reached in every case past the early exit, so the option stays visible with a
				// tooltip explaining why it is disabled.
				return true;
			}
		}
		private void get_help_bandits_conse(MenuCallbackArgs args)
		{
			GatherBanditsRequest();
		}
		/// <summary>
		/// The encounter menu opens only if an encounter still exists after joining the battle.
		/// </summary>
		private void game_menu_join_encounter_help_defenders_on_consequence(MenuCallbackArgs args)
		{
			PlayerEncounter.JoinBattle(BattleSideEnum.Defender);
			if (PlayerEncounter.Current != null)
			{
				GameMenu.SwitchToMenu("encounter");
			}
		}
		/// <summary>
		/// The player first leaves a besieged settlement so they can join from outside. If
		/// defenders still have troops, the encounter menu handles the fight. Otherwise the next
		/// menu depends on army state: an army leader goes to raiding_village and holds position.
		/// An army member is merged into the army if not yet attached, then goes to the raid or
		/// army wait menu. Without an army the player goes to the raid or siege strategy menu and
		/// holds position.
		/// </summary>
		private void game_menu_join_encounter_help_attackers_on_consequence(MenuCallbackArgs args)
		{
			if (PlayerEncounter.InsideSettlement && PlayerEncounter.EncounterSettlement.IsUnderSiege)
			{
				PlayerEncounter.LeaveSettlement();
			}
			PlayerEncounter.JoinBattle(BattleSideEnum.Attacker);
			if (PlayerEncounter.Battle.DefenderSide.TroopCount > 0)
			{
				GameMenu.SwitchToMenu("encounter");
				return;
			}
			if (MobileParty.MainParty.Army != null)
			{
				if (MobileParty.MainParty.Army.LeaderParty == MobileParty.MainParty)
				{
					GameMenu.SwitchToMenu("raiding_village");
					MobileParty.MainParty.Ai.SetMoveModeHold();
					return;
				}
				if (!MobileParty.MainParty.Army.LeaderParty.AttachedParties.Contains(MobileParty.MainParty))
				{
					MobileParty.MainParty.Army.AddPartyToMergedParties(MobileParty.MainParty);
					// After merging, the camera follows the army leader and the army overlay is
					// refreshed.
					Campaign.Current.CameraFollowParty = MobileParty.MainParty.Army.LeaderParty.Party;
					CampaignEventDispatcher.Instance.OnArmyOverlaySetDirty();
				}
				if (PlayerEncounter.Battle.IsRaid)
				{
					GameMenu.SwitchToMenu("raiding_village");
					return;
				}
				GameMenu.SwitchToMenu("army_wait");
				return;
			}
			else
			{
				if (PlayerEncounter.Battle.IsRaid)
				{
					GameMenu.SwitchToMenu("raiding_village");
					MobileParty.MainParty.Ai.SetMoveModeHold();
					return;
				}
				GameMenu.SwitchToMenu("menu_siege_strategies");
				MobileParty.MainParty.Ai.SetMoveModeHold();
				return;
			}
		}
		/// <summary>
		/// Registers the scheme room entries, the disguise alert, the main Fourberie menu, the
		/// backstreet services, and the trap and assassination result menus.
		/// </summary>
		private void MenuFourbF(CampaignGameStarter campaignGameSystemStarter)
		{

			// Key 500 is set to 2 only when absent, so an existing value is kept. DeleteVMLayer
			// runs before SchemeRoomVM opens the scheme room view.
			campaignGameSystemStarter.AddGameMenuOption("town_keep", "townschemeroom", "{=FoCrimEnt71}Scheme Room", new GameMenuOption.OnConditionDelegate(SchemeRoomCond), delegate (MenuCallbackArgs _)
			{
				if (!_crimeValue.ContainsKey(500))
				{
					_crimeValue.Remove(500);
					_crimeValue.Add(500, 2);
				}
				DeleteVMLayer();
				SchemeRoomVM();
			}, false, 1, false, null);

			// Same scheme room entry, offered from the castle menu with the same condition.
			campaignGameSystemStarter.AddGameMenuOption("castle", "castleschemeroom", "{=FoCrimEnt71}Scheme Room", new GameMenuOption.OnConditionDelegate(SchemeRoomCond), delegate (MenuCallbackArgs _)
			{
				if (!_crimeValue.ContainsKey(500))
				{
					_crimeValue.Remove(500);
					_crimeValue.Add(500, 2);
				}
				DeleteVMLayer();
				SchemeRoomVM();
			}, false, 1, false, null);

			// The alert text comes from fb_menu_disguisealert_on_init. Leaving both exits the
			// settlement and finishes the encounter.
			campaignGameSystemStarter.AddGameMenu("town_disguisealert", "{DISGUISE_ALERT}", new OnInitDelegate(fb_menu_disguisealert_on_init), GameOverlays.MenuOverlayType.None, (GameMenu.MenuFlags)0, null);
			campaignGameSystemStarter.AddGameMenuOption("town_disguisealert", "town_disguisealert_leave", "{=FoCom09}Leave", new GameMenuOption.OnConditionDelegate(BackCondition), delegate (MenuCallbackArgs _)
			{
				PlayerEncounter.LeaveSettlement();
				PlayerEncounter.Finish(true);
			}, false, -1, false, null);

			// INFO and INTRO are filled by fb_menu_main_on_init; the menu is reached from the town
			// menu option below.
			campaignGameSystemStarter.AddGameMenu("town_fourberie", "{INFO}{NWL}{INTRO}", new OnInitDelegate(fb_menu_main_on_init), GameOverlays.MenuOverlayType.SettlementWithBoth, (GameMenu.MenuFlags)0, null);
			campaignGameSystemStarter.AddGameMenuOption("town", "town_visitfourberie", "{=FoMa01}Fourberie", new GameMenuOption.OnConditionDelegate(this.MainMenuFourbCond), delegate (MenuCallbackArgs _)
			{
				GameMenu.SwitchToMenu("town_fourberie");
			}, false, 1, false, null);

			// Scheme room entry inside the Fourberie menu, gated by its own condition instead of
			// SchemeRoomCond.
			campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "townschemeroom", "{=FoCrimEnt71}Scheme Room", new GameMenuOption.OnConditionDelegate(this.SchemeRoomFourbMenuCond), delegate (MenuCallbackArgs _)
			{
				if (!_crimeValue.ContainsKey(500))
				{
					_crimeValue.Remove(500);
					_crimeValue.Add(500, 2);
				}
				DeleteVMLayer();
				SchemeRoomVM();
			}, false, 1, false, null);

			campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "town_fortune", "{=FoMa03}Reveal your good fortune", new GameMenuOption.OnConditionDelegate(ButtonFortune_cond), delegate (MenuCallbackArgs _)
			{
				// Prosperity is truncated before integer division. With prosperity 5000 and
				// security 40 the cost is 700 + 500 + 200 = 1400. It is halved by integer division
				// to 700 in the crime base town when PaymasterCond holds and key 2 exists.
				int cost = 700 + (int)Settlement.CurrentSettlement.Town.Prosperity/10 + (int)Settlement.CurrentSettlement.Town.Security*5;
				int f;
				if(PaymasterCond() && Settlement.CurrentSettlement == _crimebase && _crimeValue.TryGetValue(2,out f))
				{
					cost = cost / 2;
				}
				// A fresh stash is made on each use, so only this draw's items are shown.
				_stash = new ItemRoster();
				List<InquiryElement> list = new List<InquiryElement>();
				int num3 = 1;
				// Up to 10 choices are listed, but only while gold is above num3 times the cost.
				// With gold at or below cost the list is empty.
				while (num3 <= 10 && Hero.MainHero.Gold > num3 * cost)
				{
					string text5 = new TextObject("{=FoCom83} attempt(s) for ", null).ToString();
					string str = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";
					string text6 = num3.ToString() + text5 + (num3 * cost).ToString() + str;
					// The identifier is the attempt count as text, parsed back after selection.
					list.Add(new InquiryElement(num3.ToString(), text6, null));
					num3++;
				}
				string titleText3 = new TextObject("{=FoMa03}Reveal your good fortune", null).ToString();
				string text7 = new TextObject("{=FoCom06}It's your lucky day!", null).ToString();
				// Exactly one choice must be picked; the affirmative handler receives the
				// selection.
				MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText3, 
						new TextObject("{=Fov90xx29}Items are randomly chosen from this town market.{newline}The cost is based on prosperity and security.{newline}Cost is halved in the town where you have a criminal base (need a gambling den).", null).ToString(), list, true, 1, 1, text7, null, delegate (List<InquiryElement> args)
				{
					// An empty or null selection charges nothing and draws nothing.
					if (args != null && args.Any<InquiryElement>())
					{
						InformationManager.HideInquiry();

						string text9 = args.Select((InquiryElement element) => element.Identifier as string).First<string>();

						// Roguery XP is granted once per purchase, whatever the number of
						// attempts.
						Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 200f);
						int num = 1;
						int num2 = 10000;
						int num4 = int.Parse(text9);

						// The loop ends when num passes the chosen count, or when the market has no
						// item left that the next draw could accept. Each pass where num
						// is a multiple of 3 takes one draw under 100000 value, and num advances
						// even if that draw is rejected. The other draw advances num only when the
						// item is under 10000, so rejected draws are simply retried.
						while (num <= num4)
						{
							// Trace for 4 attempts: num 1 and 2 each take cheap draws. At num 3
							// one draw under 100000 is tried and num becomes 4; a final cheap draw
							// moves num to 5. At most 4 items result.
							if (FourberieBehavior.IsDivisible(num,3))
							{
								if (!Settlement.CurrentSettlement.ItemRoster.Any<ItemRosterElement>())
								{
									break;
								}
								ItemRosterElement randomElement = Settlement.CurrentSettlement.ItemRoster.GetRandomElement();
								if (randomElement.EquipmentElement.ItemValue < 100000)
								{
									// Each accepted draw moves one unit from the market roster
									// into the stash.
									_stash.AddToCounts(randomElement.EquipmentElement.Item, 1);
									Settlement.CurrentSettlement.ItemRoster.AddToCounts(randomElement.EquipmentElement.Item, -1);
								}
								num += 1;
							}
							if (num <= num4)
							{
								if (!Settlement.CurrentSettlement.ItemRoster.Any((ItemRosterElement e) => e.EquipmentElement.ItemValue < num2))
								{
									break;
								}
								ItemRosterElement randomElement = Settlement.CurrentSettlement.ItemRoster.GetRandomElement();
								if (randomElement.EquipmentElement.ItemValue < num2) //10000
								{
									_stash.AddToCounts(randomElement.EquipmentElement.Item, 1);
									Settlement.CurrentSettlement.ItemRoster.AddToCounts(randomElement.EquipmentElement.Item, -1);
									num += 1;
								}
							}
							
						}
						// The stash screen opens first. The charge is the chosen count times cost,
						// even if the loop stopped early with fewer items.
						InventoryManager.OpenScreenAsStash(_stash);
						GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, int.Parse(text9) * cost, false);
					}
				}, null, "", false), false, false);
			}, false, 1, false, null);

			// Healing returns to the backstreet menu so the option can be used again.
			campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "town_visitwound", "{=FoMa04}Heal your wounds", new GameMenuOption.OnConditionDelegate(town_healwound_cond), delegate (MenuCallbackArgs _)
			{
				HealYourWound();
				GameMenu.SwitchToMenu("town_backstreet");
			}, false, 1, false, null);

			// Menu shown after the trap wound; its init does nothing.
			campaignGameSystemStarter.AddGameMenu("town_asstrapsucc", "{=FoDiagm83}You are severely wounded, in agony...", delegate (MenuCallbackArgs args)
			{
			}, GameOverlays.MenuOverlayType.SettlementWithParties, (GameMenu.MenuFlags)0, null);
			campaignGameSystemStarter.AddGameMenuOption("town_asstrapsucc", "town_fb_backass", "{=FoCom58}Continue", new GameMenuOption.OnConditionDelegate(BackCondition), delegate (MenuCallbackArgs _)
			{
				
				// Key 512 is cleared before the outcome is applied. The hero is murdered only if
				// they can die that way and battle death is set to realistic; otherwise the
				// unconscious menu follows.
				_crimeValue.Remove(512);
				if (Hero.MainHero.CanDie(KillCharacterAction.KillCharacterActionDetail.Murdered) && CampaignOptions.BattleDeath == CampaignOptions.Difficulty.Realistic)
				{
					KillCharacterAction.ApplyByMurder(Hero.MainHero, null, true);
				}
				else
				{
					Campaign.Current.GameMenuManager.SetNextMenu("settlement_player_unconscious");
				}

			}, false, -1, false, null);

			campaignGameSystemStarter.AddGameMenu("town_assasuccess", "{=FoDiagm94}Your target is dead and the town is on high alert. All the guards are looking for the assassin...", delegate (MenuCallbackArgs args)
			{
			}, GameOverlays.MenuOverlayType.None, (GameMenu.MenuFlags)0, null);
			// Key 1150 is cleared, then the player leaves the settlement and the encounter ends.
			campaignGameSystemStarter.AddGameMenuOption("town_assasuccess", "town_fb_backass", "{=FoCom40}Now it's really time to leave this place.", new GameMenuOption.OnConditionDelegate(BackCondition), delegate (MenuCallbackArgs _)
			{
				_crimeValue.Remove(1150);

				PlayerEncounter.LeaveSettlement();
				PlayerEncounter.Finish(true);
			}, false, -1, false, null);


		}

		/// <summary>
		/// The price is 1000 plus a hundredth of the prosperity of the nearest town found by
		/// SettlementHelper; prosperity 6000 gives 1060. It is halved to 530 when the crime base is
		/// a town with PaymasterCond and key 3, or a hideout whose key 560 exceeds 2.
		/// </summary>
		public static void HealYourWound()
		{
			int num = 1000 + (int)SettlementHelper.FindNearestTown(null, null).Town.Prosperity / 100;
			int u;
			if (_crimebase != null)
			{
				if (_crimebase.IsTown)
				{
					int f;
					if (PaymasterCond() && _crimeValue.TryGetValue(3, out f))
					{
						num = (1000 + (int)SettlementHelper.FindNearestTown(null, null).Town.Prosperity / 100) / 2;
					}
				}
				else if (_crimebase.IsHideout)
				{
					if (_crimeValue.TryGetValue(560, out u) && u > 2)
					{
						num = (1000 + (int)SettlementHelper.FindNearestTown(null, null).Town.Prosperity / 100) / 2;
					}
				}
			}
			Hero mainHero = Hero.MainHero;
			// Gold is charged only when health is not full. The heal is the party's hero healing
			// rate times 1.3, truncated, so a rate of 10 heals 13 points, plus 50 Medicine XP.
			if (!mainHero.IsHealthFull())
			{
				GiveGoldAction.ApplyBetweenCharacters(mainHero, null, num, false);
				float num2 = MobileParty.MainParty.HealingRateForHeroes * 1.3f;
				mainHero.Heal((int)num2, false);
				Hero.MainHero.AddSkillXp(DefaultSkills.Medicine, 50f);
			}
		}

		/// <summary>
		/// True when x leaves no remainder after division by n, so it holds for negative multiples
		/// too; an n of zero throws DivideByZeroException.
		/// </summary>
		public static bool IsDivisible(int x, int n)
		{
			return x % n == 0;
		}
	}
}
