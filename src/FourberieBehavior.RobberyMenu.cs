/*
 * Builds the robbery side mission as a chain of town game menus. Taking the job picks a target
 * town and marks it on the map; meeting the contact there lets the player pay for a diversion or
 * go in alone. A four-hour wait then rolls for a clear hall or a fight, and paying makes the clear
 * hall more likely. A won fight or a clear hall leads to loot and rewards, while a lost fight
 * costs gold and standing with the owner clan. The handlers share the fields `_targetsab`,
 * `_robcastle`, `_getsomehelp` and `_startTime`; `_robcastle` also drives the map tracker, so each
 * exit path removes the tracker and clears it.
 */
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using Helpers;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Inventory;

namespace Fourberie
{
	public partial class FourberieBehavior : CampaignBehaviorBase
	{
		/// <summary>
		/// Registers every robbery menu and option with the campaign starter; menus refer to each
		/// other only by string id, so the ids here must match the `SwitchToMenu` calls.
		/// </summary>
		private void MenuRobF(CampaignGameStarter campaignGameSystemStarter)
		{
			campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitrob", "{=FoRob01}Robbery", ActionRob_cond, delegate (MenuCallbackArgs args)
			{
				// A target is chosen only when none is pending, so reopening the option offers the
				// same town again until the mission ends.
				if (_targetsab == null)
				{
					Settlement currentSettlement = Settlement.CurrentSettlement;
					// Starting a new pick drops this town's stored robbery time and any paid help
					// left from an earlier run.
					_townRobTiming.Remove(currentSettlement.StringId);
					_getsomehelp = false;
					// Candidates are towns other than this one, not rebellious, not owned by a
					// rebel clan or the player's clan, and not `_crimebase`; the search first
					// tries within 100 map units.
					Settlement settlement = Helpers.SettlementHelper.FindRandomSettlement((Settlement x) => x.IsTown && x != currentSettlement && !x.InRebelliousState && !x.OwnerClan.IsRebelClan && x != _crimebase && x.OwnerClan != Hero.MainHero.Clan && x.GetPosition2D.Distance(currentSettlement.GetPosition2D) < 100f);
					if (settlement == null)
					{
						// No match within 100 units widens the search to 200 units.
						settlement = Helpers.SettlementHelper.FindRandomSettlement((Settlement x) => x.IsTown && x != currentSettlement && !x.InRebelliousState && !x.OwnerClan.IsRebelClan && x != _crimebase && x.OwnerClan != Hero.MainHero.Clan && x.GetPosition2D.Distance(currentSettlement.GetPosition2D) < 200f);
					}
					if (settlement == null)
					{
						// Last resort drops the distance limit and keeps the other filters.
						settlement = Helpers.SettlementHelper.FindRandomSettlement((Settlement x) => x.IsTown && x != currentSettlement && !x.InRebelliousState && !x.OwnerClan.IsRebelClan && x != _crimebase && x.OwnerClan != Hero.MainHero.Clan);
					}
					// `_robcastle` stays null until the player accepts, so the mission is not
					// active just because a target was picked.
					_robcastle = null;
					_targetsab = settlement;
				}
				// No town passes the filters, so nothing is offered.
				if (_targetsab == null)
				{
					return;
				}
				InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoRob04}Rob your way to the top").ToString(), new TextObject("{=FoRob05}Local gang leader {GANGLEAD} has a friend in {ROBCAST} that needs some support. Go there and check in the tavern district to meet your contact.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).SetTextVariable("ROBCAST", _targetsab.ToString()).ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
				{
					// Accepting turns the picked target into the active mission, puts it on the
					// map tracker and adds 1 relation with the gang leader.
					_robcastle = _targetsab;
					Campaign.Current.VisualTrackerManager.RegisterObject(_robcastle);
					ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 1, true, true);
					// Removing before adding leaves exactly one timing entry for this town, set to
					// now.
					_townRobTiming.Remove(TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement.StringId);
					_townRobTiming.Add(TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement.StringId, CampaignTime.Now);
					GameMenu.SwitchToMenu("town_fourberie");
				}, delegate
				{
					GameMenu.SwitchToMenu("town_fourberie");
				}), pauseGameActiveState: true);
			});
			// The entry point inside the target town's backstreet, shown only when `RobActivated`
			// allows it; two prompts follow, the disguise and then the paid diversion.
			campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "rob_disguise", "{=FoRob06}Meet your contact", RobActivated, delegate
			{
				InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoRob11}Like a peasant").ToString(), new TextObject("{=FoRob10}Your contact gave you a peasant outfit. You will pretend to deliver food to the kitchen and sneak into the keep.").ToString(), true, true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
				{
					InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoTri04}Kind support").ToString(), new TextObject("{=FoRob12}Apparently some guards were spotted in the Lord's hall. Your contact asks for an additional 2000 denars on the spot to clear the place out with a diversion.").ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate
					{
						// A player with under 2000 denars is sent back to the backstreet and can
						// try again later.
						if (Hero.MainHero.Gold < 2000)
						{
							InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money.").ToString(), new TextObject("{=FoCom32}Come back when you have the money!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), pauseGameActiveState: false);
							GameMenu.SwitchToMenu("town_backstreet");
						}
						else
						{
							// Passing null as the receiver removes the 2000 denars without giving
							// them to anyone; `_getsomehelp` then raises the success odds and
							// changes the loot limits.
							GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, 2000);
							_getsomehelp = true;
							_startTime = CampaignTime.Now;
							GameMenu.SwitchToMenu("rob_way_wait");
						}
					}, delegate
					{
						// Turning down the diversion gives 10 Valor XP and starts the wait without
						// help.
						Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
						_startTime = CampaignTime.Now;
						GameMenu.SwitchToMenu("rob_way_wait");
					}), pauseGameActiveState: true);
				}, delegate
				{
					GameMenu.SwitchToMenu("town_backstreet");
				}), pauseGameActiveState: true);
			});
			// Abandoning removes the tracker and clears the mission and the paid help; a later
			// robbery needs a fresh pick from the Robbery option.
			campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "rob_disguisequit", "{=FoCom68}Abandon the Fourberie mission", RobActivated, delegate
			{
				Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_robcastle);
				_robcastle = null;
				_getsomehelp = false;
				GameMenu.SwitchToMenu("town_backstreet");
			});
			campaignGameSystemStarter.AddWaitGameMenu("rob_way_wait", "{=FoRob13}You managed to enter the keep and are now heading towards the Lord's hall...", delegate (MenuCallbackArgs args)
			{
				// The wait is four in-game hours, starting from empty progress.
				args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(4f, 0f);
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
			}, delegate (MenuCallbackArgs args)
			{
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
				args.optionLeaveType = GameMenuOption.LeaveType.Wait;
				return true;
			}, delegate
			{
				// Runs when the wait finishes. With help, a roll above 4 clears the hall; without
				// help, only a roll above 8 does. Any other roll sends the player to a guarded
				// hall.
				if (_getsomehelp)
				{
					if (MBRandom.RandomInt(0, 10) > 4)
					{
						GameMenu.SwitchToMenu("castle_robsuccess");
					}
					else
					{
						GameMenu.SwitchToMenu("town_robattack2");
					}
				}
				else if (MBRandom.RandomInt(0, 10) > 8)
				{
					GameMenu.SwitchToMenu("castle_robsuccess");
				}
				else
				{
					GameMenu.SwitchToMenu("town_robattack");
				}
			}, delegate (MenuCallbackArgs args, CampaignTime dt)
			{
				// Progress is elapsed hours over 4, so two hours after `_startTime` the bar shows
				// 0.5.
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / 4f);
			}, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption);
			// Stopping the wait returns to the backstreet and leaves `_robcastle` and
			// `_getsomehelp` as they are.
			campaignGameSystemStarter.AddGameMenuOption("rob_way_wait", "fb_robw_leave", "{=FoCom20}Stop everything", delegate(MenuCallbackArgs args)
			{
				args.optionLeaveType = GameMenuOption.LeaveType.Leave;
				return true;
			}, delegate
			{
				GameMenu.SwitchToMenu("town_backstreet");
			});
			campaignGameSystemStarter.AddGameMenu("town_robattack", "{=FoScan08}You reached the lordshall, but as expected, the place is not empty...", delegate (MenuCallbackArgs args)
			{
				// The background is the keep scene of the town's culture, named from the culture's
				// string id plus "_keep".
				string text = TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement.Culture.StringId + "_keep";
				args.MenuContext.SetBackgroundMeshName(text);
			}, GameOverlays.MenuOverlayType.SettlementWithBoth);
			campaignGameSystemStarter.AddGameMenuOption("town_robattack", "town_fb_back", "{=FoCom22}Attack!", AttackCondition, delegate
			{
				// A town under siege skips the fight and goes to the `town_isunder_endfight` menu.
				if (TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement.IsUnderSiege)
				{
					GameMenu.SwitchToMenu("town_isunder_endfight");
				}
				else
				{
					RobFight();
				}
			});
			campaignGameSystemStarter.AddGameMenuOption("town_robattack", "town_fb_end", "{=FoCom12}Stop and leave", BackCondition, delegate
			{
				// Leaving from the guarded hall ends the mission, clears help and exits the
				// settlement encounter.
				Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_robcastle);
				_robcastle = null;
				_getsomehelp = false;
				PlayerEncounter.LeaveSettlement();
				PlayerEncounter.Finish();
			});
			// Same as `town_robattack`, with text for a diversion that did not clear the hall.
			campaignGameSystemStarter.AddGameMenu("town_robattack2", "{=FoRob14}You reached the Lord's hall, but it looks like your contact didn't manage to clear everyone out...", delegate (MenuCallbackArgs args)
			{
				string text = TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement.Culture.StringId + "_keep";
				args.MenuContext.SetBackgroundMeshName(text);
			}, GameOverlays.MenuOverlayType.SettlementWithBoth);
			campaignGameSystemStarter.AddGameMenuOption("town_robattack2", "town_fb_back", "{=FoCom22}Attack!", AttackCondition, delegate
			{
				if (TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement.IsUnderSiege)
				{
					GameMenu.SwitchToMenu("town_isunder_endfight");
				}
				else
				{
					RobFight();
				}
			});
			campaignGameSystemStarter.AddGameMenuOption("town_robattack2", "town_fb_end", "{=FoCom12}Stop and leave", BackCondition, delegate
			{
				Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_robcastle);
				_robcastle = null;
				_getsomehelp = false;
				PlayerEncounter.LeaveSettlement();
				PlayerEncounter.Finish();
			});
			campaignGameSystemStarter.AddGameMenu("castle_robsuccess", "{=FoRob15}The place seems clear! You start to check around for loot...", delegate (MenuCallbackArgs args)
			{
				string text = TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement.Culture.StringId + "_keep";
				args.MenuContext.SetBackgroundMeshName(text);
			}, GameOverlays.MenuOverlayType.SettlementWithBoth);
			// Reached from a clear hall or a won fight. It pays out the shared rewards first and
			// then asks which chest to open.
			campaignGameSystemStarter.AddGameMenuOption("castle_robsuccess", "rob_fb_back", "{=FoCom28}Great!", BackCondition, delegate
			{
				Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_robcastle);
				_robcastle = null;
				Settlement currentSettlement = TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement;
				int num = 5;
				// The break-in lowers town security by 5 and raises relation with the settlement's
				// gang leader by 5.
				currentSettlement.Town.Security -= num;
				Hero hero = GangLeaderPowerInSettlement(currentSettlement);
				num = 5;
				ChangeRelationAction.ApplyPlayerRelation(hero, num);
				Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
				XpFornoMercyNoHonorinParty(0f, MobileParty.MainParty.MemberRoster);
				Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
				// The player chooses between the equipment chest and the gold chest.
				InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoRob08}Time to loot").ToString(), new TextObject("{=FoRob09}You found 2 chests: a small one that seems to contain some denars and a bigger one that seems to contain equipment. You only have time to lockpick one.").ToString(), true, true, new TextObject("{=FoCom43}Lets'go for the big one").ToString(), new TextObject("{=FoGaTr10}Only money matters").ToString(), delegate
				{
	                int[] price;
	                // Paying for help halves the item value limits, from 8000 and 200000 down to
	                // 4000 and 100000.
	                if(_getsomehelp){
                        price = new int[] { 4000, 100000 }; }
                    else {
                        price = new int[] { 8000, 200000 };
                    }
                    _stash = new ItemRoster();
                    
                    // `j` counts items found and is shared by both loops: the first adds one item
                    // under the high limit, the second adds four under the low limit, five picks
                    // in all. Animals and food are skipped. Picks come at random from the town's
                    // own market roster, so the same item can be added more than once.
                    int j = 0;
                    while (j < 1)
                    {
                        ItemRosterElement	weapon = Settlement.CurrentSettlement.ItemRoster.GetRandomElement();
		                if ((!weapon.EquipmentElement.Item.IsAnimal) && (!weapon.EquipmentElement.Item.IsFood) && (weapon.EquipmentElement.ItemValue < price[1] ))
		                {
                            _stash.AddToCounts(weapon.EquipmentElement.Item, 1);
                            j++;
                        }
                    }
					
                    while (j < 5)
                    {
                        ItemRosterElement	weapon = Settlement.CurrentSettlement.ItemRoster.GetRandomElement();
		                if ((!weapon.EquipmentElement.Item.IsAnimal) && (!weapon.EquipmentElement.Item.IsFood) && (weapon.EquipmentElement.ItemValue < price[0] ))
		                {
                            _stash.AddToCounts(weapon.EquipmentElement.Item, 1);
                            j++;
                        }
                    }

                    // The stash screen lets the player take the picked items; the equipment chest
                    // also pays 500 plus a tenth of prosperity, so 5000 prosperity gives 1000
                    // denars.
                    InventoryManager.OpenScreenAsStash(_stash);
					_getsomehelp = false;
	                int num2 = (int)Settlement.CurrentSettlement.Town.Prosperity / 10;
	                int goldAmount = 500 + num2;
	                GiveGoldAction.ApplyForSettlementToCharacter(Settlement.CurrentSettlement, Hero.MainHero, goldAmount);
				}, delegate
				{
					// The gold chest pays 4100 plus a tenth of prosperity; at 5000 prosperity that
					// is 4600 denars.
					int num2 = (int)Settlement.CurrentSettlement.Town.Prosperity / 10;
					int goldAmount2 = 4100 + num2;
					GiveGoldAction.ApplyForSettlementToCharacter(Settlement.CurrentSettlement, Hero.MainHero, goldAmount2);
				}), pauseGameActiveState: true);
				// This runs as soon as the prompt is shown, so the menu is already back in the
				// backstreet when a chest callback runs.
				GameMenu.SwitchToMenu("town_backstreet");
			});
			campaignGameSystemStarter.AddGameMenu("castle_rob_fail", "{=FoSca05}Your attempt was a complete failure. The guards beat you within an inch of your life and kicked you out of town. You also seem to be a few denars lighter...", delegate (MenuCallbackArgs args)
			{
				
			}, GameOverlays.MenuOverlayType.SettlementWithBoth);
			// Applies the losses after a failed fight, which is the only path into this menu.
			campaignGameSystemStarter.AddGameMenuOption("castle_rob_fail", "rob_fb_back", "{=FoCom24}Damn it!", BackCondition, delegate
			{
				// The fine is 2000 plus a twentieth of prosperity, so 4000 prosperity costs 2200
				// denars, which is removed to a null receiver.
				int num = (int)Settlement.CurrentSettlement.Town.Prosperity / 20;
				int amount = 2000 + num;
				GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, amount);
				Settlement currentSettlement = TaleWorlds.CampaignSystem.Settlements.Settlement.CurrentSettlement;
				// The grudge and the crime rating of 15 apply only when the town's clan belongs to
				// a kingdom, is not a rebel clan, and its faction is not led by the player.
				if (currentSettlement.OwnerClan != null && currentSettlement.OwnerClan.Kingdom != null && !currentSettlement.OwnerClan.IsRebelClan && currentSettlement.OwnerClan.MapFaction.Leader != Hero.MainHero)
				{
					Clan ownerClan = currentSettlement.OwnerClan;
					ClanGrudgeChange(ownerClan.StringId, 6, ownerClan.EncyclopediaLinkWithName.ToString());
					ChangeCrimeRatingAction.Apply(currentSettlement.MapFaction, 15f);
				}
				PlayerEncounter.LeaveSettlement();
				PlayerEncounter.Finish();
			});
			// The text is empty because the init handler moves straight on to the success or fail
			// menu.
			campaignGameSystemStarter.AddGameMenu("castle_rob_init", "", rob_after_fight_init, GameOverlays.MenuOverlayType.SettlementWithBoth);
		}
		
		/// <summary>
		/// Settles the result once a robbery fight has ended and sends the player to success or
		/// failure.
		/// </summary>
		private void rob_after_fight_init(MenuCallbackArgs args)
	    {
				
		// The flag is cleared first, so a second entry into this menu does not apply the result
		// twice.
		if (FourberieBehavior._BanditryMissionStarted)
		{
			FourberieBehavior._BanditryMissionStarted = false;
			// A win needs at least one healthy fighter left on the player's side and none on the
			// opposing side.
			bool flag = FourberieBehavior._playerEncounterRoster.TotalHealthyCount > 0 && FourberieBehavior._AiEncounterRoster.TotalHealthyCount == 0;
			int num;
			// The hero's health recorded by the mission controller is copied back to the campaign
			// hero, and the shared counter is then emptied for the next fight.
			if (FourbMissionController._agentHealthCounter.TryGetValue(Hero.MainHero.CharacterObject, out num))
			{
				Hero.MainHero.HitPoints = num;
			}
			FourbMissionController._agentHealthCounter.Clear();
			Campaign.Current.VisualTrackerManager.RemoveTrackedObject(FourberieBehavior._robcastle);
			// Puts back the equipment saved in `_equipbckup2`, replacing what the hero wore during
			// the fight.
			Hero.MainHero.BattleEquipment.FillFrom(FourberieBehavior._equipbckup2, true);
			FourberieBehavior._robcastle = null;
			FourberieBehavior._getsomehelp = false;
			this.RobPlayerEncounterResult(flag);
		}
	    }
		
		/// <summary>
		/// Every result costs 5 Honor and 5 Mercy. A win leads to the loot menu; a loss gives 250
		/// Roguery XP and leads to the fail menu.
		/// </summary>
		private void RobPlayerEncounterResult(bool hasPlayerwonf)
		{
			Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5); 
			Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5);
			if (hasPlayerwonf)
			{
				GameMenu.SwitchToMenu("castle_robsuccess");
				return;
			}
			Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 250f);
			GameMenu.SwitchToMenu("castle_rob_fail");
				
		}
		
	} 
}
