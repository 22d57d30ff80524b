/*
 * Stages a pit fight that the player only watches, with tavern musicians playing around it. On the
 * first mission tick it starts music on every musician group and fades out the pit barrier. It
 * also locks the inventory and party windows, spawns two fighters through FourbFightClubSpawner
 * and raises their health to 350. It then puts the two fighters on opposing teams and moves the
 * player to spectators. The tick then cycles the music: when the tracked ambient track stops, the
 * musicians stop and a timer starts, and once eight seconds have passed with no track,
 * MusicRollOut picks a new one. Removing the behavior clears the pit fight's complex and key 910,
 * and releases the current track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.Objects;
using SandBox.Objects.AnimationPoints;
using SandBox.Objects.Usables;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public partial class FourbPitCivilcontroller : MissionLogic
    {
        /// <summary>
        /// One-shot flag: OnMissionTick runs the whole setup block while this is true and clears it
        /// at the end of that block.
        /// </summary>
        private bool _missionTobePrepared = true;

        /// <summary>
        /// Static, so it is shared by every instance; it stays null until the first track ends and
        /// then measures the silence before the next MusicRollOut.
        /// </summary>
        private static BasicMissionTimer? _basicMusicTimer;

        /// <summary>
        /// Holds the track started by the latest MusicRollOut; OnMissionTick releases it when it
        /// stops playing, and OnRemoveBehavior releases it on teardown.
        /// </summary>
        private SoundEvent? _ambientSoundEvent;

        /// <summary>
        /// Filled in AfterStart from the entity tagged "arena_sound"; nothing else in this class
        /// reads it.
        /// </summary>
        private GameEntity? _arenaSoundEntity;

        public override void AfterStart()
        {
            base.AfterStart();
            // Leaves campaign music mode and finalizes its handler before the mission starts its
            // own ambient tracks.
            MBMusicManager.Current.DeactivateCampaignMode();
            MBMusicManager.Current.OnCampaignMusicHandlerFinalize();
            this._arenaSoundEntity = base.Mission.Scene.FindEntityWithTag("arena_sound");
        }

        public override void OnRemoveBehavior()
        {
            // Detaches the shared pit fight location from any complex and drops crime value key
            // 910 when this logic leaves the mission.
            FourbFightClubBehavior._pitFight.SetOwnerComplex((LocationComplex?)null);
            FourberieBehavior._crimeValue.Remove(910);
            _ambientSoundEvent?.Release();
            base.OnRemoveBehavior();
        }

        private void MusicRollOut()
        {
            int woo = 0;
            IEnumerable<MusicianGroup> enumerable = Mission.Current.MissionObjects.FindAllWithType<MusicianGroup>();
            foreach (MusicianGroup usable in enumerable)
            {
                woo += 1;
                if (usable is not null)
                {
                    // A fresh tavern playlist is built for each group, so groups can get different
                    // tracks.
                    List<SettlementMusicData> dataList = this.CreateRandomPlayList();
                    List<PlayMusicPoint> source = usable.StandingPoints.OfType<PlayMusicPoint>().ToList<PlayMusicPoint>();
                    dataList.Shuffle<SettlementMusicData>();
                    // Index 1 of the shuffled list is taken, so the tavern playlist needs at least
                    // two entries.
                    SettlementMusicData data = dataList[1];
                    using (List<InstrumentData>.Enumerator enumerator2 = data.Instruments.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            InstrumentData instrumentData = enumerator2.Current;
                            // Takes the first remaining point whose parent entity is tagged with
                            // the instrument's tag; an instrument with no tag takes any remaining
                            // point.
                            PlayMusicPoint emptyInstrument = source.FirstOrDefault((PlayMusicPoint x) => x.GameEntity.Parent.Tags.Contains(instrumentData.Tag) || string.IsNullOrEmpty(instrumentData.Tag));
                            if (emptyInstrument is not null)
                            {
                                // The playback rate is the track tempo over 120, so a tempo of 90
                                // gives 0.75 and 150 gives 1.25.
                                Tuple<InstrumentData, float> uh = new Tuple<InstrumentData, float>(instrumentData, data.Tempo / 120f);
                                emptyInstrument.ChangeInstrument(uh);
                                // Removing the filled point means no point gets two instruments,
                                // and whatever is left in source gets the filler below.
                                source.Remove(emptyInstrument);
                            }
                        }
                    }

                    // Points with no instrument from the track get a tempo-matched filler, so
                    // every standing point still receives an instrument.
                    Tuple<InstrumentData, float> instrumentEmptyData = GetInstrumentEmptyData(data.Tempo);

                    foreach (PlayMusicPoint playMusicPoint in source)
                    {
                        playMusicPoint.ChangeInstrument(instrumentEmptyData);
                    }
                    int eventIdFromString = SoundEvent.GetEventIdFromString(data.MusicPath);
                    // Each group overwrites this field, so only the last group's track is watched
                    // in OnMissionTick.
                    this._ambientSoundEvent = SoundEvent.CreateEvent(eventIdFromString, base.Mission.Scene);
                    this._ambientSoundEvent.PlayInPosition(usable.GameEntity.GlobalPosition);
                    this._ambientSoundEvent.Play();

                }
            }

        }

        /// <summary>
        /// Maps tempo to a filler instrument at rate 1: above 130 gives "cheerful", 101 to 130
        /// gives "active", and 100 or less gives "calm"; for example, tempo 120 gives "active".
        /// </summary>
        private Tuple<InstrumentData, float> GetInstrumentEmptyData(int tempo)
        {
            Tuple<InstrumentData, float> result2;
            if (tempo > 130)
            {
                result2 = new Tuple<InstrumentData, float>(MBObjectManager.Instance.GetObject<InstrumentData>("cheerful"), 1f);
            }
            else if (tempo > 100)
            {
                result2 = new Tuple<InstrumentData, float>(MBObjectManager.Instance.GetObject<InstrumentData>("active"), 1f);
            }
            else
            {
                result2 = new Tuple<InstrumentData, float>(MBObjectManager.Instance.GetObject<InstrumentData>("calm"), 1f);
            }
            return result2;
        }

        private List<SettlementMusicData> CreateRandomPlayList()
        {
            List<string> listOfLocationTags = new List<string>();
            listOfLocationTags.Add("tavern");
            // Keeps only the music data whose LocationId is "tavern".
            List<SettlementMusicData> list = MBObjectManager.Instance.GetObjectTypeList<SettlementMusicData>().Where((SettlementMusicData x) => listOfLocationTags.Contains(x.LocationId)).ToList<SettlementMusicData>();
            return list;
        }


        private void StopMusicians()
        {
            IEnumerable<MusicianGroup> enumerable = Mission.Current.MissionObjects.FindAllWithType<MusicianGroup>();
            foreach (MusicianGroup usable in enumerable)
            {
                foreach (PlayMusicPoint playMusicPoint in usable.StandingPoints.OfType<PlayMusicPoint>().ToList<PlayMusicPoint>())
                {
                    // Only points that have a user are told to end their loop.
                    if (playMusicPoint.HasUser)
                    {
                        playMusicPoint.EndLoop();
                    }
                }
            }
        }

        /// <summary>
        /// Spawns a pit fighter of the culture and tier at once, as the fight club does.
        /// </summary>
        private void SpawnNewOppo(string culture, int tier, string spawnTag, LocationCharacter.CharacterRelations relation)
        {
            // The fighter is resolved from culture and tier first and then spawned at the entity
            // carrying spawnTag.
            FourbFightClubSpawner.FourbSpawnFighter(FourbFightClubSpawner.FourbGetFighter(culture, tier), spawnTag, relation);
        }

        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            if (_missionTobePrepared)
            {
                this.MusicRollOut();
                List<GameEntity> list = new List<GameEntity>();
                Mission.Current.Scene.GetEntities(ref list);
                foreach (GameEntity child in list)
                {
                    if (child != null)
                    {
                        if (child.Name == "pit_barrier")
                        {
                            // A fade time of 0 removes the barrier at once, so the pit is open
                            // when the fighters spawn.
                            child.FadeOut(0f, false);
                        }
                        if (child.Name == "pit_sound_h")
                        {

                        }
                        if (child.Name == "pit_sound")
                        {

                        }
                    }
                }



                // Inventory and party screens stay closed for the whole fight.
                Mission.Current.IsInventoryAccessible = false;
                Mission.Current.IsPartyWindowAccessible = false;
                Settlement settlement = Settlement.CurrentSettlement;
                SoundManager.SetGlobalParameter("ArenaIntensity", 0f);
                FModelDamage._HandToHandBonusActive = true;

                // Two fighters of the settlement's culture are spawned, one of tier 2 and one of
                // tier 3, at their own spawn tags.
                this.SpawnNewOppo(settlement.Culture.StringId, 2, "fb_fighter_a_1", LocationCharacter.CharacterRelations.Neutral);
                this.SpawnNewOppo(settlement.Culture.StringId, 3, "fb_fighter_b_1", LocationCharacter.CharacterRelations.Neutral);


                // Fighters are found by a substring of the character's StringId, and the first
                // matching agent wins.
                Agent _fighter2 = Mission.Current.Agents.FirstOrDefault((Agent x) => x.Character.StringId.Contains("fb_fighter2"));
                Agent _fighter3 = Mission.Current.Agents.FirstOrDefault((Agent x) => x.Character.StringId.Contains("fb_fighter3"));

                // Health, base limit and limit are all set to 350, so each fighter starts full at
                // the raised cap.
                _fighter2.Health = 350.0f;
                _fighter2.BaseHealthLimit = 350.0f;
                _fighter2.HealthLimit = 350.0f;
                _fighter3.Health = 350.0f;
                _fighter3.BaseHealthLimit = 350.0f;
                _fighter3.HealthLimit = 350.0f;

                // The two fighters go on opposite teams so they fight each other, and the player
                // is moved to the spectator team and stays out of the fight.
                _fighter2.SetTeam(Mission.Current.PlayerTeam, false);
                _fighter3.SetTeam(Mission.Current.PlayerEnemyTeam, false);
                Agent.Main.SetTeam(Mission.Current.SpectatorTeam, false);

                _fighter2.SetWatchState(Agent.WatchState.Alarmed);
                _fighter3.SetWatchState(Agent.WatchState.Alarmed);
                _missionTobePrepared = false;
            }

            // When the tracked track ends, it is released, the musicians stop and the silence
            // timer restarts; the next MusicRollOut sets the field again, which ends the wait.
            if (this._ambientSoundEvent != null)
            {
                if (!this._ambientSoundEvent.IsPlaying())
                {
                    this._ambientSoundEvent.Release();
                    this._ambientSoundEvent = null;
                    this.StopMusicians();
                    _basicMusicTimer = new BasicMissionTimer();
                }
            }
            else
            {
                if (_basicMusicTimer != null && _basicMusicTimer.ElapsedTime > 8f)
                {
                    this.MusicRollOut();
                }
            }
        }
    }
}
