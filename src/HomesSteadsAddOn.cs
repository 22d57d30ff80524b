/*
 * Adds a Scheme Room option to the homestead main menu and offers static queries over the
 * homestead-to-party dictionary held by Homesteads.HomesteadBehavior.Instance. The option is
 * registered once the session launches. Its condition hides it below clan tier 2, and choosing it
 * seeds key 500 of FourberieBehavior._crimeValue before swapping in the scheme room view. The
 * kingdom queries tie each homestead party to the kingdom that owns its nearest non-hideout
 * settlement, either to sum a weighted score or to list the parties in a selection popup.
 */
using System.Linq;
using System.Collections.Generic;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Fourberie
{
    /// <summary>
    /// SyncData is empty, so nothing is saved. The listener is non-serialized, so RegisterEvents
    /// has to add it again in each session.
    /// </summary>
    public class HomesSteadsAddOn : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            CampaignEvents.OnAfterSessionLaunchedEvent.AddNonSerializedListener(this, MenuHomeSteads);
        }
        private void MenuHomeSteads(CampaignGameStarter obj)
        {
            // Option id homesteadfourb1 goes into the homestead_menu_main menu. SchemeRoomCond
            // sets whether it is visible and enabled, and the lambda runs when the player picks
            // it.
            obj.AddGameMenuOption("homestead_menu_main", "homesteadfourb1", "{=FoCrimEnt71}Scheme Room", SchemeRoomCond, _ =>
            {
            // Key 500 gets the value 2 only when the key is absent, so a value already stored
            // there is kept.
            if (!FourberieBehavior._crimeValue.ContainsKey(500))
            {
                FourberieBehavior._crimeValue.Remove(500);
                FourberieBehavior._crimeValue.Add(500, 2);
            }  
            // The current view layer is removed first so that the scheme room view opens in its
            // place.
            FourberieBehavior.DeleteVMLayer();
            FourberieBehavior.SchemeRoomVM();
            });
        }
        private bool SchemeRoomCond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Bribe;
            bool isDisabled = false;
            bool isVisible = true;
            TextObject textObject = new TextObject("OK");
            // Below clan tier 2 the option is both hidden and disabled and carries the requirement
            // text. Otherwise it is shown, enabled, with an OK text.
            if (Hero.MainHero.Clan.Tier < 2)
            {
                isDisabled = true;
                isVisible = false;
                textObject = new TextObject("{=FoCom78}You must be a tier 2 clan or higher to set up a scheme room.");
            }
            return MenuHelper.SetOptionProperties(args, isVisible, isDisabled, textObject);
        }
        
    /// <summary>
    /// Builds a score for one kingdom. Every homestead whose nearest non-hideout settlement is
    /// owned by a clan of that kingdom adds 5 plus ten times its tier. For example, tiers 1 and 3
    /// give (5+10)+(5+30)=50. The result is 0 when the dictionary is null or empty.
    /// </summary>
    public static int getKingHomeSteadsCount (Kingdom king)
    {
        int m = 0;
        if (Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties != null)
        {
            FourberieBehavior._crimeValue.TryGetValue(500, out int value2);
            // The weight comes out as 5 whatever value is stored under key 500.
            int ponderation = value2 == 1 ? 5 : 5;  
            if (Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties.Count > 0)
            {
                MobileParty[] madicts = Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties.Keys.ToArray();
                for (int i = 0; i < madicts.Length; i++)
                {
                    MobileParty d = madicts[i];
                    Settlement settlement = SettlementHelper.FindNearestSettlement((Settlement x) => !x.IsHideout, d);
                    // Settlements with no owning clan, or whose clan is in no kingdom, are
                    // skipped. The kingdom match is a reference comparison.
                    if (settlement.OwnerClan != null && settlement.OwnerClan.Kingdom != null && (Kingdom) settlement.OwnerClan.Kingdom == king )
                    {
                    Homesteads.Models.Homestead ho;
                    // The lookup succeeds because d was taken from this dictionary's own keys.
                    Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties.TryGetValue(d, out ho);
                    int tier = ho.Tier*10;
                    m = m+ponderation+tier;
                    }
                }
            }
        }
        return m;
    }
    
    /// <summary>
    /// Counts all homesteads in every kingdom, or returns 0 when the dictionary is null.
    /// </summary>
    public static int getHomeSteadsCount()
    {
        int result = 0;
        if (Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties != null)
        {
            result = Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties.Count;
        }
        return result;
    }
    
     /// <summary>
     /// Returns true when there is no homestead data at all or no current homestead is set.
     /// </summary>
     public static bool getIsNotCurrentHomestead()
    {
        if (Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties == null)
        {
            return true;
        }
        return Homesteads.HomesteadBehavior.Instance.CurrentHomestead == null;
    }
    
    /// <summary>
    /// Shows a popup that lists each homestead of the given kingdom with its leader, tier and
    /// healthy member count. It uses the same nearest-settlement rule as getKingHomeSteadsCount.
    /// Nothing is shown when the dictionary is null or empty. If entries exist but none match the
    /// kingdom, the popup still opens with an empty list.
    /// </summary>
    public static void getListKHomestead(Kingdom king)
    {
        if (Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties != null)
        {
            if (Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties.Count > 0)
            {
                List<InquiryElement> list = new List<InquiryElement>();
                MobileParty[] array = Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties.Keys.ToArray();
                for (int i = 0; i < array.Length; i++)
                {
                    MobileParty mobileParty = array[i];
                    Settlement settlement = SettlementHelper.FindNearestSettlement((Settlement x) => !x.IsHideout, mobileParty);
                    if (settlement.OwnerClan != null && settlement.OwnerClan.Kingdom != null && (Kingdom) settlement.OwnerClan.Kingdom == king)
                    {
                    
                  Hero leader = mobileParty.LeaderHero;
                     
                 Homesteads.Models.Homestead ho;
                 Homesteads.HomesteadBehavior.Instance.HomesteadMobileParties.TryGetValue(mobileParty, out ho);
                 int tier = ho.Tier;
                
                int amount = mobileParty.MemberRoster.TotalHealthyCount;
                // The label joins the leader, the tier and a party icon followed by the healthy
                // troop count. The leader's character code supplies the portrait.
                list.Add(new InquiryElement(mobileParty, leader+"    Tier: "+tier+"    <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> "+amount, new ImageIdentifier(CampaignUIHelper.GetCharacterCode(leader.CharacterObject, true)), true, ""));
                    }
                }
               
                string titleText = new TextObject("{=Fov123x19}Homesteads").ToString();
                string text = new TextObject("{=Fov129x056}Each homestead will grant a bonus to your scheme network (greatly increasing with the tier).{newline}The closest settlement will determine the kingdom where the bonus applies.").ToString();
                // Minimum and maximum selection are both 1. No affirmative or negative action is
                // passed to the inquiry.
                MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText, text, list, true, 1, 1, null, null, null, null, "", false), false, false);
            }
        }
    }
        
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
