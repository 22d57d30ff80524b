// Stand-in for the game host: only what this project calls.
namespace TaleWorlds.CampaignSystem.Overlay
{
    public static class GameOverlays
    {
        public enum MenuOverlayType
        {
            None,
            SettlementWithParties,
            SettlementWithBoth
        }
    }
}
