/*
 * Registers the scandal-success menu and the back and leave options of town_fourberie. Confirming
 * the success pays the player from the settlement, strips the owner clan's influence, lowers
 * loyalty, grants skill XP and leaves the settlement. The other two options either return to the
 * town menu or end the encounter.
 */
using Helpers;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {

        private void MenuScanF(CampaignGameStarter campaignGameSystemStarter)
        {

            campaignGameSystemStarter.AddGameMenu("town_scansuccess", "{=FoScan07}Success! You leave the place with enough evidence to put the clan ruling this town in serious trouble! And you looted some denars on the way out as well!", delegate (MenuCallbackArgs args) { }, GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("town_scansuccess", "town_fb_back", "{=FoCom21}Nice", BackCondition, delegate
            {

                Settlement currentSettlement = Settlement.CurrentSettlement;
                _crimeValue.Remove(116);

                
                // The reward is half the prosperity, truncated, and the settlement pays it:
                // prosperity 5000 gives 2500.
                int reward = (int)currentSettlement.Town.Prosperity / 2;

                GiveGoldAction.ApplyForSettlementToCharacter(currentSettlement, Hero.MainHero, reward, false);


                // mercency
                bool underMercenaryService = Hero.MainHero.Clan.IsUnderMercenaryService;
                bool atwar = currentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);
                
                // A mercenary clan gets 25 influence only when the town's faction is at war with
                // the player's.
                if (underMercenaryService && atwar)
                {
                    Hero.MainHero.Clan.Influence += 25f;
                }

                //xp
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 1000f);
                Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);

                _getsomehelp = false;

                // Subtracting the truncated influence zeroes it except for the fraction, so 123.7
                // drops to 0.7.
                int quantityOfInfluenceLost = (int)currentSettlement.Town.OwnerClan.Influence;
                currentSettlement.Town.OwnerClan.Influence -= quantityOfInfluenceLost;
                // Loyalty falls by 30 on top of the lost influence.
                currentSettlement.Town.Loyalty -= 30f;


                ContractComplete(currentSettlement.OwnerClan, 1);

                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoScan09}Scandal in Calradia").ToString(), new TextObject("{=FoScan10}The clan of {CLANSCAN} has been involved in a serious scandal recently and had to use all of its influence to avoid being banished from the kingdom!").SetTextVariable("CLANSCAN", currentSettlement.OwnerClan.Name.ToString()).ToString(), true, false, new TextObject("{=FoCom21}Nice").ToString(), "", null, null, "", 0f, null, null, null), false, false);


                // After the inquiry is shown, the encounter ends from this option.
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);
                
            }, false, -1, false, null);


            // back
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_fourberie_back", "{=FoCom45}Back to town center", BackCondition, delegate
            {

                // Returns to the base "town" menu without leaving the settlement.
                GameMenu.SwitchToMenu("town");

            }, false, -1, false, null);

            // leave
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_fourberie_back", "{=FoCom09}Leave", BackCondition, delegate
            {

                // Leaving ends the encounter straight from the town_fourberie menu.
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);

            }, false, -1, false, null);



        }
    }
}
