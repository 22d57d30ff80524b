/*
 * Adds the mod's own terms to the campaign's daily crime rating and clan gold calculations, each
 * as entries on an ExplainedNumber passed by reference. FModelHelperCrime reads
 * FourberieBehavior's static state (territory list, crime base settlement, paymaster entry, the
 * _crimeValue table) to add crime rating for a given faction. FModelHelperFinance reads the same
 * state to add income and expenses. The writes this code itself makes, to _crimeValue, skill XP,
 * followers and truces, happen only when applyWithdrawals is true.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using Helpers;
using TaleWorlds.Localization;
using System;
using System.Linq;
using TaleWorlds.Library;

namespace Fourberie
{
    public class FModelHelperCrime
    {
		/// <summary>
		/// Adds up to three entries for a faction not led by the player: territories, town-base
		/// corruption and hideout banditry. Factions with no leader, or led by the main hero, get
		/// nothing.
		/// </summary>
		public static void CalculateCrimechangeFourberie(ref ExplainedNumber crimeChange, IFaction faction, bool includeDescriptions)
		{
			bool flag = faction.Leader == null || faction.Leader == Hero.MainHero;
			if (!flag)
			{
				bool flag2 = FourberieBehavior._territoryList.Any<string>();
				if (flag2)
				{
					// Each listed id that resolves to a settlement currently held by this faction
					// adds 0.5; e.g. four listed towns, three owned by the faction, add 1.5.
					// Unresolved ids are skipped, and the entry is added even when the sum is 0.
					float num = 0f;
					foreach (string townStr in FourberieBehavior._territoryList)
					{
						// Each id is looked up by StringId on every call; nothing is cached
						// between calls.
						Settlement settlement = Settlement.FindFirst((Settlement x) => x.StringId == townStr);
						bool flag3 = settlement != null;
						if (flag3)
						{
							bool flag4 = settlement != null && settlement.MapFaction != null && settlement.MapFaction == faction;
							if (flag4)
							{
								num += 0.5f;
							}
						}
					}
					crimeChange.Add(num, includeDescriptions ? FModelHelperCrime._territoryStr : TextObject.Empty, null);
				}
				bool flag5 = FourberieBehavior._crimebase != null;
				if (flag5)
				{
					Settlement playerBase = FourberieBehavior._crimebase;
					// A town base affects only its owning faction, and only when a paymaster entry
					// exists, PaymasterCond is true and key 5 is present in _crimeValue.
					bool isTown = playerBase.IsTown;
					if (isTown)
					{
						bool flag6 = playerBase.MapFaction != null && playerBase.MapFaction == faction;
						if (flag6)
						{
							bool flag7 = FourberieBehavior._stringHeroDico.ContainsKey("paymaster") && FourberieBehavior.PaymasterCond();
							if (flag7)
							{
								int dt;
								bool flag8 = FourberieBehavior._crimeValue.TryGetValue(5, out dt);
								if (flag8)
								{
									// The stored value is added as is, except a stored 10, which
									// is replaced by -3; e.g. 4 adds 4, 10 adds -3.
									bool flag9 = dt != 10;
									if (flag9)
									{
										crimeChange.Add((float)dt, includeDescriptions ? FModelHelperCrime._baseCorruptionImpactStr : TextObject.Empty, null);
									}
									else
									{
										crimeChange.Add(-3f, includeDescriptions ? FModelHelperCrime._baseCorruptionImpactStr : TextObject.Empty, null);
									}
								}
							}
						}
					}
					else
					{
						bool isHideout = playerBase.IsHideout;
						if (isHideout)
						{
							// A hideout base affects every faction with at least one settlement
							// within map distance 70 of it, not only its owner; Any stops at the
							// first such settlement.
							bool flag10 = faction.Settlements.Any((Settlement x) => Campaign.Current.Models.MapDistanceModel.GetDistance(playerBase, x) < 70f);
							if (flag10)
							{
								int num2 = 0;
								int num3 = 0;
								int num4 = 0;
								float num5 = 0f;
								// BandStrength fills four values by reference; only the fourth,
								// the float, is used here as the banditry term.
								FourberieBehavior.BandStrength(ref num2, ref num3, ref num4, ref num5);
								crimeChange.Add(num5, includeDescriptions ? FModelHelperCrime._banditry : TextObject.Empty, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// _territoryStr and _baseCorruptionImpactStr share their localization ids with the finance
		/// helper's labels below.
		/// </summary>
		private static readonly TextObject _banditry = new TextObject("{=Fov128x003}(F) Banditry", null);

		private static readonly TextObject _territoryStr = new TextObject("{=Fov123x34}(F) Territories", null);

		private static readonly TextObject _baseCorruptionImpactStr = new TextObject("{=Fov123x39}(F) Base Corruption", null);
	}

public class FModelHelperFinance
    {
		/// <summary>
		/// Income takes one of two paths: with a crime base and an eligible paymaster, a single
		/// combined enterprise entry; otherwise per-settlement partnership and territory entries.
		/// Hideout profits and pit income are then added on either path.
		/// </summary>
		public static void CalculateClanIncomeFourberie(ref ExplainedNumber goldChange, bool applyWithdrawals)
		{
			Hero hero = null;
			Hero hero2;
			// hero is only read inside this branch, where TryGetValue has set it to the paymaster.
			bool flag = FourberieBehavior._crimebase != null && FourberieBehavior._stringHeroDico.TryGetValue("paymaster", out hero) && FourberieBehavior.PaymasterCond();
			if (flag)
			{
				int num = 0;
				int num2 = 0;
				int num3 = 0;
				int num4;
				// Keys 1, 2 and 3 of _crimeValue act only as switches here; their stored values
				// land in num4 and are ignored.
				bool flag2 = FourberieBehavior._crimeValue.TryGetValue(1, out num4);
				if (flag2)
				{
					num = FourberieBehavior.Smugincome();
				}
				bool flag3 = FourberieBehavior._crimeValue.TryGetValue(2, out num4);
				if (flag3)
				{
					num2 = FourberieBehavior.Bizincome(2, 21, 22);
				}
				bool flag4 = FourberieBehavior._crimeValue.TryGetValue(3, out num4);
				if (flag4)
				{
					num3 = FourberieBehavior.Bizincome(3, 31, 32);
				}
				int fladd = num + num2 + num3;
				bool flag5 = applyWithdrawals;
				if (flag5)
				{
					bool flag6 = num > 0;
					if (flag6)
					{
						// Roguery XP is a random amount between half and all of income/30, capped
						// at 1000; e.g. 9000 income gives 300, so XP lands between 150 and 300.
						// Incomes under 30 make both bounds 0.
						int num5 = Math.Min(num / 30, 1000);
						int l = num5 / 2;
						hero.AddSkillXp(DefaultSkills.Roguery, (float)MBRandom.RandomInt(l, num5));
					}
					bool flag7 = num2 > 0;
					if (flag7)
					{
						// Trade and Steward XP are a third of their income, rounded down by
						// integer division; e.g. 100 gives 33.
						hero.AddSkillXp(DefaultSkills.Trade, (float)(num2 / 3));
					}
					bool flag8 = num3 > 0;
					if (flag8)
					{
						hero.AddSkillXp(DefaultSkills.Steward, (float)(num3 / 3));
					}
				}
				// The enterprise entry is added whether or not withdrawals apply, even when the
				// sum is 0.
				goldChange.Add((float)fladd, FModelHelperFinance._criminalEntStr);
			}
			else
			{
				FModelHelperFinance.Partnerships(ref goldChange);
				FModelHelperFinance.Territories(ref goldChange);
			}
			bool flag9 = FourberieBehavior._crimebase != null && FourberieBehavior._crimebase.IsHideout;
			if (flag9)
			{
				goldChange.Add((float)FourberieBehavior.MineProfit(), FModelHelperFinance._mineProfitStr);
				goldChange.Add((float)FourberieBehavior.LadsProfit(), FModelHelperFinance._ladsProfitStr);
			}
			bool flag10 = FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out hero2);
			if (flag10)
			{
				// When the player holds the pit protector slot, stable income is added; any other
				// hero there yields a pit fighter paycheck instead.
				bool isHumanPlayerCharacter = hero2.IsHumanPlayerCharacter;
				if (isHumanPlayerCharacter)
				{
					goldChange.Add((float)FourberieBehavior.PitPlayerStable(), FModelHelperFinance._pitStableStr);
				}
				else
				{
					goldChange.Add((float)FourbFightClubBehavior.PitFighterPaycheck(950, 0), FModelHelperFinance._pitFighterStr);
				}
			}
		}

		public static void Partnerships(ref ExplainedNumber goldChange)
		{
			// Per-settlement amounts go into a separate ExplainedNumber that starts at 0 and
			// copies the caller's IncludeDescriptions, each line tagged with the settlement name.
			// The subtotal is then merged into goldChange under one heading.
			ExplainedNumber b = new ExplainedNumber(0f, goldChange.IncludeDescriptions, null);
			foreach (string townStr in FourberieBehavior._partnershipList)
			{
				Settlement settlement = Settlement.FindFirst((Settlement x) => x.StringId == townStr);
				bool flag = settlement != null;
				if (flag)
				{
					int amt = FourberieBehavior.TownIncomePar(settlement);
					b.Add((float)amt, FModelHelperFinance._partnershipsStr, settlement.Name);
				}
			}
			goldChange.AddFromExplainedNumber(b, FModelHelperFinance._partnershipsStr);
		}

		public static void Territories(ref ExplainedNumber goldChange)
		{
			ExplainedNumber b = new ExplainedNumber(0f, goldChange.IncludeDescriptions, null);
			// Same pattern as Partnerships, using TownIncomeTri per territory; unresolved ids
			// contribute nothing.
			foreach (string townStr in FourberieBehavior._territoryList)
			{
				Settlement settlement = Settlement.FindFirst((Settlement x) => x.StringId == townStr);
				bool flag = settlement != null;
				if (flag)
				{
					int amt = FourberieBehavior.TownIncomeTri(settlement);
					b.Add((float)amt, FModelHelperFinance._territoryStr, settlement.Name);
				}
			}
			goldChange.AddFromExplainedNumber(b, FModelHelperFinance._territoryStr);
		}

		private static readonly TextObject _partnershipsStr = new TextObject("{=Fov123x33}(F) Partnerships", null);

		private static readonly TextObject _territoryStr = new TextObject("{=Fov123x34}(F) Territories", null);

		private static readonly TextObject _criminalEntStr = new TextObject("{=Fov123x35}(F) Criminal Enterprise", null);

		private static readonly TextObject _hangoutOvercapaStr = new TextObject("{=Fov123x36}(F) Hangout Over Capacity", null);

		private static readonly TextObject _baseUpgradeCostStr = new TextObject("{=Fov123x37}(F) Upgrade Cost", null);

		private static readonly TextObject _hordeUpkeepCostStr = new TextObject("{=Fov123x38}(F) The Horde", null);

		private static readonly TextObject _baseCorruptionImpactStr = new TextObject("{=Fov123x39}(F) Base Corruption", null);

		private static readonly TextObject _ladsUpkeepStr = new TextObject("{=Fov123x40}(F) Lads Wage", null);

		private static readonly TextObject _ladsProfitStr = new TextObject("{=Fov123x41}(F) Banditry Income", null);

		private static readonly TextObject _mineProfitStr = new TextObject("{=Fov123x42}(F) Mine Profit", null);

		private static readonly TextObject _pitFighterStr = new TextObject("{=Fov123x43}(F) Pit Fighter", null);

		private static readonly TextObject _pitStableStr = new TextObject("{=Fov123x44}(F) Pit Stable", null);

		private static readonly TextObject _banditsTruceStr = new TextObject("{=Fov128x002}(F) Bandits Truce", null);

		/// <summary>
		/// Expenses are negated before being added. A hideout base charges the lads' wage; a town
		/// base charges any overcapacity fee and, with an eligible paymaster, corruption and
		/// upgrade costs. Horde upkeep and bandit truces follow regardless of the base.
		/// </summary>
		public static void CalculateClanExpenseFourberie(ref ExplainedNumber goldChange, bool applyWithdrawals)
		{
			bool flag = FourberieBehavior._crimebase != null;
			if (flag)
			{
				bool isHideout = FourberieBehavior._crimebase.IsHideout;
				if (isHideout)
				{
					goldChange.Add((float)(-(float)FourberieBehavior.Ladswage()), FModelHelperFinance._ladsUpkeepStr);
				}
				else
				{
					bool isTown = FourberieBehavior._crimebase.IsTown;
					if (isTown)
					{
						int num = FourberieBehavior.CapaoverFee();
						bool flag2 = num > 0;
						if (flag2)
						{
							goldChange.Add((float)(-(float)num), FModelHelperFinance._hangoutOvercapaStr);
						}
						bool flag3 = FourberieBehavior._stringHeroDico.ContainsKey("paymaster") && FourberieBehavior.PaymasterCond();
						if (flag3)
						{
							goldChange.Add((float)(-(float)FourberieBehavior.CorrupImpact()), FModelHelperFinance._baseCorruptionImpactStr);
							int num2 = 0;
							// Key 60 must exist for the indexer in the loop below; key 61 supplies
							// num2, the number of steps paid for.
							bool flag4 = FourberieBehavior._crimeValue.ContainsKey(60) && FourberieBehavior._crimeValue.TryGetValue(61, out num2);
							if (flag4)
							{
								// The cost is InvImpact times num2 and is charged in full whenever
								// gold covers it, even if the loop below stops early at the cap.
								int num3 = FourberieBehavior.InvImpact() * num2;
								bool flag5 = Hero.MainHero.Gold >= num3;
								if (flag5)
								{
									bool flag6 = applyWithdrawals;
									if (flag6)
									{
										// Cap for key 60 is three per territory or partnership
										// plus 460; e.g. 2 territories and 3 partnerships give 15
										// + 460 = 475.
										int num4 = (FourberieBehavior._territoryList.Count + FourberieBehavior._partnershipList.Count) * 3 + 100 + 20 + 100 + 40 + 200;
										int num5 = 0;
										// Each pass raises keys 6 and 60 by one, with key 6
										// starting from 0 if absent, until 60 reaches the cap or
										// num2 steps are done; e.g. 60 at 473, cap 475 and num2 5
										// give two steps.
										while (FourberieBehavior._crimeValue[60] < num4 && num5 < num2)
										{
											int num6;
											FourberieBehavior._crimeValue.TryGetValue(6, out num6);
											FourberieBehavior._crimeValue[6] = num6 + 1;
											FourberieBehavior._crimeValue.TryGetValue(60, out num6);
											FourberieBehavior._crimeValue[60] = num6 + 1;
											num5++;
										}
									}
									goldChange.Add((float)(-(float)num3), FModelHelperFinance._baseUpgradeCostStr);
								}
								else
								{
									bool flag7 = applyWithdrawals;
									if (flag7)
									{
										// Failing to afford the cost drops key 61, so later calls
										// skip the upgrade branch until it is set again; without
										// withdrawals nothing is charged or changed.
										FourberieBehavior._crimeValue.Remove(61);
										InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCrimEnt02}You could not pay for the upgrade bonus!", null).ToString()));
									}
								}
							}
						}
					}
				}
			}
			bool flag8 = FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any<MobileParty>();
			if (flag8)
			{
				int num7 = FourberieBehavior.FollowersUpkeep();
				int gold = Hero.MainHero.Gold;
				// Upkeep is charged only when gold covers it. Otherwise, when applying
				// withdrawals, each following party is ignored by others for an hour, its AI may
				// make new decisions again, and the list is emptied; without withdrawals no upkeep
				// entry appears.
				bool flag9 = gold >= num7;
				if (flag9)
				{
					goldChange.Add((float)(-(float)num7), FModelHelperFinance._hordeUpkeepCostStr);
				}
				else
				{
					bool flag10 = applyWithdrawals;
					if (flag10)
					{
						foreach (MobileParty mobileParty in FourberieBehavior._banditsFollowers)
						{
							mobileParty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1f));
							mobileParty.Ai.SetDoNotMakeNewDecisions(false);
						}
						FourberieBehavior._banditsFollowers.Clear();
						InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov90xx35}You are broken... The bandits have decided to stop following you...", null).ToString(), Colors.Red));
					}
				}
			}
			bool isKingdomLeader = Hero.MainHero.IsKingdomLeader;
			if (isKingdomLeader)
			{
				// Truces are _stringIntDico keys containing FoTruce; the matching keys are copied
				// into a list so removing one inside the loop does not disturb enumeration.
				List<string> list = new List<string>(FourberieBehavior._stringIntDico.Keys.Where((string x) => x.Contains("FoTruce")));
				bool flag11 = list.Any<string>();
				if (flag11)
				{
					// Gold is read once, so each truce price is checked against the same balance,
					// not what remains after earlier truces.
					int gold2 = Hero.MainHero.Gold;
					foreach (string text in list)
					{
						bool flag12 = text != null;
						if (flag12)
						{
							// The first seven characters are dropped to get the culture id; e.g.
							// FoTruceabc gives abc.
							string cultStringId = text.Remove(0, 7);
							int num8 = FourbBanditBehavior.BanditsTrucePrice(cultStringId);
							bool flag13 = num8 > 0;
							if (flag13)
							{
								// The label names the bandit clan of that culture when one exists,
								// otherwise the generic truce label.
								Clan clan = Clan.BanditFactions.FirstOrDefault((Clan x) => x.Culture.StringId == cultStringId);
								TextObject variable = FModelHelperFinance._banditsTruceStr;
								bool flag14 = clan != null;
								if (flag14)
								{
									variable = new TextObject("{=Fov128x034}(F) Truce with {VAL}", null).SetTextVariable("VAL", clan.Name);
								}
								goldChange.Add((float)(-(float)num8), variable);
								bool flag15 = applyWithdrawals;
								if (flag15)
								{
									// An unaffordable truce is still listed as an expense, but
									// with withdrawals its key is removed and BanditMakeStanceWith
									// is called with false and true for that culture.
									bool flag16 = gold2 < num8;
									if (flag16)
									{
										FourberieBehavior._stringIntDico.Remove(text);
										FourbBanditBehavior.BanditMakeStanceWith(cultStringId, false, true);
									}
								}
							}
						}
					}
				}
			}
		}

	}
}
