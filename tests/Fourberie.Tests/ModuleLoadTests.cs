/*
 * Checks what the module reads from its folder at load: the key bindings in Settings.Instance and
 * the recruit list. The list is cleared before it is filled, so an earlier fill cannot push the
 * count past 4.
 */
using System.Linq;
using Fourberie;
using TaleWorlds.InputSystem;
using Xunit;

namespace Fourberie.Tests
{
    public class ModuleLoadTests
    {
        [Fact]
        public void LoadReadsSettingsAndRecruitListFromTheModuleFolder()
        {
            ListHelper._troopList.Clear();
            ListHelper.PopulateTroopList();

            Assert.Equal(InputKey.B, Settings.Instance.BaseMenuButton);
            Assert.Equal(InputKey.LeftControl, Settings.Instance.HordeMenuHoldButton);
            Assert.False(Settings.Instance.TacticsMenuOneButton);
            Assert.Contains(ListHelper._troopList, t => t.Item1 == "empire" && t.Item2 == "minor_faction_empire_tier_1");
            Assert.Equal(4, ListHelper._troopList.Count);
        }
    }
}
