// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    // An event: its listeners are kept with their owners and called in the order they were added.
    public abstract class MbEventBase<TAction> where TAction : Delegate
    {
        protected readonly List<KeyValuePair<object, TAction>> Listeners = new List<KeyValuePair<object, TAction>>();

        /// <summary>
        /// The owner is kept with each listener, but nothing in this stub reads it, so a listener
        /// stays until its campaign's event set is dropped. The game's MbEvent also has
        /// ClearListeners(object), which removes every listener added with that owner.
        /// </summary>
        public void AddNonSerializedListener(object owner, TAction action)
        {
            Listeners.Add(new KeyValuePair<object, TAction>(owner, action));
        }

        protected List<TAction> Snapshot()
        {
            return Listeners.ConvertAll(l => l.Value);
        }
    }

    public class MbEvent : MbEventBase<Action>
    {
        public void Invoke()
        {
            foreach (Action action in Snapshot())
            {
                action();
            }
        }
    }

    public class MbEvent<T1> : MbEventBase<Action<T1>>
    {
        public void Invoke(T1 t1)
        {
            foreach (Action<T1> action in Snapshot())
            {
                action(t1);
            }
        }
    }

    public class MbEvent<T1, T2> : MbEventBase<Action<T1, T2>>
    {
        public void Invoke(T1 t1, T2 t2)
        {
            foreach (Action<T1, T2> action in Snapshot())
            {
                action(t1, t2);
            }
        }
    }

    public class MbEvent<T1, T2, T3> : MbEventBase<Action<T1, T2, T3>>
    {
        public void Invoke(T1 t1, T2 t2, T3 t3)
        {
            foreach (Action<T1, T2, T3> action in Snapshot())
            {
                action(t1, t2, t3);
            }
        }
    }

    public class MbEvent<T1, T2, T3, T4> : MbEventBase<Action<T1, T2, T3, T4>>
    {
        public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4)
        {
            foreach (Action<T1, T2, T3, T4> action in Snapshot())
            {
                action(t1, t2, t3, t4);
            }
        }
    }

    public class MbEvent<T1, T2, T3, T4, T5> : MbEventBase<Action<T1, T2, T3, T4, T5>>
    {
        public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5)
        {
            foreach (Action<T1, T2, T3, T4, T5> action in Snapshot())
            {
                action(t1, t2, t3, t4, t5);
            }
        }
    }

    public class MbEvent<T1, T2, T3, T4, T5, T6, T7> : MbEventBase<Action<T1, T2, T3, T4, T5, T6, T7>>
    {
        public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7)
        {
            foreach (Action<T1, T2, T3, T4, T5, T6, T7> action in Snapshot())
            {
                action(t1, t2, t3, t4, t5, t6, t7);
            }
        }
    }

    // The campaign's events. Each campaign has its own set, so listeners of an ended campaign are not called.
    public class CampaignEvents
    {
        public static CampaignEvents Instance => Campaign.Current.CampaignEvents;

        private readonly MbEvent<IMission> _afterMissionStarted = new MbEvent<IMission>();

        public static MbEvent<IMission> AfterMissionStarted => Instance._afterMissionStarted;

        private readonly MbEvent<Alley> _alleyClearedByPlayer = new MbEvent<Alley>();

        public static MbEvent<Alley> AlleyClearedByPlayer => Instance._alleyClearedByPlayer;

        private readonly MbEvent<Alley, TroopRoster> _alleyOccupiedByPlayer = new MbEvent<Alley, TroopRoster>();

        public static MbEvent<Alley, TroopRoster> AlleyOccupiedByPlayer => Instance._alleyOccupiedByPlayer;

        private readonly MbEvent _dailyTickEvent = new MbEvent();

        public static MbEvent DailyTickEvent => Instance._dailyTickEvent;

        private readonly MbEvent<Hero> _dailyTickHeroEvent = new MbEvent<Hero>();

        public static MbEvent<Hero> DailyTickHeroEvent => Instance._dailyTickHeroEvent;

        private readonly MbEvent<MobileParty> _dailyTickPartyEvent = new MbEvent<MobileParty>();

        public static MbEvent<MobileParty> DailyTickPartyEvent => Instance._dailyTickPartyEvent;

        private readonly MbEvent<Settlement> _dailyTickSettlementEvent = new MbEvent<Settlement>();

        public static MbEvent<Settlement> DailyTickSettlementEvent => Instance._dailyTickSettlementEvent;

        private readonly MbEvent<BattleSideEnum, ForceSuppliesEventComponent> _forceSuppliesCompletedEvent = new MbEvent<BattleSideEnum, ForceSuppliesEventComponent>();

        public static MbEvent<BattleSideEnum, ForceSuppliesEventComponent> ForceSuppliesCompletedEvent => Instance._forceSuppliesCompletedEvent;

        private readonly MbEvent<BattleSideEnum, ForceVolunteersEventComponent> _forceVolunteersCompletedEvent = new MbEvent<BattleSideEnum, ForceVolunteersEventComponent>();

        public static MbEvent<BattleSideEnum, ForceVolunteersEventComponent> ForceVolunteersCompletedEvent => Instance._forceVolunteersCompletedEvent;

        private readonly MbEvent<MenuCallbackArgs> _gameMenuOpened = new MbEvent<MenuCallbackArgs>();

        public static MbEvent<MenuCallbackArgs> GameMenuOpened => Instance._gameMenuOpened;

        private readonly MbEvent<Hero, Hero, KillCharacterAction.KillCharacterActionDetail, bool> _heroKilledEvent = new MbEvent<Hero, Hero, KillCharacterAction.KillCharacterActionDetail, bool>();

        public static MbEvent<Hero, Hero, KillCharacterAction.KillCharacterActionDetail, bool> HeroKilledEvent => Instance._heroKilledEvent;

        private readonly MbEvent<Hero, PartyBase, IFaction, EndCaptivityDetail> _heroPrisonerReleased = new MbEvent<Hero, PartyBase, IFaction, EndCaptivityDetail>();

        public static MbEvent<Hero, PartyBase, IFaction, EndCaptivityDetail> HeroPrisonerReleased => Instance._heroPrisonerReleased;

        private readonly MbEvent<PartyBase, Hero> _heroPrisonerTaken = new MbEvent<PartyBase, Hero>();

        public static MbEvent<PartyBase, Hero> HeroPrisonerTaken => Instance._heroPrisonerTaken;

        private readonly MbEvent<Hero, Hero, int, bool, ChangeRelationAction.ChangeRelationDetail, Hero, Hero> _heroRelationChanged = new MbEvent<Hero, Hero, int, bool, ChangeRelationAction.ChangeRelationDetail, Hero, Hero>();

        public static MbEvent<Hero, Hero, int, bool, ChangeRelationAction.ChangeRelationDetail, Hero, Hero> HeroRelationChanged => Instance._heroRelationChanged;

        private readonly MbEvent _hourlyTickEvent = new MbEvent();

        public static MbEvent HourlyTickEvent => Instance._hourlyTickEvent;

        private readonly MbEvent<Dictionary<string, int>> _locationCharactersAreReadyToSpawnEvent = new MbEvent<Dictionary<string, int>>();

        public static MbEvent<Dictionary<string, int>> LocationCharactersAreReadyToSpawnEvent => Instance._locationCharactersAreReadyToSpawnEvent;

        private readonly MbEvent<MapEvent> _mapEventEnded = new MbEvent<MapEvent>();

        public static MbEvent<MapEvent> MapEventEnded => Instance._mapEventEnded;

        private readonly MbEvent<MapEvent, PartyBase, PartyBase> _mapEventStarted = new MbEvent<MapEvent, PartyBase, PartyBase>();

        public static MbEvent<MapEvent, PartyBase, PartyBase> MapEventStarted => Instance._mapEventStarted;

        private readonly MbEvent<MobileParty, PartyBase> _mobilePartyDestroyed = new MbEvent<MobileParty, PartyBase>();

        public static MbEvent<MobileParty, PartyBase> MobilePartyDestroyed => Instance._mobilePartyDestroyed;

        private readonly MbEvent<CampaignGameStarter> _onAfterSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();

        public static MbEvent<CampaignGameStarter> OnAfterSessionLaunchedEvent => Instance._onAfterSessionLaunchedEvent;

        private readonly MbEvent _onGameLoadFinishedEvent = new MbEvent();

        public static MbEvent OnGameLoadFinishedEvent => Instance._onGameLoadFinishedEvent;

        private readonly MbEvent<CampaignGameStarter> _onGameLoadedEvent = new MbEvent<CampaignGameStarter>();

        public static MbEvent<CampaignGameStarter> OnGameLoadedEvent => Instance._onGameLoadedEvent;

        private readonly MbEvent<Hero, Clan> _onHeroChangedClanEvent = new MbEvent<Hero, Clan>();

        public static MbEvent<Hero, Clan> OnHeroChangedClanEvent => Instance._onHeroChangedClanEvent;

        private readonly MbEvent<Settlement> _onHideoutDeactivatedEvent = new MbEvent<Settlement>();

        public static MbEvent<Settlement> OnHideoutDeactivatedEvent => Instance._onHideoutDeactivatedEvent;

        private readonly MbEvent<IMission> _onMissionEndedEvent = new MbEvent<IMission>();

        public static MbEvent<IMission> OnMissionEndedEvent => Instance._onMissionEndedEvent;

        private readonly MbEvent<CampaignGameStarter> _onNewGameCreatedEvent = new MbEvent<CampaignGameStarter>();

        public static MbEvent<CampaignGameStarter> OnNewGameCreatedEvent => Instance._onNewGameCreatedEvent;

        private readonly MbEvent<CampaignGameStarter> _onSessionLaunchedEvent = new MbEvent<CampaignGameStarter>();

        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent => Instance._onSessionLaunchedEvent;

        private readonly MbEvent<MobileParty, Settlement> _onSettlementLeftEvent = new MbEvent<MobileParty, Settlement>();

        public static MbEvent<MobileParty, Settlement> OnSettlementLeftEvent => Instance._onSettlementLeftEvent;

        private readonly MbEvent<MobileParty, Settlement, BattleSideEnum, SiegeEngineType, bool> _onSiegeBombardmentWallHitEvent = new MbEvent<MobileParty, Settlement, BattleSideEnum, SiegeEngineType, bool>();

        public static MbEvent<MobileParty, Settlement, BattleSideEnum, SiegeEngineType, bool> OnSiegeBombardmentWallHitEvent => Instance._onSiegeBombardmentWallHitEvent;

        private readonly MbEvent<List<(ItemRosterElement, int)>, List<(ItemRosterElement, int)>, bool> _playerInventoryExchangeEvent = new MbEvent<List<(ItemRosterElement, int)>, List<(ItemRosterElement, int)>, bool>();

        public static MbEvent<List<(ItemRosterElement, int)>, List<(ItemRosterElement, int)>, bool> PlayerInventoryExchangeEvent => Instance._playerInventoryExchangeEvent;

        private readonly MbEvent<BattleSideEnum, RaidEventComponent> _raidCompletedEvent = new MbEvent<BattleSideEnum, RaidEventComponent>();

        public static MbEvent<BattleSideEnum, RaidEventComponent> RaidCompletedEvent => Instance._raidCompletedEvent;

        private readonly MbEvent<MobileParty, Settlement, Hero> _settlementEntered = new MbEvent<MobileParty, Settlement, Hero>();

        public static MbEvent<MobileParty, Settlement, Hero> SettlementEntered => Instance._settlementEntered;

        private readonly MbEvent<IFaction, IFaction, DeclareWarAction.DeclareWarDetail> _warDeclared = new MbEvent<IFaction, IFaction, DeclareWarAction.DeclareWarDetail>();

        public static MbEvent<IFaction, IFaction, DeclareWarAction.DeclareWarDetail> WarDeclared => Instance._warDeclared;

        private readonly MbEvent _weeklyTickEvent = new MbEvent();

        public static MbEvent WeeklyTickEvent => Instance._weeklyTickEvent;
    }

    // Where the host raises the campaign events.
    public class CampaignEventDispatcher
    {
        public static CampaignEventDispatcher Instance { get; } = new CampaignEventDispatcher();

        // The army overlay is a map view; there is nothing to redraw here.
        public void OnArmyOverlaySetDirty()
        {
        }

        public void OnAfterMissionStarted(IMission mission)
        {
            CampaignEvents.AfterMissionStarted.Invoke(mission);
        }

        public void OnAlleyClearedByPlayer(Alley alley)
        {
            CampaignEvents.AlleyClearedByPlayer.Invoke(alley);
        }

        public void OnAlleyOccupiedByPlayer(Alley alley, TroopRoster troops)
        {
            CampaignEvents.AlleyOccupiedByPlayer.Invoke(alley, troops);
        }

        public void OnDailyTick()
        {
            CampaignEvents.DailyTickEvent.Invoke();
        }

        public void OnDailyTickHero(Hero hero)
        {
            CampaignEvents.DailyTickHeroEvent.Invoke(hero);
        }

        public void OnDailyTickParty(MobileParty party)
        {
            CampaignEvents.DailyTickPartyEvent.Invoke(party);
        }

        public void OnDailyTickSettlement(Settlement settlement)
        {
            CampaignEvents.DailyTickSettlementEvent.Invoke(settlement);
        }

        public void OnForceSuppliesCompleted(BattleSideEnum side, ForceSuppliesEventComponent component)
        {
            CampaignEvents.ForceSuppliesCompletedEvent.Invoke(side, component);
        }

        public void OnForceVolunteersCompleted(BattleSideEnum side, ForceVolunteersEventComponent component)
        {
            CampaignEvents.ForceVolunteersCompletedEvent.Invoke(side, component);
        }

        public void OnGameMenuOpened(MenuCallbackArgs args)
        {
            CampaignEvents.GameMenuOpened.Invoke(args);
        }

        public void OnHeroKilled(Hero victim, Hero killer, KillCharacterAction.KillCharacterActionDetail detail, bool showNotification)
        {
            CampaignEvents.HeroKilledEvent.Invoke(victim, killer, detail, showNotification);
        }

        public void OnHeroPrisonerReleased(Hero prisoner, PartyBase party, IFaction capturerFaction, EndCaptivityDetail detail)
        {
            CampaignEvents.HeroPrisonerReleased.Invoke(prisoner, party, capturerFaction, detail);
        }

        public void OnHeroPrisonerTaken(PartyBase capturer, Hero prisoner)
        {
            CampaignEvents.HeroPrisonerTaken.Invoke(capturer, prisoner);
        }

        public void OnHeroRelationChanged(Hero effectiveHero, Hero effectiveHeroGainedRelationWith, int relationChange, bool showNotification, ChangeRelationAction.ChangeRelationDetail detail, Hero originalHero, Hero originalGainedRelationWith)
        {
            CampaignEvents.HeroRelationChanged.Invoke(effectiveHero, effectiveHeroGainedRelationWith, relationChange, showNotification, detail, originalHero, originalGainedRelationWith);
        }

        public void OnHourlyTick()
        {
            CampaignEvents.HourlyTickEvent.Invoke();
        }

        public void OnLocationCharactersAreReadyToSpawn(Dictionary<string, int> unusedUsablePointCount)
        {
            CampaignEvents.LocationCharactersAreReadyToSpawnEvent.Invoke(unusedUsablePointCount);
        }

        public void OnMapEventEnded(MapEvent mapEvent)
        {
            CampaignEvents.MapEventEnded.Invoke(mapEvent);
        }

        public void OnMapEventStarted(MapEvent mapEvent, PartyBase attackerParty, PartyBase defenderParty)
        {
            CampaignEvents.MapEventStarted.Invoke(mapEvent, attackerParty, defenderParty);
        }

        public void OnMobilePartyDestroyed(MobileParty mobileParty, PartyBase destroyerParty)
        {
            CampaignEvents.MobilePartyDestroyed.Invoke(mobileParty, destroyerParty);
        }

        public void OnAfterSessionLaunched(CampaignGameStarter starter)
        {
            CampaignEvents.OnAfterSessionLaunchedEvent.Invoke(starter);
        }

        public void OnGameLoadFinished()
        {
            CampaignEvents.OnGameLoadFinishedEvent.Invoke();
        }

        public void OnGameLoaded(CampaignGameStarter starter)
        {
            CampaignEvents.OnGameLoadedEvent.Invoke(starter);
        }

        public void OnHeroChangedClan(Hero hero, Clan oldClan)
        {
            CampaignEvents.OnHeroChangedClanEvent.Invoke(hero, oldClan);
        }

        public void OnHideoutDeactivated(Settlement hideout)
        {
            CampaignEvents.OnHideoutDeactivatedEvent.Invoke(hideout);
        }

        public void OnMissionEnded(IMission mission)
        {
            CampaignEvents.OnMissionEndedEvent.Invoke(mission);
        }

        public void OnNewGameCreated(CampaignGameStarter starter)
        {
            CampaignEvents.OnNewGameCreatedEvent.Invoke(starter);
        }

        public void OnSessionLaunched(CampaignGameStarter starter)
        {
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
        }

        public void OnSettlementLeft(MobileParty party, Settlement settlement)
        {
            CampaignEvents.OnSettlementLeftEvent.Invoke(party, settlement);
        }

        public void OnSiegeBombardmentWallHit(MobileParty besiegerParty, Settlement settlement, BattleSideEnum side, SiegeEngineType weapon, bool isWallCracked)
        {
            CampaignEvents.OnSiegeBombardmentWallHitEvent.Invoke(besiegerParty, settlement, side, weapon, isWallCracked);
        }

        public void OnPlayerInventoryExchange(List<(ItemRosterElement, int)> purchasedItems, List<(ItemRosterElement, int)> soldItems, bool isTrading)
        {
            CampaignEvents.PlayerInventoryExchangeEvent.Invoke(purchasedItems, soldItems, isTrading);
        }

        public void OnRaidCompleted(BattleSideEnum winnerSide, RaidEventComponent raidEvent)
        {
            CampaignEvents.RaidCompletedEvent.Invoke(winnerSide, raidEvent);
        }

        public void OnSettlementEntered(MobileParty party, Settlement settlement, Hero hero)
        {
            CampaignEvents.SettlementEntered.Invoke(party, settlement, hero);
        }

        public void OnWarDeclared(IFaction faction1, IFaction faction2, DeclareWarAction.DeclareWarDetail detail)
        {
            CampaignEvents.WarDeclared.Invoke(faction1, faction2, detail);
        }

        public void OnWeeklyTick()
        {
            CampaignEvents.WeeklyTickEvent.Invoke();
        }
    }
}
