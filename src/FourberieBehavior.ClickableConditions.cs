/*
 * Checks that decide whether a choice can be clicked and supply the explanation text shown with
 * it; two of them always allow the choice and only give a fixed text.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Refused while the player owns any alley in the current settlement; otherwise the text
        /// names the current one-to-one conversation hero, so it needs an active conversation.
        /// </summary>
        private static bool TakeOverTownClickableCondition(out TextObject explanation)
        {
            if (Settlement.CurrentSettlement.Alleys.Any(x => x.Owner != null && x.Owner == Hero.MainHero))
            {
                explanation = new TextObject("{=Fov12xx14}Not available while you control an alley in this town.");
                return false;
            }
            Hero h = Hero.OneToOneConversationHero;
            explanation = new TextObject("{=Fov12xx15}{GANGL} will become your new goodfella and manage this town for you.").SetTextVariable("GANGL", h.Name);
            return true;
        }

        private static bool LeaveTownResetClickableCondition(out TextObject explanation)
        {
            explanation = new TextObject("{=Fov12xx17}Leaving the town before completion will reset this task.");
            return true;
        }

        private static bool RelentlessPressureClickableCondition(out TextObject explanation)
        {
            explanation = new TextObject("{=Fov123x66}Relentless pressure");
            return true;
        }
    }
}
