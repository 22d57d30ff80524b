using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Fourberie.Tests
{
    // What several test classes do alike; they take it in with `using static Fourberie.Tests.Play;`.
    internal static class Play
    {
        public static void Run(Host host, params string[] commands)
        {
            foreach (string command in commands)
            {
                host.Execute(command);
            }
        }

        // The base a won gang trial gives (weeks of play away), as MovInChk sets it, six days
        // ago: its hangout and warehouse are ready.
        public static void MakeVeteraTheBase()
        {
            FourberieBehavior._territoryList.Add("town_vetera");
            FourberieBehavior._crimebase = Settlement.Find("town_vetera");
            FourberieBehavior._crimeValue[500] = 1;
            FourberieBehavior._campaignTimeDictio[500] = CampaignTime.DaysFromNow(-6);
            FourberieBehavior._crimebprty = FourberieBehavior.CreateVirtualParty("fb_crimebase_party", new TextObject("{=FoSafHou23}Your lads"));
        }

        public static Hero Find(string heroId) => Hero.AllAliveHeroes.First(h => h.StringId == heroId);

        // The index of the first agent of the character in the current mission.
        public static int AgentOf(string characterId) => Mission.Current.Agents.First(a => a.Character.StringId == characterId).Index;
    }
}
