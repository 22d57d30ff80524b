// Stand-in for the game host: only what this project calls.
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.ViewModelCollection
{
    public static class CampaignUIHelper
    {
        public static CharacterCode GetCharacterCode(CharacterObject character, bool useCivilian = false)
        {
            return CharacterCode.CreateFrom(character);
        }
    }
}
