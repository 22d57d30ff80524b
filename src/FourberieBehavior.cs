/*
 * Hooks campaign events so that a criminal-underworld layer reacts to the world. At night it
 * spawns extra patrolling guards in a town's center and records the garrison's guards. Each day it
 * gives Roguery XP to player clan heroes and forces the gang leaders of player-held towns to back
 * the player. After a raid, forced recruitment or forced requisition by the player, it applies
 * trait, grudge and XP effects. The handlers share static and instance state, mostly collections
 * keyed by settlement StringId, that is kept in the rest of this partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Engine.GauntletUI;
using Colors = TaleWorlds.Library.Colors;
using TaleWorlds.CampaignSystem.CharacterDevelopment;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Static fields here are shared by every instance of the class and are reachable through
        /// the class name; the private instance fields below belong to one behavior object.
        /// </summary>
        public static GauntletLayer layer;
        public static GauntletMovie gauntletMovie;
        public static CriminalVM _criminalVM;
        public static bool _BanditryMissionStarted;
        public static bool _getsomehelp;
        public static Equipment _equipbckup;
        public static Equipment _equipbckup2;
        public static Village _extovillage;
        public static Settlement _robcastle;
        public static bool _processchck;
        private Settlement _targetsab;
        public static Settlement _crimebase;
        private CampaignTime _startTime;
        private CampaignTime _tempoproc;
        private static Hero _gangLeader;
        public static MobileParty _FourbParty;
        public static MobileParty _crimebprty;
        public static ItemRoster _crimebstash;
        private float _duration;
        private int _reportval;
        public static ItemRoster _stash;
        public static ItemRosterElement _fortune;
        public static Kingdom _kingval;
        public static Clan _clanval;
        public static Clan _clanval2;
        public static MobileParty _insucaraF;
        public static MobileParty _insubandF;
        public static MobileParty _catchbandF;
        public static Agent _asstarget;
        public static MobileParty _agentsParty;
        public static MissionFightHandler _missionFightHandler;
        public static TroopRoster _playerEncounterRoster;
        public static TroopRoster _AiEncounterRoster;
        public static TroopRoster _playerEncounterRosterXP;
        public static Alley _alley;
        private CharacterObject _banditryMissionChara;

        public override void RegisterEvents()
        {
            // Every listener is registered as non-serialized, so none is stored in a save;
            // RegisterEvents must re-add them whenever the behavior is registered.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, AddGameMenusF);
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, HourlyTickF);
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, DailyTickF);
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, WeeklyTickF);
            CampaignEvents.DailyTickSettlementEvent.AddNonSerializedListener(this, DailyTickSetF);
            CampaignEvents.DailyTickHeroEvent.AddNonSerializedListener(this, DailyTickHeroF);
            CampaignEvents.SettlementEntered.AddNonSerializedListener(this, OnSettlementEnteredF);
            CampaignEvents.OnSettlementLeftEvent.AddNonSerializedListener(this, OnSettlementLeftF);
            CampaignEvents.MobilePartyDestroyed.AddNonSerializedListener(this, FOnMobilePartyDestroyed);
            CampaignEvents.MapEventEnded.AddNonSerializedListener(this, FMapEventEnded);
            CampaignEvents.OnAfterSessionLaunchedEvent.AddNonSerializedListener(this, AddSubMenusF);
            CampaignEvents.GameMenuOpened.AddNonSerializedListener(this, FourbOnGaMenOpened);
            CampaignEvents.OnNewGameCreatedEvent.AddNonSerializedListener(this, DataDelete);
            CampaignEvents.HeroKilledEvent.AddNonSerializedListener(this, FOnheroKilled);
            CampaignEvents.HeroPrisonerTaken.AddNonSerializedListener(this, HeroBecomePrisoner);
            CampaignEvents.OnHideoutDeactivatedEvent.AddNonSerializedListener(this, HideoutDeactivatedF);
            CampaignEvents.OnMissionEndedEvent.AddNonSerializedListener(this, FOnMissionEnded);
            CampaignEvents.AfterMissionStarted.AddNonSerializedListener(this, FOnMissionStarted);
            CampaignEvents.OnHeroChangedClanEvent.AddNonSerializedListener(this, FOnClanChanged);
            CampaignEvents.AlleyClearedByPlayer.AddNonSerializedListener(this, OnAlleyClearedByPlayer);
            CampaignEvents.AlleyOccupiedByPlayer.AddNonSerializedListener(this, OnAlleyOccupiedByPlayer);
            CampaignEvents.ForceSuppliesCompletedEvent.AddNonSerializedListener(this, FOnForceSupplies);
            CampaignEvents.ForceVolunteersCompletedEvent.AddNonSerializedListener(this, FOnForceVolunteers);
            CampaignEvents.RaidCompletedEvent.AddNonSerializedListener(this, FOnRaidCompleted);
            CampaignEvents.LocationCharactersAreReadyToSpawnEvent.AddNonSerializedListener(this, FLocationCharactersAreReadyToSpawn);
        }

        private void FLocationCharactersAreReadyToSpawn(Dictionary<string, int> obj)
        {
            // Only runs in a normal campaign at night while a settlement is current; daytime
            // visits and sandbox modes spawn nothing extra.
            if (Campaign.Current.GameMode == CampaignGameMode.Campaign)
            {
                if (Campaign.Current.IsNight)
                {
                    var tempSettlementF = Settlement.CurrentSettlement;
                    if (tempSettlementF != null)
                    {
                        var locationF = CampaignMission.Current.Location;
                        // Only the settlement's "center" location gets the night patrol, so
                        // taverns, lord's halls and alleys are left unchanged.
                        if (locationF.StringId== "center")
                        {
                            /////garrison roster
                            var garBorough = tempSettlementF.Town.GarrisonParty;
                            if (garBorough != null)
                            {
                                foreach (TroopRosterElement troop in garBorough.MemberRoster.GetTroopRoster())
                                {
                                    // Only troops whose occupation is Guard are recorded, counted
                                    // as healthy men only: an entry of 20 guards with 4 wounded
                                    // adds (guard, 16).
                                    if (troop.Character.Occupation == Occupation.Guard) { _garrisonTroops.Add((troop.Character, (troop.Number - troop.WoundedNumber))); }
                                }
                            }
                              
                            // If the "npc_common" key is absent, TryGetValue leaves value at 0,
                            // and the check below then skips spawning.
                            obj.TryGetValue("npc_common", out int value);
                            if (value > 0)
                            {
                                // The patrol size follows the count of common townsfolk but is
                                // capped at five: 12 commoners give 5 guards, 3 give 3.
                                locationF.AddLocationCharacters(FourbSafeHouseSpawner.CreatePatrollingGuard, tempSettlementF.Culture, LocationCharacter.CharacterRelations.Neutral, Math.Min(value, 5));
                            }
                        }
                    }
                }
            }
        }

        private void DailyTickHeroF(Hero hero)
        {
            // Dead heroes, children and heroes out on the map get nothing.
            if (hero.IsAlive && !hero.IsChild && hero.CurrentSettlement != null)
            {
                if (hero.Clan != null && hero.Clan == Clan.PlayerClan)
                {
                    // Partnership is checked before territory, so a settlement in both lists
                    // grants the smaller 5–15 range rather than 10–35.
                    if (_partnershipList.Contains(hero.CurrentSettlement.StringId))
                    {
                        hero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(5,15));
                    }
                    else if (_territoryList.Contains(hero.CurrentSettlement.StringId))
                    {
                        hero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(10, 35));
                    }
                }
            }
        }

        private void DailyTickSetF(Settlement set)
        {
            // Only towns are handled; villages and castles pass through untouched.
            if (set.IsTown)
            {
                ///// set is in controlled territory
                if (_territoryList.Contains(set.StringId))
                {
                    /////assigned gl
                    if (_assignedGl.TryGetValue(set.StringId, out string compaGlString))
                    {
                        // Looks up the assigned gang leader by StringId among living heroes each
                        // day, rather than keeping a Hero reference.
                        var compaGl = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == compaGlString);
                        compaGl.SupporterOf = Clan.PlayerClan;
                        // Tops power up to 510 whenever it falls below 500: power 320 gets +190,
                        // back to 510, and the 500 threshold keeps it from being topped up every
                        // day.
                        if (compaGl.Power < 500f)
                        {
                            compaGl.AddPower(510f - compaGl.Power);
                        }

                        /////enemy notables
                        foreach (Hero h in set.Notables.Where(x => x.IsGangLeader && x != compaGl))
                        {
                            if (h != null)
                            {
                                /////regular gangl
                                if (_stringHeroDico.TryGetValue("pitProtectorTest", out Hero str) && h == str) { _stringHeroDico.Remove("pitProtectorTest"); }

                                /////pitProtector
                                if (_stringHeroDico.TryGetValue("pitProtector", out Hero strAdded) && h == strAdded)
                                {
                                    _stringHeroDico.Remove("pitProtector");
                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x86}You are no longer part of a stable.").ToString(), Colors.Red));
                                }

                                // SetHeroRelation sets the relation to -50 outright rather than
                                // adding to it, so repeated days keep rivals at exactly -50 with
                                // the player and the assigned leader.
                                CharacterRelationManager.SetHeroRelation(h, Hero.MainHero, -50);
                                CharacterRelationManager.SetHeroRelation(h, compaGl, -50);
                                // Cuts the rival's power down to 50: a rival at 180 loses 130.
                                // Rivals already at or below 50 are left as they are.
                                if (h.Power > 50f)
                                {
                                    float subtr = h.Power - 50f;
                                    h.AddPower(-subtr);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no assigned leader, each gang leader is sorted by its relation with
                        // the player alone.
                        foreach (Hero h in set.Notables.Where(x => x.IsGangLeader))
                        {
                            // Below 45 the leader gets the same rival treatment as above, without
                            // the relation set against an assigned leader.
                            if (h != null && h.GetRelationWithPlayer() < 45f)
                            {
                                /////regular gangl
                                if (_stringHeroDico.TryGetValue("pitProtectorTest", out Hero str) && h == str) { _stringHeroDico.Remove("pitProtectorTest"); }

                                /////pitProtector
                                if (_stringHeroDico.TryGetValue("pitProtector", out Hero strAdded) && h == strAdded) 
                                { 
                                    _stringHeroDico.Remove("pitProtector"); 
                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x86}You are no longer part of a stable.").ToString(), Colors.Red));
                                }

                                CharacterRelationManager.SetHeroRelation(h, Hero.MainHero, -50);
                                if (h.Power > 50f)
                                {
                                    float subtr = h.Power - 50f;
                                    h.AddPower(-subtr);
                                }
                            }
                            else
                            {
                                // Leaders at 45 or more become supporters of the player clan and
                                // get the same 500/510 power top-up as an assigned leader.
                                h.SupporterOf = Clan.PlayerClan;
                                if (h.Power < 500f)
                                {
                                    h.AddPower(510f - h.Power);
                                }
                            }
                        }
                    }
                }
                else///set is not controlled by the player but may be assigned a gl
                {
                    // Outside player territory, an assigned leader's relation with the player
                    // sours daily while it is at or above -10. The first day it is found below
                    // -10, the assignment is removed and the souring stops.
                    if (_assignedGl.TryGetValue(set.StringId, out string compaGlString))
                    {
                        var compaGl = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == compaGlString);
                        if (compaGl != null)
                        {
                            if (compaGl.GetRelationWithPlayer() >= -10f)
                            {
                                ChangeRelationAction.ApplyPlayerRelation(compaGl, -10, true, true);
                            }
                            else
                            {
                                _assignedGl.Remove(set.StringId);
                            }
                        }                             
                    }
                }
            }
        }

        private void FOnRaidCompleted(BattleSideEnum battleSide, RaidEventComponent eventCompo)
        {
            // Only acts when the player took part, the event has a winner and the main party is on
            // the winning side.
            if (eventCompo.MapEvent.IsPlayerMapEvent && eventCompo.MapEvent.HasWinner && eventCompo.MapEvent.Winner.IsMainPartyAmongParties())
            {
                var tempSett = eventCompo.MapEventSettlement;
                // Extortion follow-up applies only when key 93 is present in _crimeValue and the
                // raided settlement is the village in _extovillage. The village's map tracker is
                // then removed, and the raid version costs double the Honor and Mercy of the
                // lighter actions before passing 6 to AftermathExto.
                if (_crimeValue.TryGetValue(93, out int str) && _extovillage != null && tempSett == _extovillage.Settlement)
                {
                    Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_extovillage.Settlement, false);

                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -10);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -10);
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoEx01}Notable Extortion").ToString(), new TextObject("{=FoEx14}You were supposed to teach those villagers a lesson... not destroy the entire village!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                    AftermathExto(6);
                }
                // A grudge is only recorded against an owner clan that belongs to a kingdom and is
                // not a rebel clan; the clan's StringId is the key and its encyclopedia link is
                // passed as display text.
                if (tempSett.OwnerClan != null && tempSett.OwnerClan.Kingdom != null && !tempSett.OwnerClan.IsRebelClan)
                {
                    var clan = tempSett.OwnerClan;
                    ClanGrudgeChange(clan.StringId, 10, clan.EncyclopediaLinkWithName.ToString());
                }
                // A raid gives 1000 to XpFornoMercyNoHonorinParty and 30 to GetClosestStrFact,
                // twice the 500 and 15 used for forced volunteers or supplies.
                XpFornoMercyNoHonorinParty(1000f, MobileParty.MainParty.MemberRoster);
                GetClosestStrFact(30, tempSett.GetPosition2D);
            }
        }

        private void FOnForceVolunteers(BattleSideEnum battleSide, ForceVolunteersEventComponent eventCompo)
        {
            if (eventCompo.MapEvent.IsPlayerMapEvent && eventCompo.MapEvent.HasWinner && eventCompo.MapEvent.Winner.IsMainPartyAmongParties())
            {
                // Unlike the raid handler, the settlement is read from
                // MapEvent.MapEventSettlement.
                var tempSett = eventCompo.MapEvent.MapEventSettlement;
                if (_crimeValue.TryGetValue(93, out int str) && _extovillage != null && tempSett == _extovillage.Settlement)
                {
                    Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_extovillage.Settlement, false);
                    // Forcing volunteers is the lighter outcome: AftermathExto gets 2 instead of
                    // the raid's 6, and each trait loses 5 XP instead of 10.
                    AftermathExto(2);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5);
                }
                if (tempSett.OwnerClan != null && tempSett.OwnerClan.Kingdom != null && !tempSett.OwnerClan.IsRebelClan)
                {
                    var clan = tempSett.OwnerClan;
                    // The grudge added is 5, half the raid's 10.
                    ClanGrudgeChange(clan.StringId, 5, clan.EncyclopediaLinkWithName.ToString());
                }
                XpFornoMercyNoHonorinParty(500f, MobileParty.MainParty.MemberRoster);
                GetClosestStrFact(15, tempSett.GetPosition2D);
            }
        }

        private void FOnForceSupplies(BattleSideEnum battleSide, ForceSuppliesEventComponent eventCompo)
        {
            // Forced supplies use the same checks and values as forced volunteers: trait loss 5,
            // grudge 5, party XP 500, GetClosestStrFact 15.
            if (eventCompo.MapEvent.IsPlayerMapEvent && eventCompo.MapEvent.HasWinner && eventCompo.MapEvent.Winner.IsMainPartyAmongParties())
            {
                var tempSett = eventCompo.MapEvent.MapEventSettlement;
                if (_crimeValue.TryGetValue(93, out int str) && _extovillage != null && tempSett == _extovillage.Settlement)
                {
                    Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_extovillage.Settlement, false);
                    AftermathExto(2);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5);
                }
                if (tempSett.OwnerClan != null && tempSett.OwnerClan.Kingdom != null && !tempSett.OwnerClan.IsRebelClan)
                {
                    var clan = tempSett.OwnerClan;
                    ClanGrudgeChange(clan.StringId, 5, clan.EncyclopediaLinkWithName.ToString());
                }
                XpFornoMercyNoHonorinParty(500f, MobileParty.MainParty.MemberRoster);
                GetClosestStrFact(15, tempSett.GetPosition2D);
            }
        }
    }
}
