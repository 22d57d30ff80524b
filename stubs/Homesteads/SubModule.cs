// Stand-in for the Homesteads module: only what this project calls.
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Homesteads
{
    /// <summary>
    /// The module's entry, named by its SubModule.xml: it adds the homestead behaviour to a
    /// campaign.
    /// </summary>
    public class SubModule : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            if (game.GameType is Campaign)
            {
                ((CampaignGameStarter)gameStarterObject).AddBehavior(new HomesteadBehavior());
            }
        }
    }
}
