using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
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

        public static Hero Find(string heroId) => Hero.AllAliveHeroes.First(h => h.StringId == heroId);

        // The index of the first agent of the character in the current mission.
        public static int AgentOf(string characterId) => Mission.Current.Agents.First(a => a.Character.StringId == characterId).Index;
    }
}
