// Stand-in for the game host: only what this project calls.
namespace TaleWorlds.CampaignSystem.GameState
{
    // The state the host is in while the player is on the campaign map.
    public class MapState : TaleWorlds.Core.GameState
    {
    }
}
