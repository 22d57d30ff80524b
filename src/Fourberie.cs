/*
 * Builds the stealth HUD for a mission and decides which town locations the player may walk into
 * while the mod's crime state is active. FourbStealthVM exposes status text, a visibility flag and
 * a guard counter to the UI; it keeps them in static fields and pulls fresh values from
 * FourbStealthView and FourbMissionController whenever UpdateHit is called. InfoText turns the
 * keys in FourberieBehavior._crimeValue, the disguise flag and the current location into a hint
 * message. FModelAccess sits in front of an earlier settlement access model. For the lord's hall,
 * prison and center it shows prompts, edits _crimeValue, sets the next menu location and ends the
 * mission itself.
 */
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;


namespace Fourberie
{
	public class FourbStealthVM : ViewModel
	
	{
	
	
		/// <summary>
		/// Stored but never read here; the constructor and InfoText use Mission.Current instead.
		/// </summary>
		private Mission _mission;
		
		/// <summary>
		/// These backing fields are static, so their values are shared by every instance and
		/// outlast any one view model; the constructor's call to InfoText refreshes the text.
		/// </summary>
		public static string _stealthStatusVM;
		public static int _guardCountAggroVM;
		
		/// <summary>
		/// Left at false unless the constructor or UpdateHit copies the flag from FourbStealthView.
		/// </summary>
		private bool _isVisibleAltVM;

		/// <summary>
		/// Creating a view model also resets the controller's aggro counter and witness malus to
		/// zero, so building it starts the suspicion state over.
		/// </summary>
		public FourbStealthVM(Mission mission)
		
		
		{
			this._mission = mission;
			AggroStatus = InfoText();
			FourbMissionController._guardCountAggroRefresh = 0;
			FourbMissionController._witnessMalus = 0;
			GuardCountAggro = 00;


			// In siege battles and in stealth-mode missions the flag is not copied and keeps its
			// default of false.
			if (!Mission.Current.IsSiegeBattle && Mission.Current.Mode != MissionMode.Stealth)
			{

				IsVisibleAlt = FourbStealthView._isVisibleAlt;

			}
			
			

		}

		[DataSourceProperty]
		public bool IsVisibleAlt
		{
			get
			{
				return _isVisibleAltVM;
			}
			set
			{
				// Like the other setters, this only raises a change notification when the value
				// actually differs, so repeated refreshes with the same value send nothing to the
				// UI.
				if (value != this._isVisibleAltVM)
				{
					this._isVisibleAltVM = value;
					base.OnPropertyChangedWithValue(value, "IsVisibleAlt");
				}
			}
		}

		[DataSourceProperty]
		public string AggroStatus
		{
			get
			{
				return _stealthStatusVM;
			}
			set
			{
				if (value != _stealthStatusVM)
				{
					_stealthStatusVM = value;
					OnPropertyChangedWithValue(value, "AggroStatus");
				}
			}
		}


		[DataSourceProperty]
		public int GuardCountAggro
		{
			get
			{
				return _guardCountAggroVM;
			}
			set
			{
				if (value != _guardCountAggroVM)
				{
					_guardCountAggroVM = value;
					OnPropertyChangedWithValue(value, "GuardCountAggro");
				}
			}
		}

		/// <summary>
		/// Read-only and never notified, so the UI only sees a new maximum when it reads the
		/// property again.
		/// </summary>
		[DataSourceProperty]
		public int SuspicionGaugeMax
		{
			get
			{
				return FourbMissionController._suspicionGaugeMax;
			}
		}


		/// <summary>
		/// Each branch substitutes CANDO, GET or TOG into a localized template. The later branch
		/// wins: disguise text replaces the key-400-equals-3 text, while keeping its GET line. The
		/// else-if branch runs only when the hero is neither disguised nor holding key 1140.
		/// </summary>
		public static string InfoText()
		{

			string canGet = string.Empty;
			string doCan = string.Empty;
			
			string infoText = new TextObject("{=Fov12xx80}You are not disguised, guards will attack you on sight!{newline}{CANDO}{newline}{GET}").SetTextVariable("CANDO",doCan).SetTextVariable("GET",canGet).ToString();

			int crime;
			if (FourberieBehavior._crimeValue.TryGetValue(400, out crime) && crime == 3)
			{
				if (Settlement.CurrentSettlement != null && Settlement.CurrentSettlement.IsTown)
				{

					// The extra hint about freeing prisoners only appears when the town holds at
					// least one prisoner hero.
					if (Settlement.CurrentSettlement.Town.GetPrisonerHeroes().Count > 0)
					{
						doCan = new TextObject("{=Fov12xx81}Kill all the guards if you want to free the prisoners.").ToString();

					}
				}
				

				

				canGet = new TextObject("{=Fov12xx82}Take the prison keys from one of the guards to break free.").ToString();
				infoText = new TextObject("{=Fov12xx80}You are not disguised, guards will attack you on sight!{newline}{CANDO}{newline}{GET}").SetTextVariable("CANDO",doCan).SetTextVariable("GET",canGet).ToString();
			}



			// The location hints below need key 1140. With only the campaign disguise flag set,
			// doCan keeps whatever the first branch put in it.
			if (FourberieBehavior._crimeValue.ContainsKey(1140) || Campaign.Current.IsMainHeroDisguised)
			{

				

				if (FourberieBehavior._crimeValue.ContainsKey(1140))
				{

					// The three location checks are independent ifs on the same id, so at most one
					// of them matches.
					TaleWorlds.CampaignSystem.Settlements.Locations.Location enLoc = CampaignMission.Current.Location;
					if (enLoc != null)
					{
						if (enLoc.StringId == "center")
						{
							doCan = new TextObject("{=Fov12xx83}You are wearing a guard uniform, you can enter the keep and prison.").ToString();
						}
						
						if (enLoc.StringId == "lordshall")
						{

							doCan = new TextObject("{=Fov12xx84}Look around the throne for some evidence (Scandal)... Or maybe you are here with a deadlier purpose...").ToString();

						}

						if (enLoc.StringId == "prison")
						{

							if (Settlement.CurrentSettlement != null && Settlement.CurrentSettlement.IsTown)
							{

								if (Settlement.CurrentSettlement.Town.GetPrisonerHeroes().Count > 0)
								{
									doCan = new TextObject("{=Fov12xx85}Kill all the guards if you want to free the prisoners.").ToString();

								}
							}
							

						}
					}

				}


				infoText = new TextObject("{=Fov12xx86}You are disguised, but guards will still attack you on sight if any weapon is drawn.{newline}{CANDO}{newline}{GET}").SetTextVariable("CANDO",doCan).SetTextVariable("GET",canGet).ToString();
			}
			else if (FourberieBehavior._crimeValue.TryGetValue(400, out crime) && crime == 0)
			{
			
				string getText = string.Empty;
				Vec3 campCen = FourberieBehavior._fightPosition;

				if (Agent.Main != null)
                {
					// If the main agent stands 40 units from _fightPosition, this gives 150 - 40 =
					// 110, shown as "110 meters". The int cast truncates, so 109.7 shows as 109;
					// past 150 units the number goes negative.
					float getDist = 150 - Agent.Main.Position.Distance(campCen);
					
					
					getText = new TextObject("{=Fov12xx87}You are {DIST} meters away from freedom...").SetTextVariable("DIST", (int)getDist).ToString();
				}
				

				


				// Only an exact match with the gauge maximum switches to the chase text; the
				// access model below uses >= for the same test.
				if (FourbMissionController._guardCountAggroRefresh == FourbMissionController._suspicionGaugeMax)
				{
					getText = new TextObject("{=FoSafHou73}You are being chased!").ToString();

				}


				infoText = new TextObject("{=Fov12xx79}Your captors will attack on sight, even if you loot their bodies and disguise yourself.{newline}Receive a massive xp bonus to Roguery if you manage to escape without killing any enemies.{newline}{TOG}").SetTextVariable("TOG",getText).ToString();

			}


			return infoText;

		}

		/// <summary>
		/// Meant to be called repeatedly; it copies the static refresh values from the view and
		/// controller into the bound properties.
		/// </summary>
		public void UpdateHit()
		{
			

			AggroStatus = FourbStealthView._aggroStatusRefresh;
			IsVisibleAlt = FourbStealthView._isVisibleAlt;
			GuardCountAggro = FourbMissionController._guardCountAggroRefresh;
		}



	}
	public class FModelAccess : DefaultSettlementAccessModel
	{
		private SettlementAccessModel _previousModel;

		public FModelAccess(SettlementAccessModel previousModel)
		{
			this._previousModel = previousModel;
			if (this._previousModel == null)
			{
				this._previousModel = new DefaultSettlementAccessModel();
			}
		}


		/// <summary>
		/// Outside a mission, in a siege, or without key 110 or 400, the call goes straight to the
		/// wrapped model. Otherwise the three handled locations never return true after doing their
		/// work; they end the mission and set NextLocation themselves, so the normal menu
		/// transition does not run. Cases with no matching condition fall through with checkOption
		/// still true.
		/// </summary>
		public override bool CanMainHeroAccessLocation(Settlement settlement, string locationId, out bool disableOption, out TextObject disabledText)

		{

			
			disabledText = TextObject.Empty;
			disableOption = false;

			bool checkOption = true;

			if (Mission.Current != null && !Mission.Current.IsSiegeBattle && ( FourberieBehavior._crimeValue.ContainsKey(110) || FourberieBehavior._crimeValue.ContainsKey(400)))
			{

				// Unlike InfoText, this counts any value at or above the maximum as being chased.
				bool getChased = FourbMissionController._guardCountAggroRefresh >= FourbMissionController._suspicionGaugeMax;


				if (locationId == "lordshall")
				{

					// Without key 110 the lord's hall is allowed with default outputs and no
					// message.
					if (FourberieBehavior._crimeValue.ContainsKey(110))
					{
						if (getChased)

						{
							InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSafHou73}You are being chased!").ToString(), Colors.Red));

							disabledText = new TextObject("Disabled TEXT lordshall");
							disableOption = false;

							checkOption = false;


						}
						else
						{
							string infiCheck;
							// InfiOnTimerChk returning true blocks entry and provides the message
							// to show.
							if (FourberieBehavior.InfiOnTimerChk(out infiCheck))
							{

								InformationManager.DisplayMessage(new InformationMessage(infiCheck, Colors.Red));
								disabledText = new TextObject("Disabled TEXT lordshall");
								disableOption = false;
								checkOption = false;

							}
							else
							{


								if (!FourberieBehavior._crimeValue.ContainsKey(1140))
								{
									InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx52}You need to be disguised as a guard to enter.").ToString(), Colors.Red));

									disabledText = new TextObject("Disabled TEXT lordshall");
									disableOption = false;

									checkOption = false;



								}
								else
								{

									int crimeVal;
									// Key 117 is only created on the first allowed entry, so the
									// number engraved on the armor stays the same for later
									// visits, and key 1170 is reset to 0 at that moment only.
									if (!FourberieBehavior._crimeValue.TryGetValue(117, out crimeVal))
									{
										FourberieBehavior._crimeValue.Remove(117);
										// Dictionary.Add throws on an existing key, so every write
										// to _crimeValue in this file removes the key first, which
										// makes each pair an overwrite.
										FourberieBehavior._crimeValue.Add(117, MBRandom.RandomInt(1, 6));
										FourberieBehavior._crimeValue.Remove(1170);
										FourberieBehavior._crimeValue.Add(1170,0);


									}

									// The inquiry is asynchronous: this method returns false at
									// once, and the transition happens only if the player accepts.
									InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoDiagm88}Intrusion").ToString(), new TextObject("{=FoDiagm89}You will enter the Lord's hall, disguised as a guard (you notice an inscription engraved on the armor you are wearing: GRD.{SECT}).{newline} Be discreet and don't draw any weapons inside... Or you will have to fight your way out!").SetTextVariable("SECT",FourberieBehavior._crimeValue[117].ToString()).ToString(), true, true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate()
									{
										// On accept, the timer is reset, the infiltration check is
										// cleared, key 114 is set to 0 and the talk list is
										// emptied before leaving for the lord's hall. The previous
										// location is recorded, then the current mission ends.
										FourbMissionController._basicTimer.Reset();
										FourbInfiltrationController._processCheck = false;
										FourberieBehavior._crimeValue.Remove(114);
										FourberieBehavior._crimeValue.Add(114, 0);

										FourberieBehavior._talkedVictims.Clear();

										Campaign.Current.GameMenuManager.NextLocation = LocationComplex.Current.GetLocationWithId("lordshall");
										Campaign.Current.GameMenuManager.PreviousLocation = CampaignMission.Current.Location;
										Mission.Current.EndMission();
									}, delegate()
									{

										// Declining only resets the timer, so the player stays in
										// the current scene.
										FourbMissionController._basicTimer.Reset();

									}, "", 0f, null, null, null), true, false);

									disabledText = new TextObject("Disabled TEXT lordshall");
									disableOption = false;

									checkOption = false;
								}


							}
						}

						
					}

				}
				else if (locationId == "prison")
				{


					if (FourberieBehavior._crimeValue.ContainsKey(110))
					{
						if (getChased)

						{
							InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSafHou73}You are being chased!").ToString(), Colors.Red));

							disabledText = new TextObject("Disabled TEXT prison");
							disableOption = false;

							checkOption = false;


						}
						else
						{
							string infiCheck;
							if (FourberieBehavior.InfiOnTimerChk(out infiCheck))
							{

								InformationManager.DisplayMessage(new InformationMessage(infiCheck, Colors.Red));
								disabledText = new TextObject("Disabled TEXT prison");
								disableOption = false;
								checkOption = false;

							}
							else
							{

								if (!FourberieBehavior._crimeValue.ContainsKey(1140))
								{
									InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx52}You need to be disguised as a guard to enter.").ToString(), Colors.Red));

									disabledText = new TextObject("Disabled TEXT prison");
									disableOption = false;

									checkOption = false;


									
								}
								else
								{


									// This follows the same gating as the lord's hall: chased, the
									// infiltration timer, then the guard disguise, each blocking
									// entry with a message.
									InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoDiagm79}Prison break").ToString(), new TextObject("{=FoDiagm80}Do you want to enter the dungeon and try to free any prisoners inside? You will have to kill all the stationed guards if you want to succeed.").ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate()
									{
										Settlement curSettlement = Settlement.CurrentSettlement;

										// Prisoners from the settlement party and, when there is
										// one, the garrison party are merged; only heroes are kept
										// and marked as met.
										FlattenedTroopRoster prisoners = curSettlement.Party.PrisonRoster.ToFlattenedRoster();
										if (curSettlement.Town.GarrisonParty != null)
										{

											// The garrison party is null-checked, but
											// curSettlement.Party and Town are used without a
											// check.
											prisoners.Add(curSettlement.Town.GarrisonParty.PrisonRoster.GetTroopRoster());
										}

										prisoners.RemoveIf((FlattenedTroopRosterElement x) => !x.Troop.IsHero);


										foreach (FlattenedTroopRosterElement item in prisoners)
										{
											Hero heroObject = item.Troop.HeroObject;
											if (!heroObject.HasMet)
											{
												heroObject.SetHasMet();
											}
										}


									


										FourbMissionController._basicTimer.Reset();


										FourberieBehavior._crimeValue.Remove(114);
										FourberieBehavior._crimeValue.Add(114, 0);

										Campaign.Current.GameMenuManager.NextLocation = LocationComplex.Current.GetLocationWithId("prison");
										Campaign.Current.GameMenuManager.PreviousLocation = CampaignMission.Current.Location;

										Mission.Current.EndMission();
									}, delegate()
									{

										FourbMissionController._basicTimer.Reset();

									}, "", 0f, null, null, null), true, false);

									disabledText = new TextObject("Disabled TEXT prison");
									disableOption = false;

									checkOption = false;
								}
					
					
							}
						}

						
					}

				}
				else if (locationId == "center")
				{

					int crimeRankVal;
					// When key 400 exists, only value 3 is handled here; any other value leaves
					// access allowed with default outputs.
					if (FourberieBehavior._crimeValue.TryGetValue(400, out crimeRankVal))
					{
						if (crimeRankVal == 3)
						{

							// Key 404 must exist before the gate opens.
							if (!FourberieBehavior._crimeValue.ContainsKey(404))


							{

								InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx57}You need to recover the prison keys from one of the guards...").ToString(), Colors.Red));


								disabledText = new TextObject("Disabled TEXT center");
								disableOption = false;

								checkOption = false;
							}
							else
							{


								// Stamps the current campaign time for this settlement and sets
								// key 113 to 0. It then clears both menu locations before
								// AfterMathsFightInside(true) takes over.
								FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId);
								FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);

								FourberieBehavior._crimeValue.Remove(113);
								FourberieBehavior._crimeValue.Add(113, 0);

								Campaign.Current.GameMenuManager.NextLocation = null;
								Campaign.Current.GameMenuManager.PreviousLocation = null;

								FourberieBehavior.AfterMathsFightInside(true);



								disabledText = new TextObject("Disabled TEXT center");
								disableOption = false;

								checkOption = false;
							}

						}

					}
					else
                    {


						if (FourberieBehavior._crimeValue.ContainsKey(110))
						{
							// This branch needs keys 114 and 1140 together; without them the
							// center is allowed with default outputs.
							if (FourberieBehavior._crimeValue.ContainsKey(114) && FourberieBehavior._crimeValue.ContainsKey(1140))
							{


								// Captured before the inquiry so the accept callback records the
								// location the player was in when asked.
								var curLocation = CampaignMission.Current.Location;

								

								if (getChased)

								{
									InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoDiagm90}Run for your life!").ToString(), new TextObject("{=FoDiagm91}All the guards in town are now alarmed. Your only chance is to reach the outer gate.").ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate()
									{

										// Accepting the flight sets key 115 to 1 and drops key
										// 114. It then returns to the center and ends the mission.
										FourberieBehavior._crimeValue.Remove(115);
										FourberieBehavior._crimeValue.Add(115, 1);

										FourberieBehavior._crimeValue.Remove(114);

										Campaign.Current.GameMenuManager.NextLocation = LocationComplex.Current.GetLocationWithId("center");
										Campaign.Current.GameMenuManager.PreviousLocation = curLocation;
										Mission.Current.EndMission();
									}, delegate()
									{

										FourbMissionController._basicTimer.Reset();

									}, "", 0f, null, null, null), true, false);


									disabledText = new TextObject("Disabled TEXT center");
									disableOption = false;

									checkOption = false;

								}
								else
								{

									// Leaving the prison with a kill count of zero routes back to
									// the center and drops key 114. In every other case the
									// mission ends with no next location set.
									if (curLocation.StringId == "prison" && Agent.Main.KillCount == 0)
									{
										Campaign.Current.GameMenuManager.NextLocation = LocationComplex.Current.GetLocationWithId("center");
										Campaign.Current.GameMenuManager.PreviousLocation = curLocation;

										FourberieBehavior._crimeValue.Remove(114);

									}

									Mission.Current.EndMission();

									disabledText = new TextObject("Disabled TEXT center");
									disableOption = false;

									checkOption = false;



								}
							}

							
						}

					}

					


				}
				else
					checkOption = this._previousModel.CanMainHeroAccessLocation(settlement, locationId, out disableOption, out disabledText);



			}
			else
				
			{

				checkOption = this._previousModel.CanMainHeroAccessLocation(settlement, locationId, out disableOption, out disabledText);
			}





			


			// Handled branches return false with disableOption false and a non-empty disabledText.
			return checkOption;
			
		}

		

		

	}

}
