using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace Fourberie.Tests
{
    // The module's models as the host asks them: the daily update, a door in a mission, the
    // inventory screen's done button.
    public class ModelHostCallTests
    {
        [Fact]
        public void ADayLowersTheLoyaltyAndSecurityOfATownNearAStrongBanditHideout()
        {
            Host host = Host.Start();
            FourberieBehavior._supportedBandits["looters"] = 1500;
            Town vetera = Settlement.Find("town_vetera").Town;
            float loyalty = vetera.Loyalty;
            float security = vetera.Security;
            float wrappedLoyalty = new DefaultSettlementLoyaltyModel().CalculateLoyaltyChange(vetera).ResultNumber;
            float wrappedSecurity = new DefaultSettlementSecurityModel().CalculateSecurityChange(vetera).ResultNumber;

            host.Execute("waitdays 1");

            // The spotted Looters' Den is 42 away. Its roaming party's 7 looters cost 2 strength in
            // the day's party tick, so 1498 bandits take 1498 / 3000 a day from each.
            Assert.Equal(loyalty + wrappedLoyalty - 1498 / 3000f, vetera.Loyalty, 4);
            Assert.Contains(("(F) Bandits Strength", -1498 / 3000f), Campaign.Current.Models.SettlementLoyaltyModel.CalculateLoyaltyChange(vetera, true).GetLines());
            Assert.Equal(security + wrappedSecurity - 1498 / 3000f, vetera.Security, 4);
            Assert.Contains(("(F) Bandits Strength", -1498 / 3000f), Campaign.Current.Models.SettlementSecurityModel.CalculateSecurityChange(vetera, true).GetLines());
        }

        [Fact]
        public void ABanditFollowerEatsFromTheMainPartysFood()
        {
            Host host = Host.Start();
            FourberieBehavior._banditsFollowers.Add(MobileParty.All.First(p => p.StringId == "looters_2"));
            int food = MobileParty.MainParty.TotalFoodAtInventory;

            host.Execute("waitdays 2");

            // 27 men and prisoners eat 1.35 a day, the follower's 9 men 0.45 more: 3 units in two days.
            Assert.Equal(-1.8f, MobileParty.MainParty.FoodChange, 3);
            Assert.Equal(food - 3, MobileParty.MainParty.TotalFoodAtInventory);
        }

        [Fact]
        public void WalkingToTheLordsHallOfAnInfiltratedTownNeedsAGuardsDisguise()
        {
            Host host = Host.Start();
            host.Execute("enter town_ostrel");
            host.Execute("pick town_visitsubfourb");
            host.Execute("walk center");

            Assert.Contains("You need to be disguised as a guard to enter.", host.Execute("walk lordshall"));
            Assert.Equal("center", CampaignMission.Current.Location.StringId);
            // Other doors are the wrapped model's: the tavern is open.
            Assert.Contains("Mission started: vlandia_tavern at tavern", host.Execute("walk tavern"));
        }

        // Goods stored in the enterprise's warehouse are not donations: no xp. A discard with the
        // stash flag down (closing the enterprise screen clears it) earns the wrapped model's xp.
        [Fact]
        public void StashingInTheWarehouseGivesNoDiscardXp()
        {
            Host host = Host.Start();
            // A base of six days, whose warehouse is ready.
            FourberieBehavior._crimebase = Settlement.Find("town_vetera");
            FourberieBehavior._crimeValue[500] = 1;
            FourberieBehavior._campaignTimeDictio[500] = CampaignTime.DaysFromNow(-6);
            FourberieBehavior._crimebprty = FourberieBehavior.CreateVirtualParty("fb_crimebase_party", new TextObject("{=FoSafHou23}Your lads"));
            ItemObject shirt = MBObjectManager.Instance.GetObject<ItemObject>("padded_leather_shirt");
            MobileParty.MainParty.ItemRoster.AddToCounts(shirt, 2);
            TroopRoster troops = MobileParty.MainParty.MemberRoster;
            int xp = Enumerable.Range(0, troops.Count).Sum(troops.GetElementXp);
            host.Execute("enter town_vetera");
            host.Execute("keys LeftControl+B");
            host.Execute("click ButAssign1");
            host.Execute("select 1");
            host.Execute("click FOpenStash");
            host.Execute("transfer padded_leather_shirt 1 left");
            host.Execute("done");

            Assert.Equal(1, FourberieBehavior._crimebprty.ItemRoster.GetItemNumber(shirt));
            Assert.Equal(xp, Enumerable.Range(0, troops.Count).Sum(troops.GetElementXp));

            host.Execute("click FOpenStash");
            FourbBanditBehavior._isStashing = false;
            host.Execute("transfer padded_leather_shirt 1 left");
            host.Execute("done");
            // 300 / 20 = 15 xp, 3 for each of the four regular stacks.
            Assert.Equal(xp + 12, Enumerable.Range(0, troops.Count).Sum(troops.GetElementXp));
        }
    }
}
