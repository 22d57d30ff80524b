/*
 * Computes the money, casualties and prisoner flows of a criminal operation run from the
 * settlement in _crimebase with the bandit party _crimebprty. All methods share static state:
 * _crimeValue maps integer keys to levels and counters, _stringHeroDico holds role heroes such as
 * "paymaster", and the lists hold partner and territory town ids. Most reads use TryGetValue and
 * so treat a missing key as 0, but keys 1000 and 1001 are read through the indexer and must
 * already exist. Key 1000 splits the healthy bandits by percent, and key 1001 splits the virtual
 * prisoner count held in key 1500 the same way. Methods that change _crimeValue call
 * layer.UpdateLayout so the screen shows the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Library;
using MathF = TaleWorlds.Library.MathF;
using TaleWorlds.Localization;




namespace Fourberie


{
	public partial class FourberieBehavior : CampaignBehaviorBase
	{

		public static void GrudgeDecrease()
        {

			// The keys are copied to an array first, because assigning through the indexer while
			// enumerating the dictionary's own key collection can invalidate that enumeration.
			string[] keys = _stringClanDico.Keys.ToArray();
			foreach (string key in keys)
            {
				// Each grudge drops by 2 only when it is at least 2, so a value of 0 or 1 stays as
				// it is and none goes negative.
				if (_stringClanDico[key] >= 2)

				{
					_stringClanDico[key] -= 2;

				}

			}

		}


		public static bool CompaTerritory(Hero hero)
		{
			// True for a hero who is staying in a settlement while in no party and leading none.
			return hero.CurrentSettlement != null && hero.PartyBelongedTo == null && !hero.IsPartyLeader;
		}




		public static bool EnforcerCond()
        {
			// TryGetValue leaves enforcer null when the role is unassigned, so the null check also
			// covers a missing entry.
			_stringHeroDico.TryGetValue("enforcer", out var enforcer);


			return enforcer != null
				&& enforcer.PartyBelongedTo != null
				&& enforcer.PartyBelongedTo == MobileParty.MainParty;
		}

		public static bool PaymasterCond()
        {
			// This check gates every business-related income below: the paymaster must be at the
			// crime base itself and not travelling in a party.
			_stringHeroDico.TryGetValue("paymaster", out var paymaster);


			return paymaster != null && paymaster.PartyBelongedTo == null
				&& paymaster.CurrentSettlement != null && _crimebase != null
				&& paymaster.CurrentSettlement == _crimebase;


		}







		//BEGIN BANDITS LOGIC

		public static int CapaoverFee()
		{

			// Charges the wage of each man above a capacity of 50 + (key 22 + key 32) / 3. For
			// example, wages 1000, 120 healthy men and keys 30 and 30 give a capacity of 70 and an
			// excess of 50. The wage per man is 1000 / 120 = 8 after integer division, so the fee
			// is 400.
			int capaoverfee = 0;

			if (_crimebprty != null && _crimebprty.MemberRoster.TotalManCount > 0)
			{
				int healthyManCount = _crimebprty.MemberRoster.TotalHealthyCount;
				_crimeValue.TryGetValue(22, out int headquarters);
				_crimeValue.TryGetValue(32, out int resources);
				int minHealthyCount = 50 + (headquarters + resources) / 3;
				int totalWages = Ladswage();


				// The per-man wage is truncated before it is multiplied, and Math.Max guards
				// against dividing by zero when nobody is healthy.
				capaoverfee = ((totalWages) / (Math.Max(1, healthyManCount))) * (healthyManCount - minHealthyCount > 0 ? healthyManCount - minHealthyCount : 0);

			}

			return capaoverfee;

		}

		public static int PartnerIncome()
		{

			var TownSumIncome = new List<int>();

			foreach (var townStr in _partnershipList)
			{
				// Town ids that no longer resolve to a settlement are skipped and add nothing.
				Settlement settlement = Settlement.FindFirst(x => x.StringId == townStr);
				if (settlement != null)
				{
					// GangRelaCheck decides which partner towns count. Towns that fail it
					// contribute 0.
					if (GangRelaCheck(settlement))
					{

						TownSumIncome.Add(TownIncomePar(settlement));
					}
				}

			}

			int totalSum = TownSumIncome.Sum();


			return totalSum;
		}

		public static int TownIncomePar(Settlement settlement)
		{
			int idealGangIncome = 0;
			int comPaymasIncome = 0;


			var compaboss = GangLeaderPowerInSettlement(settlement);

			// A town pays only while its strongest gang leader has at least 40 relation with the
			// player. Otherwise the result is 0.
			if (compaboss != null && compaboss.GetRelationWithPlayer() >= 40f)
			{
				// For example, prosperity 4500 gives 50, and a paymaster roguery of 120 adds 30,
				// for 80 in total.
				idealGangIncome = (int)settlement.Town.Prosperity / 90;
				if (_stringHeroDico.TryGetValue("paymaster", out var paymaster) && PaymasterCond())
				{
					comPaymasIncome = paymaster.GetSkillValue(DefaultSkills.Roguery) / 4;

				}

				else
                {
					// Without a paymaster at the base, the best roguery among the player's clan
					// heroes in this town stands in.
					comPaymasIncome = CompHigherSkillValue(settlement) / 4;
                }



			}


			return idealGangIncome + comPaymasIncome;
		}

		public static int TributeIncome()
		{
			var TownSumIncome = new List<int>();

			foreach (var townStr in _territoryList)
			{
				Settlement settlement = Settlement.FindFirst(x => x.StringId == townStr);
				if (settlement != null)
				{
					TownSumIncome.Add(TownIncomeTri(settlement));

				}


			}

			int totalSum = TownSumIncome.Sum();


			return totalSum;



		}

		public static int PitPlayerStable()
		{


			float maxProsperity = 0f;

			// Key 920 is a stability score. A missing key gives 0 and so no gold.
			_crimeValue.TryGetValue(920, out int stabilityScore);

			if (_territoryList.Any())

			{


				var townProsperities = new List<float>();

				float townProsperity;

				foreach (var townStr in _territoryList)
				{
					Settlement settlement = Settlement.FindFirst(x => x.StringId == townStr);
					if (settlement != null)
					{
						townProsperity = settlement.Town.Prosperity;
						townProsperities.Add(townProsperity);

					}

					// The maximum is taken among towns already found. With no territory towns it
					// stays 0.
					if (townProsperities.Any())
					{
						maxProsperity = townProsperities.Max();
					}
				}
			}



			// The cast applies to maxProsperity before the multiplication. For example, prosperity
			// 6500 and score 10 give 6500 * 10 / 650 = 100.
			int stabilityInGold = (int)maxProsperity * stabilityScore / 650;



			return stabilityInGold;

		}


		public static int TownIncomeTri(Settlement settlement)
		{
			// Income requires the settlement's id to map to a living hero. Otherwise every term
			// stays 0 and the town pays nothing.
			_assignedGl.TryGetValue(settlement.StringId, out string compaGlString);

			int squadPerWorkshopIncome = 0;
			int squadPerAlleyIncome = 0;
			int mineRevenue = 0;

			if (compaGlString != null)
			{
				Hero compaGl = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == compaGlString);

				if (compaGl != null)
				{

					squadPerWorkshopIncome = (int)settlement.Town.Prosperity / 60;

					// OwnedWorkshops is the hero's whole list, so workshops in other towns also
					// count at this town's rate.
					mineRevenue = compaGl.OwnedWorkshops.Count * squadPerWorkshopIncome;

					squadPerAlleyIncome = settlement.Alleys.Count(x => x.Owner == compaGl) * squadPerWorkshopIncome;


				}
			}


			// For example, prosperity 3000 gives a unit of 50. With 1 workshop and 2 alleys the
			// income is 50 + 100 + 2 * 50 = 250.
			return mineRevenue + squadPerAlleyIncome + (squadPerWorkshopIncome * 2);



		}

		public static int Smugincome()
		{
			int smuggsumincome = PartnerIncome() + TributeIncome();
			_crimeValue.TryGetValue(11, out int pacts);
			_crimeValue.TryGetValue(12, out int dues);



			// Each point of key 11 adds 8 gold, and key 12 is added as it stands.
			return smuggsumincome + (pacts * 8) + dues;
		}

		public static int Bizincome(int biz, int manpower, int comfort)
		{
			int bizincome = 0;

			if (_stringHeroDico.TryGetValue("paymaster", out var paymaster) && PaymasterCond())
			{
				// Only the value of biz is used as a key, to check that the business exists. Its
				// level is not read here.
				if (_crimeValue.TryGetValue(biz, out _))
				{
					_crimeValue.TryGetValue(manpower, out int manpowerVal);
					_crimeValue.TryGetValue(comfort, out int comfortVal);
					// For example, prosperity 3500 gives 100. Roguery 80, manpower 2 (34) and
					// comfort 10 then give 224 before the skill bonus.
					int baseIncome = (int)_crimebase.Town.Prosperity / 35;
					int paymasterRoguery = paymaster.GetSkillValue(DefaultSkills.Roguery);
					int bizSkillBonus = 0;

					// Business 2 adds the paymaster's Trade, business 3 adds Steward, and any
					// other business adds nothing.
					if (biz == 2)
					{
						bizSkillBonus = paymaster.GetSkillValue(DefaultSkills.Trade);
					}
					else if (biz == 3)
					{
						bizSkillBonus = paymaster.GetSkillValue(DefaultSkills.Steward);
					}

					bizincome = baseIncome + paymasterRoguery + (manpowerVal * 17) + comfortVal + bizSkillBonus;



				}
			}

			return bizincome;
		}

		public static int InvImpact()
		{
			int invimpact = 0;
			if (PaymasterCond())
			{
				_crimeValue.TryGetValue(60, out int armory);
				// For example, armory 0 at prosperity 3500 gives 125 + 0 + 50 = 175.
				int substation = 125 + armory + (int)_crimebase.Town.Prosperity / 70;

				invimpact = substation;
			}
			return invimpact;
		}

		public static int CorrupImpact()
		{
			int corruptmod = 0;

			if (PaymasterCond())
			{
				int spynetScore = 0;
				int gangLevel = 1;
				int corruptvalue = 0;

				// Partner towns and territory towns raise the score only when key 1 exists.
				if (_crimeValue.ContainsKey(1))

				{
					spynetScore += 1;
					spynetScore += _partnershipList.Count(s => GangRelaCheck(Settlement.FindFirst(x => x.StringId == s)));
					spynetScore += _territoryList.Count();


				}



				if (_crimeValue.ContainsKey(2))
				{
					spynetScore += 1;
				}
				if (_crimeValue.ContainsKey(3))
				{
					spynetScore += 1;
				}

				// Without key 5 the level stays 1, which takes the halving branch.
				if (_crimeValue.ContainsKey(5))
				{
					gangLevel = _crimeValue[5];
				}

				// Security is floored at 1, so a town with zero security still scales the value.
				corruptvalue = (spynetScore + _crimebase.Town.GetWallLevel()) * Math.Max((int)_crimebase.Town.Security, 1);


				// Level 10 keeps the full value, level 1 halves it, level 2 divides it by 3, and
				// any other level gives 0. For example, score 4, wall level 2 and security 30 give
				// 180, which level 1 turns into 90.
				if (gangLevel == 10)
				{
					corruptmod = corruptvalue;

				}
				else if (gangLevel == 1)
				{
					corruptmod = corruptvalue / 2;
				}
				else if (gangLevel == 2)
				{
					corruptmod = corruptvalue / 3;
				}

			}

			return corruptmod;
		}




		public static void BizUpgrades(int xp, int biz, int lim)
		{
			_crimeValue.TryGetValue(xp, out int experience);
			_crimeValue.TryGetValue(biz, out int business);

			// This moves one point from the xp pool to the business, but only while points remain
			// and the business is below lim.
			if (experience > 0 && business < lim)
			{
				_crimeValue[xp] = experience - 1;
				_crimeValue[biz] = business + 1;
			}



			layer.UpdateLayout();

		}

		public static void BonDowng(int schr)
		{

			// The bonus key is derived from the scheme number. For example, scheme 7 uses key 750.
			int bonus = schr * 100 + 50;
			_crimeValue.TryGetValue(bonus, out int bon);

			if (bon > 0)
			{
				// The bonus never goes below 0.
				_crimeValue[bonus] = bon - 1;
			}

			layer.UpdateLayout();
		}

		public static void BonUpg(int schr)
		{
			// Any number other than 7 selects "victim8".
			var vic = schr == 7 ? "victim7" : "victim8";

			if (_stringHeroDico.TryGetValue(vic, out var victim))
			{
				int bonus = schr * 100 + 50;
				_crimeValue.TryGetValue(bonus, out int bon);


				// The bonus rises while 5 + 5 * bonus stays under the cap, which is at most 90.
				// For example, with a cap of 40 a bonus of 6 gives 35 < 40 and rises to 7, and 7
				// gives 40, which stops it.
				if (5 + (bon * 5) < Math.Min(SchemeBase() + SchemeNet(victim.Clan.Kingdom), 90))
				{


					_crimeValue[bonus] = bon + 1;
				}

			}


			layer.UpdateLayout();

		}
		public static int BanditScore()
		{

			int banditscore = 0;
			if (_supportedBandits.Count > 0)
			{
				var bandits = _supportedBandits.Keys.ToArray();
				foreach (var bandit in bandits)
				{
					foreach (var hideout in Hideout.All)
					{


						// Each spotted hideout of a supported bandit culture scores 1 once that
						// culture's stored value exceeds 500.
						if (hideout.MapFaction.Culture.StringId == bandit && hideout.IsSpotted && _supportedBandits[bandit] > 500)
						{
							banditscore++;
						}

					}


				}
			}

			return banditscore;


		}


		public static void PrisonersVirtualLogic(int increase, int decrease)
		{

			_crimeValue.TryGetValue(1500, out int prisonersVirtualAmount);



			// When both arguments are positive, only the increase is applied.
			if (increase > 0)
			{
				_crimeValue[1500] = prisonersVirtualAmount + increase;
			}
			else if (decrease > 0)
			{
				// A decrease larger than the count clamps it to 0 rather than going negative.
				if (prisonersVirtualAmount >= decrease)
				{
					_crimeValue[1500] = prisonersVirtualAmount - decrease;
				}
				else
				{
					_crimeValue[1500] = 0;
				}

			}


		}

		public static int SlavesEscape()
		{
			// The healthy share outside the key 1000 percent guards the prisoners. For example,
			// 100 healthy men at 40 percent leave 60 guards.
			int healthyhands = (_crimebprty.MemberRoster.TotalHealthyCount * (100 - _crimeValue[1000])) / 100;
			_crimeValue.TryGetValue(560, out int brig);
			_crimeValue.TryGetValue(1500, out int prisoners);
			// Each guard holds 4 + brig prisoners. With 400 prisoners and brig 1 that gives 80, so
			// 60 guards let 20 escape.
			int accmaxprisout = prisoners / (4 + brig);

			if (healthyhands < accmaxprisout)

			{
				return accmaxprisout - healthyhands;
			}

			return 0;



		}
		public static int SlaveDeath()
		{


			int foo = _crimebprty.ItemRoster.TotalFood;
			_crimeValue.TryGetValue(560, out int brig);
			int woun = _crimeValue[1001];
			_crimeValue.TryGetValue(1500, out int prisoners);



			// For example, 300 prisoners with brig 0 give 3, and key 1001 at 25 adds 25 / 10 = 2.
			// The total of 5 triples to 15 when the party has no food.
			int prisoner_type = prisoners / (100 + (brig) * 20);
			int dedprison = 0;
			if (woun > 0)
			{
				dedprison = _crimeValue[1001] / (10 + (brig) * 3);
			}





			return (prisoner_type + dedprison) * ((foo > 0) ? 1 : 3);
		}
		public static int LadsWound()
		{
			var ladsTiers = new List<float>();


			int healthy = (_crimebprty.MemberRoster.TotalHealthyCount);




			foreach (TroopRosterElement gangman in _crimebprty.MemberRoster.GetTroopRoster())

			{
				// One tier is added per roster stack, not per man, so the average is taken over
				// troop types.
				ladsTiers.Add(gangman.Character.Tier);


			}
			int mancost = 0;
			if (ladsTiers.Any())
			{
				int avetier = (int)ladsTiers.Average();
				// A low average tier raises the wound count and a high one lowers it. An average
				// of 2 falls through to the "> 1" case and adds 20.
				mancost = avetier > 5 ? -10 : avetier > 4 ? -5 : avetier > 3 ? 0 : avetier > 2 ? 10 : avetier > 1 ? 20 : 50;


			}

			int woundMan = _crimeValue[1000];
			int totalWops = 0;
			if (woundMan > 0)
			{
				// For example, 200 healthy men with key 1000 at 50 give 100. That yields 10 + 2 +
				// 20 = 32 at tier 2, capped at 100.
				int totalWound = (healthy * woundMan) / 100;
				int perMan = totalWound / 10;
				int manyMen = totalWound > 50 ? totalWound / 50 : 0;
				totalWops = perMan + manyMen + mancost;
				if (totalWops > totalWound)
				{
					totalWops = totalWound;
				}
			}





			// Negative results from the tier bonus are returned as 0.
			return totalWops > 0 ? totalWops : 0;
		}

		public static int LadsHeal()
		{
			_crimeValue.TryGetValue(560, out int brig);
			_crimeValue.TryGetValue(1500, out int prisoners);
			// Only the share of prisoners outside the key 1001 percent counts here.
			int motivatedPrisoners = (((prisoners * (100 - _crimeValue[1001])) / 100));
			int sumPow = motivatedPrisoners/2;
			// Brig above 2 removes the cap, brig 2 caps healing at 60, and a lower brig caps it at
			// 40. For example, 160 counted prisoners give 80, which brig 0 cuts to 40.
			int mulpriso = (brig > 2) ? sumPow : (brig > 1) ? 60 : 40;
			int woundReduc = Math.Min(sumPow, mulpriso);


			return woundReduc;
		}

		public static int ServingFood()
		{


			_crimeValue.TryGetValue(1500, out int prisoners);
			int validPrisoners = (((prisoners * (100 - _crimeValue[1001])) / 100));
			int servPower = validPrisoners / 10;

			if (servPower > 0)
			{
				// For example, 250 prisoners with key 1001 at 20 give 200 / 10 = 20, which is
				// capped to 10.
				return Math.Min(10, servPower);


			}

			return 0;
		}

		public static void Ladsxp(MobileParty mparty, int xp)
		{


			if (xp > 0)
			{

				TroopRoster memberRoster = mparty.MemberRoster;
				for (int i = 0; i < memberRoster.Count; i++)
				{
					TroopRosterElement ladelement = memberRoster.GetElementCopyAtIndex(i);
					// Heroes are excluded, and each stack gains no more than its own maxXp.
					if (!ladelement.Character.IsHero && MobilePartyHelper.CanTroopGainXp(mparty.Party, ladelement.Character, out int maxXp))
					{
						memberRoster.AddXpToTroopAtIndex(Math.Min(maxXp, xp), i);



					}
				}
				// Automatic upgrading runs only for the crime party.
				if (_crimebprty != null && mparty == _crimebprty)
				{
					FUpgradeReadyTroops(mparty.Party);
				}
			}




		}
		public static void FUpgradeReadyTroops(PartyBase party)
		{

			TroopRoster memberRoster = party.MemberRoster;
			PartyTroopUpgradeModel partyTroopUpgradeModel = Campaign.Current.Models.PartyTroopUpgradeModel;
			for (int i = 0; i < memberRoster.Count; i++)
			{
				TroopRosterElement elementCopyAtIndex = memberRoster.GetElementCopyAtIndex(i);
				// Only bandit troops that the game's upgrade model allows are considered, and
				// wounded men are left out of the count.
				if (elementCopyAtIndex.Character.Occupation == Occupation.Bandit && partyTroopUpgradeModel.IsTroopUpgradeable(party, elementCopyAtIndex.Character))
				{
					var list = new List<Tuple<CharacterObject, int, int, int>>();
					int num = elementCopyAtIndex.Number - elementCopyAtIndex.WoundedNumber;
					if (num > 0)
					{
						for (int j = 0; j < elementCopyAtIndex.Character.UpgradeTargets.Length; j++)
						{
							int upgradeXpCost = elementCopyAtIndex.Character.GetUpgradeXpCost(party, j);
							if (upgradeXpCost > 0)
							{
								// The count shrinks to what the stack's xp pays for. For example,
								// 10 healthy men with 500 xp at cost 100 allow 5.
								num = MathF.Min(num, elementCopyAtIndex.Xp / upgradeXpCost);
							}

							// Only upgrade targets of a bandit culture become candidates, and one
							// of them is picked at random.
							if (elementCopyAtIndex.Character.UpgradeTargets[j].Culture.IsBandit && num > 0)
							{

								list.Add(new Tuple<CharacterObject, int, int, int>(elementCopyAtIndex.Character.UpgradeTargets[j], num, 0, upgradeXpCost));
							}

						}

						if (list.Count > 0)
						{
							Tuple<CharacterObject, int, int, int> randomElement = list.GetRandomElement();
							CharacterObject item = randomElement.Item1;
							int item2 = randomElement.Item2;
							int xpToReduce = randomElement.Item4 * item2;
							// The xp of the men being upgraded is deducted before they are moved
							// from the old troop to the new one.
							memberRoster.SetElementXp(i, memberRoster.GetElementXp(i) - xpToReduce);
							memberRoster.AddToCounts(elementCopyAtIndex.Character, -item2);
							memberRoster.AddToCounts(item, item2);
						}
					}
				}
			}
		}

		public static float RegionWealth()
		{
			var TownswagSum = new List<float>();
			// Towns within 150 map units of the base count. When the base is a town, it lies at
			// distance zero and counts itself.
			foreach (var region in Settlement.All.Where(x => x.GetPosition2D.Distance(_crimebase.GetPosition2D) < 150f))
			{
				if (region.IsTown)
				{
					TownswagSum.Add(region.Town.Prosperity);
				}
			}

			// Average throws on an empty list, so at least one town must lie in range. The result
			// is truncated to a whole number.
			float averageSum = (int)TownswagSum.Average();

			return averageSum;
		}



		public static int LadsProfit()
		{

			float rWealth = RegionWealth()/450;
			float powerSum = 0;
			float tierSum = 0;
			// The count starts at 1, which keeps both divisions below defined when no man is
			// healthy and slightly lowers each average.
			float powerAverage = 1;
			float tierAverage, powerTierMult, rowerPower, rPowerProfit;

			for (var i = 0; i < _crimebprty.MemberRoster.Count; i++)
			{
				var roster = _crimebprty.MemberRoster.GetElementCopyAtIndex(i);

				if (roster.Character != null)
				{
					var troop = roster.Character;
					var powerModel = Campaign.Current.Models.MilitaryPowerModel;
					float power = powerModel.GetDefaultTroopPower(troop);
					float men = roster.Number - roster.WoundedNumber;
					powerAverage += men;
					powerSum += men * power;
					tierSum += men * troop.Tier;


				}
			}

			tierAverage = (float)tierSum / powerAverage;
			rowerPower = (float)powerSum / powerAverage;

			powerTierMult = tierAverage >= 5.5f ? 1.90f
					: tierAverage >= 4.5f ? 1.4f
					: tierAverage >= 3.5f ? 1f
					: tierAverage >= 2.5f ? 0.7f
					: tierAverage >= 1.5f ? 0.4f
					: 0.15f;

			// For example, regional wealth 4500 gives 10. With an average power of 2 and 30 active
			// bandits that gives 360, which a tier average of 3 (0.7) turns into 252.
			float banditAveragePowerTierRatio = (rWealth + rowerPower) * BanditryRatio();

			rPowerProfit = banditAveragePowerTierRatio * powerTierMult;

			return (int)rPowerProfit;
		}

		public static int BanditryRatio()
		{
			int count = _crimebprty.MemberRoster.TotalHealthyCount;
			// This is a head count, not a ratio. For example, 120 healthy men at 25 percent give
			// 30.
			int actualBanditryCount = count * _crimeValue[1000] / 100;

			return actualBanditryCount;
		}



		public static int BandStrength(ref int food, ref int priso, ref int xp, ref float crime)
		{

			// Both operands are ints, so the average wage is truncated before it becomes a float.
			float avewage = Math.Max(1, _crimebprty.TotalWage) / Math.Max(1, _crimebprty.MemberRoster.TotalManCount);
			float totupkeep = _crimebprty.MemberRoster.TotalHealthyCount * avewage;
			int wagetot = (int)totupkeep / 10;
			int banditydegree = (_crimeValue[1000]) / 10;



			// Key 1000 is read in tens, so the divisor falls from 12 at 0 toward 2 at 100. A value
			// of 120 would divide by zero.
			int banditstrength = wagetot / (12 - banditydegree);

			food = banditstrength / 4;
			priso = (banditstrength / 20);

			xp = banditstrength;


			// For example, a wage of 2000 over 100 men with 80 healthy gives an upkeep of 1600 and
			// a wagetot of 160. At key 1000 of 50 the strength is 160 / 7 = 22, the food 5, the
			// prisoners 1 and the crime 0.8.
			float crimevalue = _crimeValue[1000] * totupkeep / 100000f;

			crime = crimevalue;




			// The ref outputs are set even when the degree is 0 and the returned strength is 0.
			return ((banditydegree > 0) ? banditstrength : 0);

		}


		//END BANDITS LOGIC

		// BEGIN OPERATION HQ LOGIC MATERIAL

		public static int MineProfit()
		{
			_crimeValue.TryGetValue(600, out int security);
			// For example, an efficiency of 20 with key 600 at 0 yields 800.
			int prifitMine = MineEfficiency() * (40 + security);
			return prifitMine;
		}

		public static int MineEfficiency()
		{
			_crimeValue.TryGetValue(1500, out int prisoners);
			// Unlike the healing methods, the mine uses the key 1001 percent itself. For example,
			// 300 prisoners at 20 give 60, which brig 0 divides by 3 to make 20.
			int motivatedPrisoners = (((prisoners * (_crimeValue[1001])) / 100));
			_crimeValue.TryGetValue(560, out int brig);
			int efficienty = (brig > 2) ? motivatedPrisoners/2 : motivatedPrisoners/3;
			return efficienty;

		}
		public static int SafeHouseXP()
		{
			_crimeValue.TryGetValue(1500, out int prisoners);
			// This is the complement of the mine's share: the prisoners outside the key 1001
			// percent.
			int vaccinedPrisoners = (((prisoners * (100 - _crimeValue[1001])) / 100));





			return vaccinedPrisoners;
		}


		public static int Ladswage()
		{

			int totalWages = 0;
			if (_crimebprty != null && _crimebprty.MemberRoster.TotalManCount > 0)
			{
				try
				{

					totalWages = _crimebprty.TotalWage;
				}

				catch
				{
					// If reading TotalWage throws, the estimate falls back to 16 gold per man.
					totalWages = _crimebprty.MemberRoster.TotalManCount * 16;
				}
			}

			return totalWages;
		}




		public static void EnslaveCommand()
		{
			TextObject enslavetitle = new TextObject("{=FoSafHou24}Enslave");
			// FIsTroopEnslaveOk filters which troops may move, and OnDoneEnslaved consumes the
			// result when the screen closes.
			PartyScreenManager.OpenScreenWithCondition(FIsTroopEnslaveOk, null, OnDoneEnslaved, null, PartyScreenLogic.TransferState.NotTransferable, PartyScreenLogic.TransferState.Transferable, enslavetitle, 0, false, false, PartyScreenMode.PrisonerManage);

		}

		public static bool FIsTroopEnslaveOk(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase leftOwnerParty)
		{
			// Soldiers cannot be enslaved, and neither can troops that are not prisoners of the
			// main party.
			return MobileParty.MainParty.PrisonRoster.Contains(character) && !(character.Occupation == Occupation.Soldier);
		}



		public static bool OnDoneEnslaved(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty)

		{
			// The player gains 100 roguery xp each time the screen is confirmed.
			Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100f);

			PartyBase mainParty = PartyBase.MainParty;
			// The loot factor starts at 1 and grows with the roguery loot bonus of the effective
			// party leader.
			ExplainedNumber bonus = new ExplainedNumber(1f, false, null);
			CharacterObject effectivePartyLeaderForSkill = SkillHelper.GetEffectivePartyLeaderForSkill(mainParty);
			if (effectivePartyLeaderForSkill != null)
			{
				SkillHelper.AddSkillBonusForCharacter(DefaultSkills.Roguery, DefaultSkillEffects.RogueryLootBonus, effectivePartyLeaderForSkill, ref bonus, -1, true, 0);
			}
			IEnumerable<ItemRosterElement> items = LootCasualties(leftPrisonRoster.GetTroopRoster(), bonus.ResultNumber);

			(PartyBase.MainParty.ItemRoster).Add(items);

			// The enslaved head count goes into the virtual prisoner count in key 1500.
			PrisonersVirtualLogic(leftPrisonRoster.TotalManCount, 0);
			layer.UpdateLayout();


			return true;
		}

		private static IEnumerable<ItemRosterElement> LootCasualties(ICollection<TroopRosterElement> shareFromCasualties, float lootFactor)
		{
			ItemRoster itemRoster = new ItemRoster();



			var lootableItems = new List<EquipmentElement>();

			{
				foreach (TroopRosterElement troopRosterElement in shareFromCasualties)
				{

					for (int i = 0; i < 1; i++)
					{

						lootableItems.Clear();
						// The factor is rounded randomly. For example, 1.3 gives one roll 70
						// percent of the time and two rolls otherwise.
						int rounrand = MBRandom.RoundRandomized(lootFactor);
						for (int j = 0; j < rounrand; j++)
						{

							float expectedLootedItemValue = Campaign.Current.Models.BattleRewardModel.GetExpectedLootedItemValue(troopRosterElement.Character);
							// The expected item value varies by 25 percent either way on each
							// roll.
							expectedLootedItemValue *= MBRandom.RandomFloatRanged(0.75f, 1.25f);
							EquipmentElement lootedItemFromTroop = Campaign.Current.Models.BattleRewardModel.GetLootedItemFromTroop(troopRosterElement.Character, expectedLootedItemValue);
							if (lootedItemFromTroop.Item != null && !lootedItemFromTroop.Item.NotMerchandise && Enumerable.Count(lootableItems, (EquipmentElement x) => x.Item.Type == lootedItemFromTroop.Item.Type) == 0)
							{
								itemRoster.AddToCounts(lootedItemFromTroop, 1);
							}
						}
					}
				}
				return itemRoster;

			}
		}


		public static void BizDowngrades(int xp, int biz)
		{
			_crimeValue.TryGetValue(xp, out int experience);
			_crimeValue.TryGetValue(biz, out int business);
			// This is the reverse of BizUpgrades. It returns one point to the xp pool while the
			// business is above 0, with no upper limit on xp.
			if (business > 0)
			{
				_crimeValue[biz] = business - 1;
				_crimeValue[xp] = experience + 1;
			}



			layer.UpdateLayout();

		}

		public static int CompHigherSkillValue(Settlement settlement)
		{
			int highrolevalue = 0;
			foreach (Hero hero in settlement.HeroesWithoutParty)
			{
				// Only adult player-clan heroes without a party count. The result is 0 when none
				// are present.
				if (hero.Clan == Clan.PlayerClan && !hero.IsChild)
				{
					int rogueryValue = hero.GetSkillValue(DefaultSkills.Roguery);
					if (rogueryValue > highrolevalue) highrolevalue = rogueryValue;
				}
			}
			return highrolevalue;
		}




		public static int FollowersUpkeep()
		{
			int upkeepTotal = 0;
			// A null or empty follower list gives 0.
			if (_banditsFollowers != null && Enumerable.Any(_banditsFollowers))

			{
				foreach (MobileParty mobileParty in _banditsFollowers)
				{
					upkeepTotal = upkeepTotal + mobileParty.TotalWage;
				}
			}
			return upkeepTotal;
		}


		public static void DeleteBase(bool full)






		{

			{

				// Removing keys that are absent does nothing, so this can run on a partly built
				// base. With the paymaster gone, PaymasterCond turns false and the business
				// incomes drop to 0.
				_stringHeroDico.Remove("paymaster");
				_stringHeroDico.Remove("enforcer");
				_crimeValue.Remove(1);
				_crimeValue.Remove(11);
				_crimeValue.Remove(12);
				_crimeValue.Remove(2);
				_crimeValue.Remove(21);
				_crimeValue.Remove(22);
				_crimeValue.Remove(3);
				_crimeValue.Remove(31);
				_crimeValue.Remove(32);
				_crimeValue.Remove(5);
				_crimeValue.Remove(50);
				_crimeValue.Remove(6);
				_crimeValue.Remove(60);
				_crimeValue.Remove(61);

				// A full delete also ends schemes 7 and 8, clears _crimebase, and removes the key
				// 500 timer and value.
				if (full)
				{
					_stringHeroDico.Remove("victim7");
					AbortScheme(7);
					_stringHeroDico.Remove("victim8");
					AbortScheme(8);
					if (_crimebase != null)
					{
						_crimebase = null;
					}

					_campaignTimeDictio.Remove(500);
					_crimeValue.Remove(500);


				}




			}




		}





	}








}
