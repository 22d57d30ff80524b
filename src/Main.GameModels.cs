using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public partial class Main : MBSubModuleBase
    {
        /// <summary>
        /// The model of type T that the starter holds now: the last one added, which is the one
        /// in force. A model added after this call is not seen, so the order of the AddModel calls
        /// decides what each wrapper wraps. Null when none of that type was added.
        /// </summary>
        private static T GetGameModel<T>(CampaignGameStarter campaignGameStarter)
        {
            return campaignGameStarter.Models.OfType<T>().LastOrDefault();
        }
    }
}
