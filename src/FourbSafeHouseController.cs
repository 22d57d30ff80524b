/*
 * Mission logic for safe house and related missions, driven by shared state in FourberieBehavior
 * and FourbSafeHouseBehavior. At start, when a safe house exists, it renames the current culture's
 * beggar agents to "Slave" by writing each agent's private _name field through reflection. Outside
 * battle mode, each tick places a statue once at coordinates chosen by the relic type under key
 * 557 and by _biomeMission. It then grants the brand item when the player reaches the statue and
 * sets key 557 to 10 so this stops. In battle mode it referees a duel stored under keys 551 and
 * 552, ending it on leaving the zone, a win or a loss.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Engine;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public class FourbSafeHouseController : MissionLogic
    {
        /// <summary>
        /// Static selector for the relic coordinates; only 0, 1 and 2 have positions, and any other
        /// value leaves the relic unplaced because vectorRelic stays zero.
        /// </summary>
        public static int _biomeMission;

        public override void OnRemoveBehavior()
        {
            // Exceptions from clearing the safe house characters are swallowed, so
            // base.OnRemoveBehavior still runs even if that cleanup fails.
            try
            {
                if (FourbSafeHouseBehavior._safehouse != null)
                {
                    FourbSafeHouseBehavior._safehouse.RemoveAllCharacters();
                }
            }
            catch { }
            base.OnRemoveBehavior();
        }
        /// <summary>
        /// Runs once after the mission's agents exist. It needs both a safe house and a current
        /// settlement with a culture, because slaves are spawned as that culture's beggars.
        /// </summary>
        public override void AfterStart()
        {
            if (FourbSafeHouseBehavior._safehouse != null)
            {
                if (Settlement.CurrentSettlement != null)
                {
                    CultureObject culture = Settlement.CurrentSettlement.Culture;
                    if (culture != null)
                    {
                        // One TextObject is shared by every renamed agent.
                        TextObject textObject = new TextObject("{=Fov129x052}Slave", null);
                        foreach (Agent agent in Mission.Current.Agents)
                        {
                            if (agent != null)
                            {
                                if (agent.IsHuman && !agent.IsHero)
                                {
                                    if (agent.Character != null)
                                    {
                                        CharacterObject character = (CharacterObject)agent.Character;
                                        if (character != null)
                                        {
                                            // Only the culture's Beggar and FemaleBeggar
                                            // characters are matched, which are what
                                            // FourbSafeHouseSpawner.CreateSlave spawns.
                                            if (character == culture.Beggar || character == culture.FemaleBeggar)
                                            {
                                                System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
                                                // The name is written through reflection on the
                                                // field "_name" of the agent's runtime type, with
                                                // every binding flag set so a private instance field
                                                // is found.
                                                System.Reflection.FieldInfo TaskInfo = agent.GetType().GetField("_name", bindingFlags);
                                                TaskInfo.SetValue(agent, textObject);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            // The non-battle branch handles the relic search and the battle branch handles the
            // duel; each tick runs only one of them.
            if (Mission.Current.Mode != MissionMode.Battle)
            {
                // Key 557 holds the relic type. Values below 10 mean the relic is still to be
                // found, and 10 marks it taken, which is set below and turns this branch off.
                if (FourberieBehavior._crimeValue.TryGetValue(557,out int typeRelic) && typeRelic < 10)
                {
                    // Placement is attempted once per controller instance. _placeRelic is cleared
                    // even when no coordinates matched, so an unknown type or biome is not retried
                    // every tick.
                    if (_placeRelic == true) 
                    {
                        Vec2 dor = Vec2.Zero;
                        Vec3 vectorRelic = Vec3.Zero;
                        // Types 1 to 4 and 5 to 8 share coordinates in pairs (1 with 5, 2 with 6
                        // and so on). For example, type 6 with _biomeMission 1 gives (414.85, 465)
                        // at height 3.
                        if (typeRelic == 1 || typeRelic == 5)
                        {
                            if(_biomeMission == 0) 
                            {
                                dor = new Vec2(454.66f, 237.48f);
                                vectorRelic = dor.ToVec3(40.73f);
                            }
                            else if (_biomeMission == 1)
                            {
                                dor = new Vec2(325.37f, 136.47f);
                                vectorRelic = dor.ToVec3(-0.69f);
                            }
                            else if (_biomeMission == 2)
                            {
                                dor = new Vec2(477.786f, 927.620f);
                                vectorRelic = dor.ToVec3(3.670f);
                            }
                        }
                        if (typeRelic == 2 || typeRelic == 6)
                        {
                            if (_biomeMission == 0)
                            {
                                dor = new Vec2(556.67f, 359.82f);
                                vectorRelic = dor.ToVec3(32.75f);
                            }
                            else if (_biomeMission == 1)
                            {
                                dor = new Vec2(414.85f, 465f);
                                vectorRelic = dor.ToVec3(3f);
                            }
                            else if (_biomeMission == 2)
                            {
                                dor = new Vec2(443.001f, 614.297f);
                                vectorRelic = dor.ToVec3(41.39f);
                            }
                        }
                        if (typeRelic == 3 || typeRelic == 7)
                        {
                            if (_biomeMission == 0)
                            {
                                dor = new Vec2(495.78f, 463.15f);
                                vectorRelic = dor.ToVec3(27.31f);
                            }
                            else if (_biomeMission == 1)
                            {
                                dor = new Vec2(383, 191.91f);
                                vectorRelic = dor.ToVec3(10.39f);
                            }
                            else if (_biomeMission == 2)
                            {
                                dor = new Vec2(412.442f, 330.748f);
                                vectorRelic = dor.ToVec3(-3.600f);
                            }
                        }
                        if (typeRelic == 4 || typeRelic == 8)
                        {
                            if (_biomeMission == 0)
                            {
                                dor = new Vec2(442f, 434.3f);
                                vectorRelic = dor.ToVec3(30.6f);
                            }
                            else if (_biomeMission == 1)
                            {
                                dor = new Vec2(303.86f, 326.66f);
                                vectorRelic = dor.ToVec3(12.76f);
                            }
                            else if (_biomeMission == 2)
                            {
                                dor = new Vec2(501.526f, 594.727f);
                                vectorRelic = dor.ToVec3(26.430f);
                            }
                        }
                        // A zero vector means no type and biome pair matched. Nothing is spawned
                        // then, and _positionInfo keeps its Vec3.Invalid start value.
                        if (vectorRelic.IsNonZero)
                        {
                            _positionInfo = vectorRelic;
                            MatrixFrame identity = MatrixFrame.Identity;
                            // The statue prefab is created with an identity frame and then moved
                            // to the chosen point.
                            GameEntity gameEntity = GameEntity.Instantiate(Mission.Current.Scene, "bd_battania_statue_b", identity);
                            gameEntity.SetLocalPosition(vectorRelic);
                        }
                        _placeRelic = false;
                    }
                    // The player collects the relic by standing within 1 unit of it. This is
                    // checked every tick until key 557 becomes 10.
                    if ((Agent.Main.Position - _positionInfo).Length < 1f)
                    {
                        // The key is removed before Add, because Dictionary.Add throws when the
                        // key is already present.
                        FourberieBehavior._crimeValue.Remove(557);
                        FourberieBehavior._crimeValue.Add(557, 10);
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=Fov123x82}Bulla's brand").ToString(), new TextObject("{=Fov123x83}As you approach what appears to be a single stone, the complexity of its shape comes into view: an old bust, carved in the likeness of an infamous villain. The letters BULLA FELIX are engraved under its base.").ToString(), true, false, new TextObject("{=Fov123x85}Interesting...").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x84}Bulla's Brand was added to your inventory.").ToString(), Colors.Green));
                        // The item is looked up by id in the object manager and one unit is added
                        // to the main party's inventory.
                        MobileParty.MainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("fb_bulla_brand"), 1);
                    }
                }
            }
            else if(Mission.Current.Mode == MissionMode.Battle)
            {
                // Key 551 is the score the player must reach and key 552 the duel radius around
                // FourberieBehavior._fightPosition. If 552 is missing, TryGetValue yields 0, so
                // the first check is always true and the duel ends on the first tick.
                if (FourberieBehavior._crimeValue.TryGetValue(551, out int compatence))
                {
                    FourberieBehavior._crimeValue.TryGetValue(552, out int duelweapon);
                    // The checks run in order: leaving the zone, then a win, then a loss. A tick
                    // that meets both the win and loss conditions therefore counts as a win.
                    if ((Agent.Main.Position - FourberieBehavior._fightPosition).Length >= duelweapon)
                    {
                        MBInformationManager.AddQuickInformation(new TextObject("{=Fov12xx53}You left the duel zone."));
                        if (FourberieBehavior._asstarget.IsHero) 
                        { 
                            // Only a hero opponent gets its health restored; for any duel end, the
                            // player's health is reset to full.
                            FourberieBehavior._asstarget.Health = FourberieBehavior._asstarget.BaseHealthLimit;
                        }
                        Agent.Main.Health = Agent.Main.BaseHealthLimit;
                        FourberieBehavior._crimeValue.Remove(551);
                        FourberieBehavior._crimeValue.Remove(552);
                        FourberieBehavior._stringHeroDico.Remove("compaDuel");
                        // Only this exit clears the campaign time stored under 551; the win and
                        // loss exits keep it.
                        FourberieBehavior._campaignTimeDictio.Remove(551);
                        FourbMissionController.EndFight();
                    }
                    else if (FourbSafeHouseMissionView._playerScore >= compatence)
                    {
                        MBInformationManager.AddQuickInformation(new TextObject("{=Fov12xx54}Well done, you won the duel!"));
                        if (FourberieBehavior._asstarget.IsHero)
                        {
                            FourberieBehavior._stringHeroDico.TryGetValue("compaDuel", out Hero duelist);
                            FourbSafeHouseBehavior.GainRelationCompa(duelist);
                            // Tiers from the target score: 300 or more gives a multiplier of 6,
                            // 200 to 299 gives 4, and lower gives 2. For example, a target of 250
                            // gives the duelist four times the party training XP reward.
                            int dilutionXp = compatence >= 300 ? 6 : compatence >= 200 ? 4 : 2;
                            int weaponXp = Campaign.Current.Models.PartyTrainingModel.GetXpReward(Hero.MainHero.CharacterObject);
                            // The weapon skill comes from the first usage of the duelist's default
                            // weapon, and the duelist gains the same XP in Athletics.
                            ItemObject woodenSword = Helpers.CharacterHelper.GetDefaultWeapon(duelist.CharacterObject);
                            SkillObject woodenSwordObject = Campaign.Current.Models.CombatXpModel.GetSkillForWeapon(woodenSword.GetWeaponWithUsageIndex(0), false);
                            duelist.AddSkillXp(woodenSwordObject, (float)weaponXp * dilutionXp);
                            duelist.AddSkillXp(DefaultSkills.Athletics, (float)weaponXp * dilutionXp);
                            FourberieBehavior._asstarget.Health = FourberieBehavior._asstarget.BaseHealthLimit;
                        }
                        else 
                        {
                            // Against a non-hero opponent, a win trains assassins instead: 3 for a
                            // target of 300 or more, 2 for 200 to 299, and 1 below. A target of
                            // 150 adds one.
                            int assassinRecruit = compatence >= 300 ? 3 : compatence >= 200 ? 2 : 1;
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx55}+{QTY} assassin(s) trained.").SetTextVariable("QTY", assassinRecruit).ToString(), Colors.Green));
                            // TryGetValue leaves 0 when key 320 is missing, so the first win
                            // creates the count.
                            FourberieBehavior._crimeValue.TryGetValue(320, out int crimeassa);
                            FourberieBehavior._crimeValue[320] = crimeassa + assassinRecruit;
                        }
                        Agent.Main.Health = Agent.Main.BaseHealthLimit;
                        FourberieBehavior._crimeValue.Remove(551);
                        FourberieBehavior._crimeValue.Remove(552);
                        FourberieBehavior._stringHeroDico.Remove("compaDuel");
                        FourbMissionController.EndFight();
                    }
                    else if (FourbSafeHouseMissionView._oppoScore > 100)
                    {
                        MBInformationManager.AddQuickInformation(new TextObject("{=Fov12xx56}You lost the duel..."));
                        if (FourberieBehavior._asstarget.IsHero)
                        {
                            FourberieBehavior._asstarget.Health = FourberieBehavior._asstarget.BaseHealthLimit;
                        }
                        Agent.Main.Health = Agent.Main.BaseHealthLimit;
                        FourberieBehavior._crimeValue.Remove(551);
                        FourberieBehavior._crimeValue.Remove(552);
                        FourberieBehavior._stringHeroDico.Remove("compaDuel");
                        FourbMissionController.EndFight();
                    }
                }

            }
        }
        /// <summary>
        /// True until the first relic placement attempt in this mission.
        /// </summary>
        private bool _placeRelic = true;
        /// <summary>
        /// The position of the placed relic, compared against the main agent's position each tick.
        /// </summary>
        private Vec3 _positionInfo = Vec3.Invalid;
    }
}
