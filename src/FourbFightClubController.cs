/*
 * Runs one pit-fight mission in a town arena, from dressing and arming the fighters through
 * scoring KOs to paying out and leaving. The first mission tick sets up the fight once: it equips
 * the player, spawns opponents and allies at tagged spawn points, and shows a start popup whose
 * confirm callback raises _startFight. The next tick reads that flag to arm and alarm the
 * fighters. The flag is then cleared. OnAgentHit and OnAgentRemoved turn hits and KOs into fame,
 * crowd sounds, new rounds or a defeat popup. A win sets _fightWonCheck, and pressing Tab then
 * pays out and ends the mission. Shared state goes through static lists and flags and through
 * FourberieBehavior's dictionaries, which OnRemoveBehavior resets or cleans up.
 */
using SandBox.Conversation;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Settlement = TaleWorlds.CampaignSystem.Settlements.Settlement;
using TaleWorlds.InputSystem;

namespace Fourberie
{
    public partial class FourbFightClubController : MissionLogic
    {
        /// <summary>
        /// Opponent agent in a gang trial: the trial leader's agent, found after setup and alarmed
        /// when the fight starts.
        /// </summary>
        private Agent _agentOppo;
        /// <summary>
        /// Agent of _patronChara in a patron trial, used to open a conversation instead of the
        /// start popup.
        /// </summary>
        private Agent _agentSpecial;
        /// <summary>
        /// Shared timer, created when a fight start is confirmed and reset on cheers and KOs. It
        /// spaces crowd voices at least ten seconds apart in OnAgentHit, and TempoPopup reads it to
        /// hold popup confirm buttons for one second.
        /// </summary>
        public static BasicMissionTimer _basicCheerTimer;
        /// <summary>
        /// Scene entity tagged "arena_sound"; its position is where the arena cheer one-shots play.
        /// </summary>
        private GameEntity _arenaSoundEntity;
        /// <summary>
        /// Seated non-hero humans near the player at setup, picked at random as the source of crowd
        /// voice lines.
        /// </summary>
        private List<Agent> _missionSpectatorAgents = new List<Agent>();
        /// <summary>
        /// Opponents in a team fight (types 3 and 5). They are outlined red while Left Alt is held,
        /// and once none is active, the player has won.
        /// </summary>
        private List<Agent> _enemyFighters = new List<Agent>();
        /// <summary>
        /// Every agent whose character id contains "fb_fighter" in a team fight. When the fight is
        /// won, the active ones cheer. It is static, so OnRemoveBehavior must clear it.
        /// </summary>
        public static List<Agent> _fighterList = new List<Agent>();
        /// <summary>
        /// Companion characters queued as allies. SpawnNewFriend takes them front first and removes
        /// each one it uses.
        /// </summary>
        public static List<CharacterObject> _agentChara = new List<CharacterObject>();
        /// <summary>
        /// Heroes whose relation with the player may rise after a team-fight win; see the roll in
        /// the Tab handler.
        /// </summary>
        public static List<Hero> _agentHero = new List<Hero>();
        /// <summary>
        /// Fight modes read by the static helpers below. Training pays less and records no career
        /// stats. A gang trial changes the outfits, weapons, rewards and defeat menu. A patron
        /// trial hands the start over to a conversation.
        /// </summary>
        public static bool _isTraining = false;
        public static bool _isGangTrial = false;
        public static bool _isPatronTrial = false;
        /// <summary>
        /// Character of the patron in a patron trial. When it is null, the normal start popup is
        /// shown instead.
        /// </summary>
        public static CharacterObject _patronChara = null;
        /// <summary>
        /// True until the first tick has run setup. OnAgentRemoved also returns early while it is
        /// set.
        /// </summary>
        private bool _missionTobePrepared = true;
        /// <summary>
        /// One-shot signal: when set, the next tick arms and alarms the fighters, then clears it.
        /// </summary>
        public static bool _startFight;
        /// <summary>
        /// Set when the player has won. Tab is only acted on while it is true, and it is cleared at
        /// once so payout runs once.
        /// </summary>
        private bool _fightWonCheck = false;
        /// <summary>
        /// Current round in types 1 and 4. It also sets the tier of each new opponent and scales
        /// rewards.
        /// </summary>
        private int _round;
        /// <summary>
        /// Fight type read from _crimeValue key 900. Type 1 is one duel and type 4 is four rounds
        /// in a row. Type 3 is a three-a-side brawl and type 5 is five-a-side. Any other value
        /// skips both setup branches.
        /// </summary>
        private int _fightType;
        /// <summary>
        /// Fight type of the patron trial, read from key 951. It decides which win handler gives
        /// the settlement owner the patron role.
        /// </summary>
        private int _fightTypeTrialPatron = 0;
        /// <summary>
        /// KOs the player scored in a team fight. It sets the gold and fame at the end.
        /// </summary>
        private int _KoPoints;

        /// <summary>
        /// Runs before the first tick. It switches to battle mode, stops campaign music, reads the
        /// fight types and saves the player's hit points so they can be restored on removal.
        /// </summary>
        public override void AfterStart()
        {
            base.AfterStart();

            Mission.Current.SetMissionMode(MissionMode.Battle, true);
            MBMusicManager.Current.DeactivateCampaignMode();
            MBMusicManager.Current.OnCampaignMusicHandlerFinalize();

            // If the scene has no entity with this tag, every cheer that reads its position would
            // have no source.
            _arenaSoundEntity = base.Mission.Scene.FindEntityWithTag("arena_sound");

            // TryGetValue leaves 0 when the key is missing. Type 0 matches no branch in setup or
            // in the handlers.
            FourberieBehavior._crimeValue.TryGetValue(900, out _fightType);
            FourberieBehavior._crimeValue.TryGetValue(951, out _fightTypeTrialPatron);


            CharacterObject charaObj = Hero.MainHero.CharacterObject;
            //current health management
            FourbMissionController._agentHealthCounter.Remove(charaObj);
            // Remove before Add replaces any older entry for this character, so the value saved is
            // the hit points at mission start.
            FourbMissionController._agentHealthCounter.Add(charaObj, Hero.MainHero.HitPoints);

        }
        /// <summary>
        /// Tears down the mission state. It frees the pit's complex, drops keys 900 and 951 so the
        /// next fight must set them again, restores the saved hit points and clears every static
        /// list and flag. The static fields outlive this mission instance, so skipping this step
        /// would carry one fight's mode into the next.
        /// </summary>
        public override void OnRemoveBehavior()
        {
            FourbFightClubBehavior._pitFight.SetOwnerComplex(null);
            FourberieBehavior._crimeValue.Remove(900);
            FourberieBehavior._crimeValue.Remove(951);

            _enemyFighters.Clear();
            //Health reset
            if (!_isGangTrial)
            {
                CharacterObject charaObj = Hero.MainHero.CharacterObject;
                if (FourbMissionController._agentHealthCounter.TryGetValue(charaObj, out int currentHealth))
                {
                    Hero.MainHero.HitPoints = currentHealth;
                    FourbMissionController._agentHealthCounter.Remove(charaObj);
                }
            }

            _isTraining = false;
            _isGangTrial = false;
            _isPatronTrial = false;
            _fightWonCheck = false;
            _patronChara = null;

            // The companion queue, fighter list and relation heroes are static and would otherwise
            // pile up across fights.
            _agentChara.Clear();
            _fighterList.Clear();
            _agentHero.Clear();



            base.OnRemoveBehavior();
        }

        /// <summary>
        /// Each tick: the one-time setup, the fight start when _startFight is set, red outlines on
        /// enemies while Left Alt is held, and the payout when Tab is pressed after a win.
        /// </summary>
        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);

            // Setup block. It runs on the first tick only, because it ends by clearing
            // _missionTobePrepared.
            if (_missionTobePrepared)
            {
                _startFight = false;

               
                // Inventory and party screens stay closed so the pit outfit and weapon can't be
                // swapped.
                Mission.Current.IsInventoryAccessible = false;
                Mission.Current.IsPartyWindowAccessible = false;


                Settlement setCur = Settlement.CurrentSettlement;

                // The pit's protector hero, if stored. Several later lines read
                // heroProtector.IsHumanPlayerCharacter without a null check, so this setup relies
                // on the entry being present.
                FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out Hero heroProtector);
                

                // Crowd intensity starts at 0. OnAgentHit raises it to 35 or 65, and each removal
                // sets it to 15.
                SoundManager.SetGlobalParameter("ArenaIntensity", 0);

                // Spectators are seated non-hero humans within a track distance of 10 from the
                // player, picked once here.
                foreach (Agent agent in Mission.Current.Agents.Where((Agent x) => x.Character != null && x.IsHuman && x.GetTrackDistanceToMainAgent() <= 10f && !x.IsHero && x.IsSitting()))
                {
                    this._missionSpectatorAgents.Add(agent);
                }

                // Player tier comes from the pit fame stored under key 950. It gates cheers and
                // crowd intensity, and chooses the player's outfit.
                FourbFightClubBehavior._playerTier = FourbFightClubBehavior.PitFighterTier(950);

                FModelDamage._HandToHandBonusActive = true;

                // Active, friendly human heroes other than the player are gathered here and then
                // hidden at once, so the player's escort does not stand in the pit.
                List<Agent> list = new List<Agent>();
                foreach (Agent agent in Mission.Current.Agents)
                {
                    if (agent != null)
                    {
                        if (agent.Character != null)
                        {
                            if (agent.IsHuman)
                            {
                                if (agent.IsHero)
                                {
                                    if (agent.IsActive())
                                    {
                                        if (!agent.IsMainAgent)
                                        {
                                            if (agent.IsFriendOf(Agent.Main))
                                            {
                                                list.Add(agent);
                                            }
                                        }

                                    }
                                }

                            }

                        }

                    }
                }
                if (list.Any())
                {
                    foreach (Agent item in list)
                    {
                        item.FadeOut(hideInstantly: true, hideMount: true);
                    }
                }





                // Gang trial: the player wears the dummy fighter outfit. Weapon type 3 uses the
                // shield variant, which pairs with the axe AddWeaponAndWield gives in gang trials.
                if (_isGangTrial)
                {
                    string gangStrObj = "fb_fighter_dummy";
                    if (FourbFightClubBehavior._weaponType == 3)
                    {
                        gangStrObj = "fb_fighter_dummy_shield";
                    }
                    CharacterObject charaObj = MBObjectManager.Instance.GetObject<CharacterObject>(gangStrObj);
                    Agent.Main.UpdateSpawnEquipmentAndRefreshVisuals(charaObj.GetFirstEquipment(false));
                }
                else
                {
                    // The outfit id is "fb_fighter" + tier + "_" + culture. For example, tier 2
                    // and culture "vlandia" give "fb_fighter2_vlandia". If the player is the
                    // protector, the top tier 4 outfit is forced.
                    int tierCheck = FourbFightClubBehavior._playerTier;
                    if (heroProtector.IsHumanPlayerCharacter)
                    {
                        tierCheck = 4;
                    }
                    string str1 = "fb_fighter" + tierCheck + "_" + Hero.MainHero.Culture.StringId;
                    CharacterObject charaObject = MBObjectManager.Instance.GetObject<CharacterObject>(str1);

                    // If the player's culture has no outfit of this tier, the "_empire" outfit of
                    // the same tier is used instead.
                    if (charaObject == null)
                    {
                        str1 = "fb_fighter" + tierCheck + "_empire";
                        charaObject = MBObjectManager.Instance.GetObject<CharacterObject>(str1);
                    }

                    Agent.Main.UpdateSpawnEquipmentAndRefreshVisuals(charaObject.GetFirstEquipment(false));
                }


                // Spawn tags are "fb_fighter_<side>_<n>". By default the player's side is "b" and
                // opponents spawn at "a". _isPlayerSideA swaps them.
                string sideA = "b";
                string sideB = "a";
                string oppoCulture = setCur.Culture.StringId;
                string friendCulture = setCur.Culture.StringId;
                if (FourbFightClubBehavior._isPlayerSideA)
                {
                    sideA = "a";
                    sideB = "b";
                }

                

                // Outside training, allies take the protector's home culture. Opponents take the
                // guest's home culture, unless the guest is the protector, in which case they use
                // the settlement's culture.
                if (!_isTraining)
                {
                    if (heroProtector != null)
                    {
                        friendCulture = heroProtector.HomeSettlement.Culture.StringId;
                    }

                    if (FourberieBehavior._stringHeroDico.TryGetValue("pitGuest", out Hero heroGuest) && heroGuest != null)
                    {

                        oppoCulture = heroGuest.HomeSettlement.Culture.StringId;
                        if (heroGuest == heroProtector)
                        {
                            oppoCulture = setCur.Culture.StringId;
                        }
                    }
                }

                // Duel modes. Type 1 is a single duel at the player's tier. Type 4 starts a
                // four-round run at round 1 with a tier-1 opponent.
                if (_fightType == 1 || _fightType == 4)
                {
                    _round = 1;
                    string fightTextObj = new TextObject("{=Fov123x198}Round {VAL}").SetTextVariable("VAL", _round).ToString();


                    // The player is armed here. The opponent is armed only when the fight starts,
                    // in the _startFight block.
                    AddWeaponAndWield(Agent.Main);


                    if (_fightType == 1)
                    {
                        SpawnNewOppo(oppoCulture, FourbFightClubBehavior._playerTier, ("fb_fighter_" + sideB + "_1"), LocationCharacter.CharacterRelations.Enemy);

                        if (_isGangTrial)
                        {
                            fightTextObj = new TextObject("{=FoGaTr01}Gang trial").ToString();

                            // In a gang trial the opponent is the agent of the "trialGl" hero,
                            // found by character. This line expects that entry to be present. The
                            // tier opponent spawned just above is still in the pit.
                            FourberieBehavior._stringHeroDico.TryGetValue("trialGl", out Hero trialGl);

                            CharacterObject charaObject = trialGl.CharacterObject;
                            Agent trialGlAgent = Mission.Current.Agents.FirstOrDefault((Agent x) => x.Character != null && x.IsHuman && x.Character == charaObject);
                            if (trialGlAgent != null)
                            {
                                string gangStrObj = "fb_fighter_dummy";
                                // With weapon type 3 the leader gets the shield outfit and no
                                // extra weapon. Otherwise the leader gets the dummy outfit and the
                                // weapon mapped to the weapon type.
                                if (FourbFightClubBehavior._weaponType == 3)
                                {
                                    gangStrObj = "fb_fighter_dummy_shield";
                                    CharacterObject charaObj = MBObjectManager.Instance.GetObject<CharacterObject>(gangStrObj);
                                    trialGlAgent.UpdateSpawnEquipmentAndRefreshVisuals(charaObj.GetFirstEquipment(false));
                                }
                                else
                                {
                                    CharacterObject charaObj = MBObjectManager.Instance.GetObject<CharacterObject>(gangStrObj);
                                    trialGlAgent.UpdateSpawnEquipmentAndRefreshVisuals(charaObj.GetFirstEquipment(false));
                                    AddWeaponAndWield(trialGlAgent);
                                }

                                // The leader gets 20% more health, set to full. For example, a 100
                                // base limit becomes 120.
                                trialGlAgent.BaseHealthLimit *= 1.2f;
                                trialGlAgent.Health = trialGlAgent.BaseHealthLimit;

                                _agentOppo = trialGlAgent;
                            }

                        }

                    }
                    else
                    {
                        // Type 4 uses _round (1 here) as the tier, so each round's opponent is one
                        // tier stronger.
                        SpawnNewOppo(oppoCulture, _round, ("fb_fighter_" + sideB + "_1"), LocationCharacter.CharacterRelations.Enemy);
                    }

                    // In a patron trial with a patron character, the fight opens with a
                    // conversation and no start popup, so this code does not set _startFight here.
                    if (_isPatronTrial)
                    {

                        if (_patronChara != null)
                        {
                            // The patron is matched as a non-player hero agent whose character is
                            // _patronChara.
                            _agentSpecial = Mission.Current.Agents.FirstOrDefault((Agent x) => x.Character != null && x.IsHuman && !x.IsMainAgent && x.Character.IsHero && x.Character == _patronChara);

                            ConversationMission.StartConversationWithAgent(_agentSpecial);

                        }
                        else
                        {
                            // The popup's confirm callback starts the fight: it plays a small
                            // cheer when the player tier is above 1, creates the cheer timer and
                            // raises _startFight for the next tick.
                            InformationManager.ShowInquiry(
                                                new InquiryData(
                                                fightTextObj,
                                                new TextObject("{=Fov123x199}You will be always victorious, so long as you never enter a contest where winning does not wholly depend upon yourself.").ToString(),
                                                isAffirmativeOptionShown: true,
                                                isNegativeOptionShown: false,
                                                affirmativeText: new TextObject("{=FoCom29}Let's do it!").ToString(),
                                                negativeText: null,
                                                delegate
                                                {
                                                    if (FourbFightClubBehavior._playerTier > 1)
                                                    {
                                                        string sndPath = "event:/mission/ambient/detail/arena/cheer_small";
                                                        Vec3 soundPosi = _arenaSoundEntity.GlobalPosition;
                                                        SoundManager.StartOneShotEvent(sndPath, ref soundPosi);
                                                    }
                                                    _basicCheerTimer = new BasicMissionTimer();

                                                    _startFight = true;
                                                }, null));
                        }


                    }
                    else
                    {
                        // Same start popup as above for fights that are not patron trials, with
                        // the extra pause and prior-popup flags set false.
                        InformationManager.ShowInquiry(
                        new InquiryData(
                        fightTextObj,
                        new TextObject("{=Fov123x199}You will be always victorious, so long as you never enter a contest where winning does not wholly depend upon yourself.").ToString(),
                        isAffirmativeOptionShown: true,
                        isNegativeOptionShown: false,
                        affirmativeText: new TextObject("{=FoCom29}Let's do it!").ToString(),
                        negativeText: null,
                        delegate
                        {
                            if (FourbFightClubBehavior._playerTier > 1)
                            {
                                string sndPath = "event:/mission/ambient/detail/arena/cheer_small";
                                Vec3 soundPosi = _arenaSoundEntity.GlobalPosition;
                                SoundManager.StartOneShotEvent(sndPath, ref soundPosi);
                            }
                            _basicCheerTimer = new BasicMissionTimer();

                            _startFight = true;
                        }, null), false, false);
                    }




                }
                else if (_fightType == 3 || _fightType == 5)
                {
                    // Team fights. KOs are counted from zero. Opponents: a tier-4 fighter at spawn
                    // 1 and two at spawn 2, of tiers 2–3 and 1–2. MBRandom.RandomInt excludes its
                    // upper bound.
                    _KoPoints = 0;

                    SpawnNewOppo(oppoCulture, 4, ("fb_fighter_" + sideB + "_1"), LocationCharacter.CharacterRelations.Enemy);
                    SpawnNewOppo(oppoCulture, MBRandom.RandomInt(2, 4), ("fb_fighter_" + sideB + "_2"), LocationCharacter.CharacterRelations.Enemy);
                    SpawnNewOppo(oppoCulture, MBRandom.RandomInt(1, 3), ("fb_fighter_" + sideB + "_2"), LocationCharacter.CharacterRelations.Enemy);

                    // A tier-4 player, or the protector, gets a weapon and two weaker allies
                    // (tiers 1–2 and 2–3). Otherwise the player fights bare-handed beside an ally
                    // of tier 1–3 and a tier-4 ally at spawn 1.
                    if (FourbFightClubBehavior._playerTier == 4 || heroProtector.IsHumanPlayerCharacter)
                    {
                        AddWeaponAndWield(Agent.Main);

                        // SpawnNewFriend puts queued companions in before any generic fighters.
                        SpawnNewFriend(friendCulture, MBRandom.RandomInt(1, 3), ("fb_fighter_" + sideA + "_2"), LocationCharacter.CharacterRelations.Friendly);
                        SpawnNewFriend(friendCulture, MBRandom.RandomInt(2, 4), ("fb_fighter_" + sideA + "_2"), LocationCharacter.CharacterRelations.Friendly);

                    }
                    else
                    {
                        SpawnNewFriend(friendCulture, MBRandom.RandomInt(1, 4), ("fb_fighter_" + sideA + "_2"), LocationCharacter.CharacterRelations.Friendly);
                        SpawnNewFriend(friendCulture, 4, ("fb_fighter_" + sideA + "_1"), LocationCharacter.CharacterRelations.Friendly);
                    }

                    // Type 5 adds two more fighters per side at spawn 3. Counting the player, that
                    // makes five against five, against three against three in type 3.
                    if (_fightType == 5)
                    {
                        SpawnNewOppo(oppoCulture, MBRandom.RandomInt(2, 4), ("fb_fighter_" + sideB + "_3"), LocationCharacter.CharacterRelations.Enemy);
                        SpawnNewOppo(oppoCulture, MBRandom.RandomInt(1, 3), ("fb_fighter_" + sideB + "_3"), LocationCharacter.CharacterRelations.Enemy);
                        SpawnNewFriend(friendCulture, MBRandom.RandomInt(2, 4), ("fb_fighter_" + sideA + "_3"), LocationCharacter.CharacterRelations.Friendly);
                        SpawnNewFriend(friendCulture, MBRandom.RandomInt(1, 3), ("fb_fighter_" + sideA + "_3"), LocationCharacter.CharacterRelations.Friendly);
                    }


                    // Patron trial handling matches the duel branch. The popup callback here plays
                    // no cheer; it only creates the timer and raises _startFight.
                    if (_isPatronTrial)
                    {

                        if (_patronChara != null)
                        {
                            _agentSpecial = Mission.Current.Agents.FirstOrDefault((Agent x) => x.Character != null && x.IsHuman && !x.IsMainAgent && x.Character.IsHero && x.Character == _patronChara);

                            ConversationMission.StartConversationWithAgent(_agentSpecial);

                        }
                        else
                        {
                            InformationManager.ShowInquiry(
                                                new InquiryData(
                                                new TextObject("{=Fov123x200}A true fighter").ToString(),
                                                new TextObject("{=Fov123x201}Survive and KO as many opponents as you can. Those are the only rules.").ToString(),
                                                isAffirmativeOptionShown: true,
                                                isNegativeOptionShown: false,
                                                affirmativeText: new TextObject("{=FoCom29}Let's do it!").ToString(),
                                                negativeText: null,
                                                delegate
                                                {
                                                    _basicCheerTimer = new BasicMissionTimer();

                                                    _startFight = true;
                                                }, null));
                        }



                    }
                    else
                    {
                        InformationManager.ShowInquiry(
                        new InquiryData(
                        new TextObject("{=Fov123x200}A true fighter").ToString(),
                        new TextObject("{=Fov123x201}Survive and KO as many opponents as you can. Those are the only rules.").ToString(),
                        isAffirmativeOptionShown: true,
                        isNegativeOptionShown: false,
                        affirmativeText: new TextObject("{=FoCom29}Let's do it!").ToString(),
                        negativeText: null,
                        delegate
                        {
                            _basicCheerTimer = new BasicMissionTimer();

                            _startFight = true;
                        }, null), false, false);
                    }





                }


                // Clearing this both stops setup from running again and lets OnAgentRemoved count
                // KOs from now on.
                this._missionTobePrepared = false;
            }

            // Fight start, triggered by a popup callback or by the next-round popup in
            // OnAgentRemoved.
            if (_startFight)
            {
                if (_fightType == 1 || _fightType == 4)
                {
                    // Gang trial: the leader was armed during setup, so here it is only set to
                    // alarmed to begin fighting.
                    if (_isGangTrial)
                    {
                        _agentOppo.SetWatchState(Agent.WatchState.Alarmed);
                    }
                    else
                    {
                        // Duels: the first agent whose character id contains "fb_fighter" is taken
                        // as the opponent. The player's character is a hero, not an fb_fighter.
                        // That agent is armed and alarmed, which is also how each new round's
                        // opponent joins in.
                        Agent main = Mission.Current.Agents.FirstOrDefault((Agent x) => x.Character != null && x.IsHuman && x.Character.StringId.Contains("fb_fighter"));
                        if (main != null)
                        {
                            AddWeaponAndWield(main);
                            main.SetWatchState(Agent.WatchState.Alarmed);
                        }
                    }
                }
                else
                {
                    // Team fights: _enemyFighters is rebuilt, while the static _fighterList is
                    // only added to. Each fighter is sorted by its relation to the player.
                    _enemyFighters = new List<Agent>();
                    foreach (Agent agent in Mission.Current.Agents)
                    {

                        if (agent.Character != null && agent.IsHuman && agent.Character.StringId.Contains("fb_fighter"))
                        {
                            _fighterList.Add(agent);

                            if (agent.IsEnemyOf(Agent.Main))
                            {
                                _enemyFighters.Add(agent);
                            }
                            else
                            {
                                // Allies are made conversation agents.
                                agent.SetAsConversationAgent(true);
                            }

                        }
                    }

                    if (_fighterList.Any())
                    {
                        foreach (Agent agent in _fighterList)
                        {
                            // Only tier-4 fighters (id contains "fb_fighter4") get weapons. When
                            // the player is tier 4, only enemy tier-4 fighters are armed.
                            // Otherwise every tier-4 fighter on either side is armed.
                            if (agent.Character.StringId.Contains("fb_fighter4"))
                            {
                                if (FourbFightClubBehavior._playerTier == 4)
                                {
                                    if (agent.IsEnemyOf(Agent.Main))
                                    {
                                        AddWeaponAndWield(agent);
                                    }
                                }
                                else
                                {
                                    AddWeaponAndWield(agent);
                                }

                            }

                            // All fighters are alarmed so they begin fighting.
                            agent.SetWatchState(Agent.WatchState.Alarmed);
                        }
                    }


                }

                // Cleared so arming and alarming happen only once per start signal.
                _startFight = false;
            }





            // While Left Alt is held, active enemies are outlined red each tick. The outline is
            // cleared in the key-release branch at the end of this method.
            if (Input.IsKeyDown(InputKey.LeftAlt))
            {
                //targeting
                if (_enemyFighters.Any())
                {
                    foreach (Agent enemy in _enemyFighters)
                    {
                        if (enemy != null)
                        {
                            if (enemy.IsActive())
                            {
                                // The null-conditional skips agents whose visuals are gone.
                                enemy.AgentVisuals?.SetContourColor(Colors.Red.ToUnsignedInteger());
                            }
                        }



                    }

                }
            }


            // Payout runs once a win has set _fightWonCheck and the player presses Tab. The flag
            // is cleared first so a second press does nothing.
            if (_fightWonCheck && Input.IsKeyPressed(InputKey.Tab))
            {
                _fightWonCheck = false;

                Settlement setCur = Settlement.CurrentSettlement;

                if (_fightType == 1 || _fightType == 4)
                {

                    string pitNotifTitle = new TextObject("{=Fov123x205}You survived!").ToString();
                    string pitNotifMsg = new TextObject("{=Fov123x206}The crowd seems to appreciate your style and tosses some coins into the pit!").ToString();
                    string pitNotifConti = new TextObject("{=FoCom21}Nice").ToString();




                    // Duel rewards. Training pays prosperity / 500 in gold; for example, 4000
                    // gives 8. Fame gains 5, and the weapon type 1 flag is passed to the fame
                    // call.
                    if (_isTraining)
                    {
                        // The cast happens before the division, so this is integer division and
                        // any fraction is dropped.
                        int valGold = (int)setCur.Town.Prosperity / 500;
                        GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, valGold);

                        FourbFightClubBehavior.PitFightFameGain(950, 5, _round, new TextObject("{=Fov123x207}Still standing!").ToString(), FourbFightClubBehavior._weaponType == 1);


                    }
                    else if (_isGangTrial)
                    {
                        // A gang-trial win only changes the popup text and gives 1 renown. No
                        // gold, fame or paycheck.
                        pitNotifTitle = new TextObject("{=Fov123x208}Trial passed!").ToString();
                        pitNotifMsg = new TextObject("{=Fov123x209}You defeated the gang leader in a brutal duel.").ToString();
                        pitNotifConti = new TextObject("{=FoCom21}Nice").ToString();

                        GainRenownAction.Apply(Hero.MainHero, 1f);
                    }
                    else
                    {
                        // A regular duel pays round × prosperity / 100. For example, a type-4 win
                        // ends on round 4, and prosperity 3000 gives 4 × 30 = 120 gold. Fame gain
                        // is 20 × round, which is 80 here.
                        int valGold = (int)setCur.Town.Prosperity / 100;
                        GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, _round * valGold);


                        FourbFightClubBehavior.PitFightFameGain(950, _round*20, _round, new TextObject("{=Fov123x207}Still standing!").ToString(), FourbFightClubBehavior._weaponType == 1);

                        FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out Hero heroPatron);
                        bool fightTypeChecked = false;
                        // The stored pit patron, possibly null, is paid for this fight type. The
                        // flag passed by reference is not read afterwards.
                        FourbFightClubBehavior.PatronPaycheck(heroPatron, _fightType, true, ref fightTypeChecked);

                        GainRenownAction.Apply(Hero.MainHero, 1f);
                    }






                    // The confirm button of this popup is gated by TempoPopup, then the callback
                    // records stats, handles trial follow-ups and ends the mission.
                    InformationManager.ShowInquiry(new InquiryData(
                    pitNotifTitle,
                    pitNotifMsg,
                    true,
                    false,
                    pitNotifConti,
                    null, delegate
                    {

                        // Key 9501 counts fights taken part in and 9503 counts the total.
                        // RecordCareerPerf skips both in training and gang trials.
                        RecordCareerPerf(9501); //pit fight participant
                        RecordCareerPerf(9503); //pit fight total

                        // Winning a patron trial of duel type 1 or 4 makes the settlement owner
                        // the new "pitPatron" and pays them. Remove before Add replaces any
                        // earlier patron.
                        if (_isPatronTrial)
                        {

                            if (_fightTypeTrialPatron == 1 || _fightTypeTrialPatron == 4)
                            {
                                Hero heroOwner = setCur.Owner;
                                if (heroOwner != null)
                                {
                                    FourberieBehavior._stringHeroDico.Remove("pitPatron");

                                    FourberieBehavior._stringHeroDico.Add("pitPatron", heroOwner);

                                    bool fightTypeChecked = false;
                                    FourbFightClubBehavior.PatronPaycheck(heroOwner, _fightTypeTrialPatron, true, ref fightTypeChecked);
                                }
                            }
                        }
                        else if (_isGangTrial)
                        {
                            // A gang-trial win leads to the "town_domisuccess" menu once the
                            // mission ends.
                            Campaign.Current.GameMenuManager.SetNextMenu("town_domisuccess");

                        }
                        else
                        {
                            // Key 903 is only counted up when it already exists, so the count is
                            // kept just while that job is active.
                            if (FourberieBehavior._crimeValue.ContainsKey(903)) //pit fight service job
                            {
                                FourberieBehavior._crimeValue[903]++;
                            }
                        }




                        // The null check guards the case where the mission has already ended
                        // before the popup is confirmed.
                        if (Mission.Current != null)
                        {
                            Mission.Current.EndMission();
                        }


                    }, null, "", 0f, null, TempoPopup), false, false);


                }
                else if (_fightType == 3 || _fightType == 5)
                {
                    // Team-fight rewards. The default text is for zero KOs and is replaced when
                    // the player scored any.
                    string pitNotifTitle = new TextObject("{=Fov123x205}You survived!").ToString();
                    string pitNotifMsg = new TextObject("{=Fov123x212}You survived, but didn't KO a single opponent.{newline}the crowd is not convinced by your performance...").ToString();
                    string pitNotifConti = new TextObject("{=FoCom24}Damn it!").ToString();



                    if (_KoPoints > 0)
                    {
                        // Gold is prosperity / (100 − 10 × KOs). For example, 3 KOs and prosperity
                        // 3500 give 3500 / 70 = 50, so each KO shrinks the divisor by 10.
                        int valGold = (int)Settlement.CurrentSettlement.Town.Prosperity / (100 - (_KoPoints * 10));
                        GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, valGold);

                        pitNotifMsg = new TextObject("{=Fov123x213}The crowd seems to appreciate your style and tosses some coins into the pit!{newline}Number of KOs: {VAL}").SetTextVariable("VAL", _KoPoints).ToString();
                        pitNotifConti = new TextObject("{=FoCom21}Nice").ToString();
                    }

                    // Fame base is 20 × fight type, which is 60 for type 3 and 100 for type 5,
                    // with the KO count passed as the second value.
                    FourbFightClubBehavior.PitFightFameGain(950, 20 * _fightType, _KoPoints, new TextObject("{=Fov123x207}Still standing!").ToString(), FourbFightClubBehavior._weaponType == 1);


                    FourberieBehavior._stringHeroDico.TryGetValue("pitPatron", out Hero heroPatron);
                    bool fightTypeChecked = false;
                    FourbFightClubBehavior.PatronPaycheck(heroPatron, _fightType, true, ref fightTypeChecked);

                    GainRenownAction.Apply(Hero.MainHero, 1f);


                    // Only 9501 is recorded here, because 9503 was already counted per KO in
                    // OnAgentRemoved.
                    InformationManager.ShowInquiry(new InquiryData(
                    pitNotifTitle,
                    pitNotifMsg,
                    true,
                    false,
                    pitNotifConti,
                    null, delegate
                    {
                        RecordCareerPerf(9501); //pit fight participant

                        // Each living hero in _agentHero without Mercy above 0 rolls 0–10. A roll
                        // of 5–9 adds 1 relation and a roll of 10 adds 2, so 6 rolls in 11 raise
                        // it.
                        if (_agentHero.Any())
                        {
                            foreach (Hero hero in _agentHero)
                            {
                                if (hero.IsAlive)
                                {
                                    if(hero.GetTraitLevel(DefaultTraits.Mercy) > 0)
                                    {
                                        continue;
                                    }
                                    int roll = MBRandom.RandomInt(0, 11);
                                    if (roll > 4)
                                    {
                                        int theVal = 1;
                                        if(roll == 10)
                                        {
                                            theVal = 2;
                                        }
                                        ChangeRelationAction.ApplyPlayerRelation(hero, theVal, true, true);
                                    }
                                }
                            }
                        }


                        if (_isPatronTrial)
                        {

                            // Patron-trial handover for the team types 3 and 5. It mirrors the
                            // duel handler, reusing the fightTypeChecked local from the outer
                            // scope.
                            if (_fightTypeTrialPatron == 3 || _fightTypeTrialPatron == 5)
                            {
                                Hero heroOwner = Settlement.CurrentSettlement.Owner;
                                if (heroOwner != null)
                                {
                                    FourberieBehavior._stringHeroDico.Remove("pitPatron");

                                    FourberieBehavior._stringHeroDico.Add("pitPatron", heroOwner);

                                    fightTypeChecked = false;

                                    FourbFightClubBehavior.PatronPaycheck(heroOwner, _fightTypeTrialPatron, true, ref fightTypeChecked);
                                }
                            }
                        }
                        else if (FourberieBehavior._crimeValue.ContainsKey(903))
                        {
                            FourberieBehavior._crimeValue[903]++;
                        }



                        if (Mission.Current != null)
                        {
                            Mission.Current.EndMission();
                        }


                    }, null, "", 0f, null, TempoPopup), false, false);







                }
            }
            else if (Input.IsKeyReleased(InputKey.LeftAlt))
            {
                //targeting
                if (_enemyFighters.Any())
                {
                    // On Left Alt release the red outlines are cleared. This check is only reached
                    // on ticks when the Tab payout did not run.
                    foreach (Agent enemy in _enemyFighters)
                    {
                        if (enemy != null)
                        {
                            if (enemy.IsActive())
                            {
                                enemy.AgentVisuals?.SetContourColor(null);
                            }
                        }



                    }

                }
            }




        }

        /// <summary>
        /// Reacts to hits for crowd atmosphere and head-hit fame. Only hits where an attacker
        /// exists are handled: hits the player lands, and hits the player takes.
        /// </summary>
        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
        {
            base.OnAgentHit(affectedAgent, affectorAgent, affectorWeapon, blow, attackCollisionData);

            if (affectorAgent != null)
            {
                if (affectorAgent == Agent.Main)
                {
                    // The crowd builds as the player's target weakens. Intensity 65 applies at 40
                    // health or less for a tier-4 player, and 35 at 70 or less for tiers above 2.
                    // The 40 check comes first, so a tier-4 hit at 30 health gets 65.
                    if (affectedAgent.Health <= 40 && FourbFightClubBehavior._playerTier == 4)
                    {
                        SoundManager.SetGlobalParameter("ArenaIntensity", 65);

                    }
                    else if (affectedAgent.Health <= 70 && FourbFightClubBehavior._playerTier > 2)
                    {
                        SoundManager.SetGlobalParameter("ArenaIntensity", 35);
                    }



                    // At 80 health or less, a crowd voice plays at most once per ten seconds of
                    // the cheer timer. The timer is reset when one plays.
                    if (affectedAgent.Health <= 80)
                    {
                        if (_basicCheerTimer.ElapsedTime > 10)
                        {

                            string sndPath = null;
                            // The roll gives 1–5, because the upper bound is excluded, and each
                            // value has a case, so a path is always chosen.
                            int soundOccasion = MBRandom.RandomInt(1, 6);
                            switch (soundOccasion)
                            {
                                case 1: //5 ATTACK
                                    sndPath = "event:/voice/combat/female/05/mp/attack";
                                    break;
                                case 2: //4 YELL
                                    sndPath = "event:/voice/combat/female/04/yell";
                                    break;
                                case 3: //8 DEFEND
                                    sndPath = "event:/voice/combat/male/08/mp/defend";
                                    break;
                                case 4: //6 ATTACK
                                    sndPath = "event:/voice/combat/male/06/mp/attack";
                                    break;
                                case 5: //4 DEFEND
                                    sndPath = "event:/voice/combat/female/04/mp/defend";
                                    break;

                            }


                            if (sndPath != null)
                            {
                                // The voice plays from a random spectator's position. With no
                                // spectators, GetRandomElement is expected to return null and
                                // nothing plays.
                                Agent randomAgent = _missionSpectatorAgents.GetRandomElement();
                                if (randomAgent != null)
                                {
                                    SoundManager.StartOneShotEvent(sndPath, randomAgent.Position);

                                }

                            }

                            _basicCheerTimer.Reset();

                            // A critical blow, judged at threshold 50, adds a medium cheer at the
                            // arena sound spot, for player tiers above 2.
                            if (blow.IsBlowCrit(50))
                            {
                                if (FourbFightClubBehavior._playerTier > 2)
                                {
                                    string sndPath01 = "event:/mission/ambient/detail/arena/cheer_medium";
                                    Vec3 soundPosition = _arenaSoundEntity.GlobalPosition;
                                    SoundManager.StartOneShotEvent(sndPath01, ref soundPosition);
                                }
                            }

                        }

                    }




                    // An unarmed head hit by the player gains 2 fame, scaled by the target's
                    // athletics-based tier. An unarmed head hit taken by the player loses the
                    // same.
                    if (blow.IsHeadShot() && affectorWeapon.IsEmpty)
                    {
                        int fighterTier = FourbFightClubBehavior.PitFighterAthleticsTier((CharacterObject)affectedAgent.Character);
                        FourbFightClubBehavior.PitFightFameGain(950, 2, fighterTier, new TextObject("{=Fov123x202}Hit to the head!").ToString(), false);
                    }

                }
                else if (affectedAgent.IsMainAgent)
                {

                    if (blow.IsHeadShot() && affectorWeapon.IsEmpty)
                    {
                        int fighterTier = FourbFightClubBehavior.PitFighterAthleticsTier((CharacterObject)affectorAgent.Character);
                        FourbFightClubBehavior.PitFightFameLoss(950, 2, fighterTier, new TextObject("{=Fov123x202}Hit to the head!").ToString());
                    }

                }


            }
        }

        /// <summary>
        /// Turns removals into fight progress: duel rounds, team KOs, the player's defeat, and the
        /// win once no enemy stands. Each removal after setup plays a small cheer and sets crowd
        /// intensity to 15.
        /// </summary>
        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            base.OnEarlyAgentRemoved(affectedAgent, affectorAgent, agentState, blow);

            // Removals during setup, such as the escort faded out there, are not treated as KOs.
            if (_missionTobePrepared)
            {
                return;
            }

            string sndPathBasic = "event:/mission/ambient/detail/arena/cheer_small";
            Vec3 soundPosi = _arenaSoundEntity.GlobalPosition;
            SoundManager.StartOneShotEvent(sndPathBasic, ref soundPosi);

            SoundManager.SetGlobalParameter("ArenaIntensity", 15);

         


            // Duels: a KO by the still-active player either starts the next round or wins the
            // fight.
            if (_fightType == 1 || _fightType == 4)
            {
                if (affectorAgent != null && affectorAgent.IsMainAgent && affectorAgent.IsActive())
                {
                    _basicCheerTimer.Reset();
                    Settlement setCur = Settlement.CurrentSettlement;
                    // The round count is compared with the fight type. Type 1 starts at round 1,
                    // so the first KO wins. Type 4 advances through rounds 2, 3 and 4, and the KO
                    // in round 4 wins.
                    if (_round < _fightType)
                    {
                        GainRenownAction.Apply(Hero.MainHero, 1f);

                        // Fame for a KO is 20 × the new round, so the round-1 KO in type 4 gives
                        // 40. Training gives a flat 5.
                        _round++;
                        int add = 20 * _round;
                        if (_isTraining)
                        {
                            add = 5;
                        }
                        int fighterTier = FourbFightClubBehavior.PitFighterAthleticsTier((CharacterObject)affectedAgent.Character);

                        FourbFightClubBehavior.PitFightFameGain(950, add, fighterTier, new TextObject("{=Fov123x203}The KO is for you!").ToString(), FourbFightClubBehavior._weaponType == 1);

                        RecordCareerPerf(9503); //pit fight total
                        // Next-round popup. Its callback spawns the new opponent and raises
                        // _startFight, and TempoPopup holds its confirm button for the first
                        // second after the timer reset above.
                        InformationManager.ShowInquiry(new InquiryData(
                        new TextObject("{=Fov123x198}Round {VAL}").SetTextVariable("VAL", _round).ToString(),
                        new TextObject("{=Fov123x204}Prepare for the next round!").ToString(), 
                        true, 
                        false, 
                        new TextObject("{=FoCom29}Let's do it!").ToString(), 
                        null, delegate
                        {
                            // The new opponent spawns at whichever starting tag is farther from
                            // the player, with ties going to "a_1". If either tag is missing,
                            // oppoSpawn stays empty.
                            string startSpawnPoi1 = "fb_fighter_a_1";
                            string startSpawnPoi2 = "fb_fighter_b_1";
                            string oppoSpawn = string.Empty;
                            GameEntity spawnEntity1 = Mission.Current.Scene.FindEntityWithTag(startSpawnPoi1);
                            GameEntity spawnEntity2 = Mission.Current.Scene.FindEntityWithTag(startSpawnPoi2);
                            if (spawnEntity1 != null && spawnEntity2 != null)
                            {
                                float dist1 = Agent.Main.Position.Distance(spawnEntity1.GlobalPosition);
                                float dist2 = Agent.Main.Position.Distance(spawnEntity2.GlobalPosition);
                                if (dist1 >= dist2)
                                {
                                    oppoSpawn = startSpawnPoi1;
                                }
                                else
                                {
                                    oppoSpawn = startSpawnPoi2;
                                }
                            }


                            // The culture is worked out again here. It is the settlement's
                            // culture, switched to the guest's home culture only when the
                            // protector's home culture matches the settlement and a guest is
                            // stored.
                            CultureObject oppoCulture = setCur.Culture;
                            FourberieBehavior._stringHeroDico.TryGetValue("pitProtector", out Hero heroProtector);

                            if (heroProtector != null)
                            {
                                if (setCur.Culture == heroProtector.HomeSettlement.Culture)
                                {
                                    if (FourberieBehavior._stringHeroDico.TryGetValue("pitGuest", out Hero heroGuest) && heroGuest != null)
                                    {
                                        oppoCulture = heroGuest.HomeSettlement.Culture;
                                    }
                                }
                            }


                            // The tier equals the new round, so round 3 brings a tier-3 opponent.
                            SpawnNewOppo(oppoCulture.StringId, _round, oppoSpawn, LocationCharacter.CharacterRelations.Enemy);

                            string sndPath01 = "event:/mission/ambient/detail/arena/cheer_small";
                            Vec3 soundPosition = _arenaSoundEntity.GlobalPosition;
                            SoundManager.StartOneShotEvent(sndPath01, ref soundPosition);

                            _startFight = true;
                        }, null, "", 0f, null, TempoPopup), false, false);
                    }
                    else
                    {
                        // Final KO: the player cheers, the win flag lets Tab trigger the payout in
                        // OnMissionTick, and a message names the key.
                        CheeringRoll(Agent.Main);

                        _fightWonCheck=true;


                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov128x021}Hit '{EXTEND_KEY}' to leave.").SetTextVariable("EXTEND_KEY", "TAB").ToString(), Colors.Yellow));
                    }
                }
                else if (affectedAgent.IsMainAgent)
                {

                    // The fighter who downed the player cheers.
                    CheeringRoll(affectorAgent);




                    // Losing a gang trial stamps the town with the current time in
                    // _townDomiTiming, drops key 92 and the "trialGl" hero, then sends the player
                    // to the backstreet menu.
                    if (_isGangTrial)
                    {
                        FourberieBehavior._townDomiTiming.Remove(Settlement.CurrentSettlement.StringId);

                        FourberieBehavior._townDomiTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);

                        FourberieBehavior._crimeValue.Remove(92);

                        FourberieBehavior._stringHeroDico.Remove("trialGl");

                        



                        InformationManager.ShowInquiry(new InquiryData(
                        new TextObject("{=Fov123x210}You are down.").ToString(),
                        new TextObject("{=Fov123x211}You collapse and lose consciousness for a short time.").ToString(),
                        true,
                        false,
                        new TextObject("{=DM6luo3c}Continue").ToString(),
                        null, delegate
                        {
                           
                            if (Mission.Current != null)
                            {
                                // When the mission is still running, the menu is queued for after
                                // it ends. Otherwise it is switched to at once.
                                Campaign.Current.GameMenuManager.SetNextMenu("town_backstreet");
                                Mission.Current.EndMission();
                            }
                            else
                            {
                                GameMenu.SwitchToMenu("town_backstreet");
                            }





                        }, null, "", 0f, null, TempoPopup), false, false);




                    }
                    else
                    {
                        // A regular duel loss costs at least 35 fame, or 5 in training, scaled by
                        // the winner's athletics tier.
                        int minFameLoss = 35;
                        if (_isTraining)
                        {
                            minFameLoss = 5;
                        }
                        int fighterTier = FourbFightClubBehavior.PitFighterAthleticsTier((CharacterObject)affectorAgent.Character);

                        FourbFightClubBehavior.PitFightFameLoss(950, minFameLoss, fighterTier, new TextObject("{=Fov123x210}You are down.").ToString());



                        InformationManager.ShowInquiry(new InquiryData(
    new TextObject("{=Fov123x210}You are down.").ToString(),
    new TextObject("{=Fov123x211}You collapse and lose consciousness for a short time.").ToString(),
                        true,
                        false,
                        new TextObject("{=DM6luo3c}Continue").ToString(),
                        null, delegate
                        {
                            // Key 9502 counts pit-fight KOs taken, unless this is training or a
                            // gang trial.
                            RecordCareerPerf(9502); //pit fight KO

                            if (Mission.Current != null)
                            {
                                // After a loss the player returns to the fight-club menu.
                                Campaign.Current.GameMenuManager.SetNextMenu("town_fightclub");
                                Mission.Current.EndMission();
                            }
                            else
                            {
                                GameMenu.SwitchToMenu("town_fightclub");
                            }



                            



                        }, null, "", 0f, null, TempoPopup), false, false);
                    }







                }
            }
            else if (_fightType == 3 || _fightType == 5)
            {
                // Team fights: each KO by the active player gains 20 fame and adds one KO point.
                // Each also counts toward the 9503 total at once.
                if (affectorAgent != null && affectorAgent.IsMainAgent && affectorAgent.IsActive())
                {
                    int fighterTier = FourbFightClubBehavior.PitFighterAthleticsTier((CharacterObject)affectedAgent.Character);
                    FourbFightClubBehavior.PitFightFameGain(950, 20, fighterTier, new TextObject("{=Fov123x203}The KO is for you!").ToString(), FourbFightClubBehavior._weaponType == 1);


                    _KoPoints++;

                    RecordCareerPerf(9503); //pit fight total
                }
                else if (affectedAgent.IsMainAgent)
                {
                    

                    // The player's defeat costs 35 fame scaled by the attacker's tier, with no
                    // training discount in this mode.
                    int fighterTier = FourbFightClubBehavior.PitFighterAthleticsTier((CharacterObject)affectorAgent.Character);

                    FourbFightClubBehavior.PitFightFameLoss(950, 35, fighterTier, new TextObject("{=Fov123x210}You are down.").ToString());

                    InformationManager.ShowInquiry(new InquiryData(
                    new TextObject("{=Fov123x210}You are down.").ToString(),
                    new TextObject("{=Fov123x211}You collapse and lose consciousness for a short time.").ToString(),
                    true,
                    false,
                    new TextObject("{=DM6luo3c}Continue").ToString(),
                    null, delegate
                    {
                        RecordCareerPerf(9502); //pit fight KO
                       
                        if (Mission.Current != null)
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_fightclub");
                            Mission.Current.EndMission();
                        }
                        else
                        {
                            GameMenu.SwitchToMenu("town_fightclub");
                        }





                    }, null, "", 0f, null, TempoPopup), false, false);

                }
                // This check runs after every removal, whoever fell. While any enemy is still
                // active the fight goes on.
                if (_enemyFighters.Any((Agent x) => x.IsActive()))
                {
                    return;
                }
                else
                {
                    // With no enemy left, the win needs the player to still be active. After the
                    // player is downed, no win is declared.
                    if (Agent.Main != null)
                    {
                        if (Agent.Main.IsActive())
                        {
                            _basicCheerTimer.Reset();

                            CheeringRoll(Agent.Main);

                            // Every still-active fighter on the list cheers with the player. That
                            // includes allies, and any fallen enemies are skipped by the active
                            // check.
                            foreach (Agent fighter in _fighterList)
                            {
                                if (fighter.IsActive())
                                {
                                    CheeringRoll(fighter);
                                }
                            }

                            // Win flag for the Tab payout, as in duels.
                            _fightWonCheck = true;

                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov128x021}Hit '{EXTEND_KEY}' to leave.").SetTextVariable("EXTEND_KEY", "TAB").ToString(), Colors.Yellow));
                        }

                    }
                }


            }


        }

        /// <summary>
        /// Enable check for popup confirm buttons. It returns false with a quote as the reason
        /// until the cheer timer has run one second, then true. This stops a click held from the
        /// fight from confirming the popup at once.
        /// </summary>
        private (bool, string) TempoPopup()
        {

            if (_basicCheerTimer.ElapsedTime < 1f)
            {

                TextObject kill = new TextObject("{=Fov123x214}No man is free who is not master of himself.");
                return (false, kill.ToString());
            }
            return (true, null);


        }

        /// <summary>
        /// Spawns a pit fighter of the culture and tier at once in the running mission.
        /// </summary>
        private void SpawnNewOppo(string culture, int tier, string spawnTag, LocationCharacter.CharacterRelations relation)
        {
            FourbFightClubSpawner.FourbSpawnFighter(FourbFightClubSpawner.FourbGetFighter(culture, tier), spawnTag, relation);
        }

        /// <summary>
        /// Allies are the companions picked for the player's own stable, in the order picked, each
        /// in the fighter gear of the tier. Once none is left, or when none was picked, a pit
        /// fighter takes the place.
        /// </summary>
        private void SpawnNewFriend(string culture, int tier, string spawnTag, LocationCharacter.CharacterRelations relation)
        {
            // The generic fighter is fetched in both branches. When a companion is used, only that
            // fighter's first equipment is taken, to dress the companion.
            CharacterObject fighterChara = FourbFightClubSpawner.FourbGetFighter(culture, tier);
            if (_agentChara.Any())
            {
                CharacterObject companionChara = _agentChara[0];
                _agentChara.RemoveAt(0);
                Agent companion = FourbFightClubSpawner.FourbSpawnFighter(companionChara, spawnTag, relation);
                // The companion keeps its own character but wears the pit outfit of the requested
                // tier.
                companion.UpdateSpawnEquipmentAndRefreshVisuals(fighterChara.GetFirstEquipment(false));
            }
            else
            {
                FourbFightClubSpawner.FourbSpawnFighter(fighterChara, spawnTag, relation);
            }
        }

        /// <summary>
        /// Plays one of eight high cheering animations on channel 0 and makes the agent yell.
        /// </summary>
        public static void CheeringRoll(Agent agent)
        {
            // The roll gives 1–8, because the upper bound is excluded, so the action id is one of
            // "act_cheering_high_01" to "act_cheering_high_08".
            int cheerType1 = MBRandom.RandomInt(1, 9);
            string holdIt = "act_cheering_high_0" + cheerType1.ToString();
            ActionIndexCache actionIndexCache = ActionIndexCache.Create(holdIt);
            agent.SetActionChannel(0, actionIndexCache, true, 0uL, 0f, 1f, -0.2f, 0.4f, 0f, false, -0.2f, 0, true);
            agent.SetWantsToYell();
        }

        /// <summary>
        /// Puts the weapon for the chosen weapon type into the agent's extra slot and wields it.
        /// Weapon type 1 gives no weapon, so that fight is bare-handed.
        /// </summary>
        public static void AddWeaponAndWield(Agent agent)
        {
            int weaponIndex = FourbFightClubBehavior._weaponType;


            if (weaponIndex != 1)
            {
                string strWeapon = string.Empty;

                // Gang trials map type 3 to an axe to go with the shield outfit, and type 4 to a
                // maul. Other fights map type 3 to the maul and type 4 to a mace. Type 2 is the
                // same blade in both.
                if (_isGangTrial)
                {
                    switch (weaponIndex)
                    {

                        case 2:
                            strWeapon = "seax_blunt";
                            break;
                        case 3:
                            strWeapon = "aserai_axe_2_t2_blunt";
                            break;
                        case 4:
                            strWeapon = "peasant_maul_t1_2";
                            break;
                    }

                    MissionWeapon wieldWeapon = new MissionWeapon(MBObjectManager.Instance.GetObject<ItemObject>(strWeapon), null, null, 1);
                    agent.EquipWeaponToExtraSlotAndWield(ref wieldWeapon);
                }
                else
                {
                    switch (weaponIndex)
                    {

                        case 2:
                            strWeapon = "seax_blunt";
                            break;
                        case 3:
                            strWeapon = "peasant_maul_t1_2";   
                            break;
                        case 4:
                            strWeapon = "morningstar_mace_t3";
                            break;
                    }

                    MissionWeapon wieldWeapon = new MissionWeapon(MBObjectManager.Instance.GetObject<ItemObject>(strWeapon), null, null, 1);
                    agent.EquipWeaponToExtraSlotAndWield(ref wieldWeapon);
                }
            }
        }

        /// <summary>
        /// Counts one career event under the given key in _crimeValue, creating it if needed.
        /// Training and gang trials record nothing.
        /// </summary>
        public static void RecordCareerPerf(int crimeValue)
        {
            if (!_isGangTrial)
            {
                if (!_isTraining)
                {
                    // A missing key gives 0, so the first record stores 1 and a stored 4 becomes
                    // 5.
                    FourberieBehavior._crimeValue.TryGetValue(crimeValue, out int thisValue);

                    FourberieBehavior._crimeValue[crimeValue] = thisValue + 1;
                }
            }

        }
    }

}
