// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Launcher
{
    // Acting in the open mission: agents, ticks, hits, keys and leaving.
    public sealed partial class Host
    {
        private const float DefaultMissionDt = 0.1f;

        private static string MissionTitle()
        {
            Mission mission = Mission.Current;
            string location = CampaignMission.Current?.Location?.StringId;
            return mission.SceneName + (location != null ? " at " + location : "") + ", " + mission.Agents.Count + " agents, mode " + mission.Mode;
        }

        private static Mission RequireMission()
        {
            if (Mission.Current == null)
            {
                throw Usage("No mission is open.");
            }
            return Mission.Current;
        }

        private static Agent RequireAgent(Mission mission, string word)
        {
            if (!int.TryParse(word.TrimStart('#'), out int index) || mission.FindAgentWithIndex(index) == null)
            {
                throw Usage("No agent " + word + " (type agents).");
            }
            return mission.FindAgentWithIndex(index);
        }

        private static string AgentText(Agent agent)
        {
            CharacterObject character = agent.Character as CharacterObject;
            string id = character?.HeroObject?.StringId ?? agent.Character?.StringId;
            Alley alley = agent.GetComponent<CampaignAgentComponent>()?.AgentNavigator?.MemberOfAlley;
            return "#" + agent.Index + " " + agent.Name + " (" + id + ") " + (agent.Team == null ? "no team" : agent.Team.Side.ToString()) + (agent.Team?.IsPlayerTeam == true ? "/player" : "")
                + ", hp " + agent.Health.ToString("0") + "/" + agent.HealthLimit.ToString("0") + ", " + agent.State + (agent.IsMainAgent ? ", MAIN" : "") + ", at " + agent.Position
                + (alley != null ? ", alley " + alley.Name + " of " + (alley.Owner?.StringId ?? "nobody") : "");
        }

        private string Agents(string[] args)
        {
            Mission mission = RequireMission();
            List<Agent> agents = args.Length > 0 && args[0] == "all" ? mission.AllAgents : mission.Agents;
            StringBuilder text = new StringBuilder("Mission " + MissionTitle() + ", time " + mission.CurrentTime.ToString("0.0") + " s.\n");
            foreach (Agent agent in agents)
            {
                text.AppendLine("  " + AgentText(agent));
            }
            return text.ToString();
        }

        // One frame in a mission: the application tick, then the mission's.
        private void MissionFrame(float dt)
        {
            try
            {
                ApplicationTick(dt);
                Mission.Current?.Tick(dt);
            }
            finally
            {
                Input.EndTick();
            }
        }

        private string Tick(string[] args)
        {
            RequireMission();
            float dt = DefaultMissionDt;
            int count = 1;
            if ((args.Length > 0 && !float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out dt)) || (args.Length > 1 && !int.TryParse(args[1], out count)) || dt <= 0f || count < 1)
            {
                throw Usage("usage: tick [dt] [count]");
            }
            int done = 0;
            while (done < count && Mission.Current != null)
            {
                MissionFrame(dt);
                done++;
            }
            return "Ticked " + done + " x " + dt.ToString(CultureInfo.InvariantCulture) + " s.";
        }

        private string Hit(string[] args)
        {
            Mission mission = RequireMission();
            if (args.Length < 2 || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float damage))
            {
                throw Usage("usage: hit <agent#> <damage> [attacker#] [head|abdomen] [cut|pierce|blunt]");
            }
            Agent victim = RequireAgent(mission, args[0]);
            if (!victim.IsActive())
            {
                return victim.Name + " is already down: " + AgentText(victim);
            }
            Agent attacker = victim.IsMainAgent ? null : mission.MainAgent;
            BoneBodyPartType bodyPart = BoneBodyPartType.None;
            DamageTypes damageType = DamageTypes.Blunt;
            foreach (string word in args.Skip(2))
            {
                if (char.IsDigit(word.TrimStart('#').FirstOrDefault()))
                {
                    attacker = RequireAgent(mission, word);
                }
                else if (Enum.TryParse(word, true, out BoneBodyPartType part))
                {
                    bodyPart = part;
                }
                else if (Enum.TryParse(word, true, out DamageTypes type))
                {
                    damageType = type;
                }
                else
                {
                    throw Usage("usage: hit <agent#> <damage> [attacker#] [head|abdomen] [cut|pierce|blunt]");
                }
            }
            Blow blow = mission.HitAgent(victim, attacker, damage, bodyPart, damageType);
            return (attacker != null ? attacker.Name : "Something") + " hits " + victim.Name + " for " + blow.InflictedDamage + (blow.IsKnockedDown ? ", knocked down" : "") + ": " + AgentText(victim);
        }

        private string Kill(string[] args)
        {
            Mission mission = RequireMission();
            if (args.Length != 1)
            {
                throw Usage("usage: kill <agent#>");
            }
            Agent victim = RequireAgent(mission, args[0]);
            Agent attacker = victim.IsMainAgent ? null : mission.MainAgent;
            victim.Die(new Blow(attacker != null ? attacker.Index : -1));
            return victim.Name + " dies: " + AgentText(victim);
        }

        private string GoTo(string[] args)
        {
            Mission mission = RequireMission();
            float[] xyz = new float[3];
            if (args.Length < 2 || args.Length > 3 || args.Where((a, i) => !float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i])).Any() || mission.MainAgent == null)
            {
                throw Usage("usage: goto <x> <y> [z]");
            }
            mission.MainAgent.TeleportToPosition(new Vec3(xyz[0], xyz[1], xyz[2]));
            return "You walk there. " + AgentText(mission.MainAgent);
        }

        // The player walks up to an agent: behind it, out of its sight, or in front of it, facing it;
        // or up to a named object of the scene (a throne), looking at it.
        private string Approach(string[] args)
        {
            Mission mission = RequireMission();
            if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && args[1] != "front" && args[1] != "behind"))
            {
                throw Usage("usage: approach <agent#|object> [behind|front]");
            }
            var thing = int.TryParse(args[0].TrimStart('#'), out _) ? null : mission.Scene.Entities.FirstOrDefault(e => e.Name == args[0] && e.IsVisible);
            if (thing != null && mission.MainAgent != null)
            {
                Vec3 facing = thing.GetGlobalFrame().rotation.f;
                mission.MainAgent.TeleportToPosition(thing.GlobalPosition - facing * 2f);
                mission.MainAgent.LookDirection = facing;
                return "You walk up to the " + thing.Name + ". " + AgentText(mission.MainAgent);
            }
            Agent target = RequireAgent(mission, args[0]);
            Agent main = mission.MainAgent;
            if (main == null || target == main)
            {
                return "You cannot approach that.";
            }
            bool front = args.Length == 2 && args[1] == "front";
            main.TeleportToPosition(target.Position + target.LookDirection * (front ? 1f : -1f));
            main.LookDirection = target.LookDirection * (front ? -1f : 1f);
            return "You walk up to " + target.Name + (front ? ", face to face." : ", from behind.") + " " + AgentText(main);
        }

        private string MissionKeys(string[] args)
        {
            RequireMission();
            List<InputKey> keys = ParseKeys(args, "mkeys");
            Input.PressKeys(keys);
            MissionFrame(DefaultMissionDt);
            return "Pressed " + string.Join("+", keys) + " for one mission tick.";
        }

        // Into a location of the settlement (from its menu), or through a door from a mission.
        private string Walk(string[] args)
        {
            string locationId = args.Length > 0 ? args[0] : "center";
            TextObject disabledText;
            if (Mission.Current != null)
            {
                CampaignMissionLogic logic = Mission.Current.GetMissionBehavior<CampaignMissionLogic>();
                if (logic == null || !logic.GoToLocation(locationId, out disabledText))
                {
                    return "You cannot go to " + locationId + " from here.";
                }
                return "You walk to " + locationId + ".";
            }
            Settlement settlement = Settlement.CurrentSettlement;
            Location location = settlement?.LocationComplex?.GetLocationWithId(locationId);
            if (location == null || PlayerEncounter.LocationEncounter == null)
            {
                return "There is no " + locationId + " to walk to here.";
            }
            if (!Campaign.Models.SettlementAccessModel.CanMainHeroAccessLocation(settlement, locationId, out bool disableOption, out disabledText))
            {
                return "You cannot enter " + locationId + (disabledText == null || disabledText.IsEmpty() ? "." : ": " + disabledText);
            }
            PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(location);
            return "You walk to " + locationId + ".";
        }

        private string LeaveMission(string[] args)
        {
            Mission mission = RequireMission();
            if (!mission.CanPlayerLeave(out InquiryData inquiry))
            {
                if (inquiry != null)
                {
                    InformationManager.ShowInquiry(inquiry);
                }
                return "You cannot leave yet.";
            }
            mission.EndMission();
            return "You leave the mission.";
        }
    }
}
