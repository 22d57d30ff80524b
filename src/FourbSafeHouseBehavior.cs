/*
 * Runs the player's safe house in a bandit hideout as a campaign behavior. It registers campaign
 * event listeners, game menus and dialog lines, and it keeps nearly all of its state in
 * FourberieBehavior's shared static dictionaries: `_crimeValue` (keyed by numbers),
 * `_campaignTimeDictio`, `_stringIntDico` and `_stringHeroDico`. A build menu opens a map
 * conversation whose last line records the base. From the safe house menu the player gets either a
 * raid battle or a walk-around mission. The walk-around mission borrows the nearest village's
 * location complex, and the `_crimeValue[550]` flag brings the player back to the hideout
 * encounter afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Helpers;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    /// <summary>
    /// Every member is driven by campaign callbacks, menu delegates or dialog delegates. Apart from
    /// the raid flags, instance state matters little: almost everything is read from or written to
    /// FourberieBehavior's statics on each call.
    /// </summary>
    public class FourbSafeHouseBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Snapshot of the base party's roster, holding each troop and its healthy count (Number
        /// minus WoundedNumber). PrepareLadsToSpawn clears it before refilling it, so entries from
        /// an earlier roster never pile up.
        /// </summary>
        static public readonly List<(CharacterObject, int)> _listTroopsToSpawn = new List<(CharacterObject, int)>();

        /// <summary>
        /// One shared Location object that gets attached to a village's location complex whenever a
        /// walk-around mission opens. GetSceneName(biome) picks from the scene array using the
        /// index from SceneBiomeSelection: 0 by default, 1 for desert or dune terrain, 2 when the
        /// base id contains "sea". The fourth entry is never indexed by that method.
        /// </summary>
        public static Location _safehouse = new Location("fo_safehouse", new TextObject("{=FoSafHou01}Safe House"), new TextObject("{=FoSafHou01}Safe House"), 30, true, false, "CanAlways",
            "CanAlways", "CanAlways", "CanAlways", new[]
            {
                "safehouse_mountain",
                "safehouse_desert",
                "safehouse_seacoast",
                "safehouse_mountain"
            }, null);

        static public TextObject newlsf = new TextObject("\n");

        /// <summary>
        /// Set to 1 by the build menu option just before the conversation opens. fb_safestart_cond
        /// offers the opening line only while it is 1, and both closing player lines reset it to 0.
        /// It is static, so every instance shares it.
        /// </summary>
        private static int _dialogActive = 0;

        /// <summary>
        /// Raised right before a raid battle starts. encounter_after_fight_init handles the result
        /// only while it is true and clears it straight away, so each raid's outcome is processed
        /// once even if the encounter menu initializes again.
        /// </summary>
        private bool _isReadyToBeFinalizedSH;

        /// <summary>
        /// The listeners are non-serialized, so they are attached again each session; nothing is
        /// saved through them.
        /// </summary>
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, SHAddGameMenus);
            CampaignEvents.GameMenuOpened.AddNonSerializedListener(this, SHOnGaMenOpened);
            CampaignEvents.OnMissionEndedEvent.AddNonSerializedListener(this, SHOnMissionEnded);
            CampaignEvents.LocationCharactersAreReadyToSpawnEvent.AddNonSerializedListener(this, SHLocationCharactersAreReadyToSpawn);
            CampaignEvents.OnSiegeBombardmentWallHitEvent.AddNonSerializedListener(this, SHOnSiegeBombardmentWallHit);
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, SHSHourlyTickF);
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, SHDailyTickF);
            CampaignEvents.OnGameLoadFinishedEvent.AddNonSerializedListener(this, OnGameLoadFinished);
        }

        /// <summary>
        /// Saves nothing itself; the values this behavior depends on live in FourberieBehavior's
        /// static collections.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        /// <summary>
        /// When the base is a hideout, prisoners held in the base party's prison roster are folded
        /// into counter 1500 and the roster is emptied. Example: 3 prisoners and a counter of 12
        /// give 15, and the roster then holds none. A missing key reads as 0 through TryGetValue,
        /// so the first fold simply stores the prisoner count.
        /// </summary>
        private void OnGameLoadFinished()
        {
            if (FourberieBehavior._crimebase != null && FourberieBehavior._crimebase.IsHideout)
            {
                if (FourberieBehavior._crimebprty != null)
                {
                    int size = FourberieBehavior._crimebprty.PrisonRoster.TotalManCount;
                    if (size > 0)
                    {
                        FourberieBehavior._crimeValue.TryGetValue(1500, out int _prisoners);
                        FourberieBehavior._crimeValue[1500] = _prisoners + size;
                        FourberieBehavior._crimebprty.PrisonRoster.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Daily decay of counter 600. The test `40 + value &gt; 45` holds only for values above 5,
        /// and those lose 5. Example: 12 becomes 7, then 2 the next day; 5 or less is left
        /// untouched, so the decay never drives it below zero from a positive value.
        /// </summary>
        private void SHDailyTickF()
        {
            _ = FourberieBehavior._crimeValue.TryGetValue(600, out var _corrupvalue);

            // A missing key reads as 0 and fails this test, so the decay never creates key 600.
            if (40 + _corrupvalue > 45)
            {
                FourberieBehavior._crimeValue[600] = _corrupvalue - 5;
            }
        }

        /// <summary>
        /// Hourly upkeep that runs only while the player is standing in the settlement that is the
        /// current hideout base. The heal amounts come from RandomInt(0, LadsHeal() + 1),
        /// integer-divided by 5. Example: a draw of 14 gives 2 and a draw of 4 gives 0, so low
        /// draws heal nothing.
        /// </summary>
        private void SHSHourlyTickF()
        {
            if (FourberieBehavior._crimebase != null && FourberieBehavior._crimebase.IsHideout)
            {
                if (Settlement.CurrentSettlement != null && Settlement.CurrentSettlement == FourberieBehavior._crimebase)
                {
                    // Any exception from HealHeroes is swallowed here, so LadsHealRoutine and the
                    // xp grant below still run in the same tick.
                    try
                    {
                        FourberieBehavior.HealHeroes(MobileParty.MainParty, (MBRandom.RandomInt(0,
                            FourberieBehavior.LadsHeal() + 1) / 5));
                    }
                    catch
                    {
                    }

                    // A separate random draw is made for this routine, so the hero heal and the
                    // troop heal amounts are independent.
                    FourberieBehavior.LadsHealRoutine(MobileParty.MainParty,
                        (MBRandom.RandomInt(0, FourberieBehavior.LadsHeal() + 1) / 5));

                    // The xp grant happens only when the base party has more than 20 healthy
                    // members. The amount is counter 1000 divided by 10 in integer math; example:
                    // 45 gives 4.
                    if (FourberieBehavior._crimebprty.MemberRoster.TotalHealthyCount > 20)
                    {
                        FourberieBehavior.Ladsxp(MobileParty.MainParty, FourberieBehavior._crimeValue[1000] / 10);
                    }
                }
            }
        }

        /// <summary>
        /// Every bombardment hit in the campaign raises counter 600, whatever party or settlement
        /// is involved: by 1 for a normal hit, or by 10 when the wall cracks. SHDailyTickF then
        /// takes it back down by 5 per day.
        /// </summary>
        private void SHOnSiegeBombardmentWallHit(MobileParty party, Settlement settlement, BattleSideEnum battleSide,
            SiegeEngineType siegeEngine, bool isWallCracked)
        {
            var dirt = 1;
            if (isWallCracked)
            {
                dirt = 10;
            }

            _ = FourberieBehavior._crimeValue.TryGetValue(600, out var _corrupvalue);
            FourberieBehavior._crimeValue[600] = _corrupvalue+dirt;
        }

        /// <summary>
        /// Key 550 is set to 0 when OpenMissionWithSettingPreviousLocation opens the walk-around
        /// mission. Flipping it to 1 here marks that the mission is over, so the next game menu
        /// opening can send the player back to the hideout.
        /// </summary>
        private void SHOnMissionEnded(IMission obj)
        {
            if (FourberieBehavior._crimeValue.TryGetValue(550, out var dlg))
            {
                if (dlg == 0)
                {
                    if (_safehouse != null)
                    {
                        FourberieBehavior._crimeValue[550] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Completes the return from a walk-around mission. When key 550 is 1 and the player is
        /// still inside a settlement encounter, the borrowed village encounter is closed, the
        /// shared location is detached from the village complex, and a fresh settlement encounter
        /// starts with the base.
        /// </summary>
        private void SHOnGaMenOpened(MenuCallbackArgs obj)
        {
            if (FourberieBehavior._crimeValue.TryGetValue(550, out var encouterstarter))
            {
                if (_safehouse != null)
                {
                    if (encouterstarter == 1)
                    {
                        if (Settlement.CurrentSettlement != null)
                        {
                            // The village encounter is left and finished before a new one starts,
                            // because StartSettlementEncounter is called while no player encounter
                            // is active.
                            PlayerEncounter.LeaveSettlement();
                            PlayerEncounter.Finish(false);
                            _safehouse.SetOwnerComplex(null);
                            // Removing the key makes this return run once; later menu openings
                            // find no key and do nothing.
                            FourberieBehavior._crimeValue.Remove(550);
                            EncounterManager.StartSettlementEncounter(MobileParty.MainParty,
                                FourberieBehavior._crimebase);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Session launch is the point where the menus and dialogs are registered. Menus come
        /// first, because the build option targets the hideout menu and the conversation it opens
        /// needs the dialog lines below.
        /// </summary>
        private void SHAddGameMenus(CampaignGameStarter obj)
        {
            MenuSafeHouse(obj);
            AddDialogsSafeHouse(obj);
        }

        /// <summary>
        /// Registers every conversation chain used by the safe house: building, duels, the crooked
        /// trader, the intendant, emissaries and ambient lines. Each chain starts from the shared
        /// "start" token. Its condition delegate picks which non-player character says it, so these
        /// conditions must stay mutually exclusive for a given character or the priority value
        /// decides.
        /// </summary>
        private void AddDialogsSafeHouse(CampaignGameStarter obj)
        {
            // Priority 120 puts this opening above the usual 100 of other "start" lines, so it
            // wins while `_dialogActive` is 1.
            obj.AddDialogLine("start_fsafehouse", "start", "safehous_start_disc",
                "{=FoDiagm49}So, here's our great benefactor! What can I do for you, {PLAYER.NAME}?[rb:very_positive]",
                fb_safestart_cond, null, 120, null);
            obj.AddPlayerLine("safe_player_FRec1", "safehous_start_disc", "safe_talk_ask_F",
                "{=FoDiagm50}Well, that's quite simple. I need a safe and discreet place for me and my men.", null,
                null, 100, null);
            obj.AddDialogLine("safe_boss_FRec2", "safe_talk_ask_F", "safe_talk_ask_F2",
                "{=FoDiagm51}I see... Luckily for you, we got plenty of space around here. Just look around for an empty clearing or cave. Make sure the others know it's yours too.[rb:very_positive]",
                null, null, 100, null);
            // Backing out only clears `_dialogActive`; no base, level or counter is touched.
            obj.AddPlayerLine("safe_player_FRec2a", "safe_talk_ask_F2", "close_window",
                "{=FoDiaFl12}Actually, let think about it...", null, delegate { _dialogActive = 0; }, 90, null, null);
            // Accepting the offer sets the safe house level (key 560) to 1 and its xp (key 561) to
            // 0. Each key is removed before Add, because Dictionary.Add throws on a key that
            // already exists, which happens when a base is moved.
            obj.AddPlayerLine("safe_player_FRec2", "safe_talk_ask_F2", "close_window",
                "{=FoDiagm52}That's all I wanted to hear.", null, delegate
                {
                    // The settlement is captured at the start of the delegate so that both
                    // branches below assign the same one.
                    Settlement currentSettlement = Settlement.CurrentSettlement;
                    _dialogActive = 0;
                    FourberieBehavior._crimeValue.Remove(560);
                    FourberieBehavior._crimeValue.Add(560, 1);
                    FourberieBehavior._crimeValue.Remove(561);
                    FourberieBehavior._crimeValue.Add(561, 0);

                    // First base: the base party (once) and the slave counter are created. Both branches
                    // run in turn, because the second check also sees the base just set.
                    if (FourberieBehavior._crimebase == null)
                    {
                        FourberieBehavior._crimebase = currentSettlement;
                        FourberieBehavior._crimeValue.Remove(500);
                        FourberieBehavior._crimeValue.Add(500, 1);
                        // `??=` builds the virtual base party only when none exists yet, so an
                        // older party and its troops stay attached.
                        FourberieBehavior._crimebprty ??=
                            FourberieBehavior.CreateVirtualParty("fb_crimebase_party",
                                new TextObject("{=FoSafHou23}Your lads"));
                        // The slave counter is reset to 0 only when a first base is created;
                        // moving a base does not reach this line.
                        FourberieBehavior._crimeValue.Remove(1500);
                        FourberieBehavior._crimeValue.Add(1500, 0);
                        GameMenu.SwitchToMenu("hideout_fourberie");
                        FourberieBehavior.SafeHouseVM();
                    }

                    if (FourberieBehavior._crimebase != null)
                    {
                        FourberieBehavior._crimebase = currentSettlement;
                        FourberieBehavior.DeleteBase(false);
                        GameMenu.SwitchToMenu("hideout_fourberie");
                        FourberieBehavior.SafeHouseVM();
                    }

                    // The relic spot is rolled once; an existing key 557 is kept when the base
                    // moves.
                    if (!FourberieBehavior._crimeValue.ContainsKey(557))
                    {
                        SetRelicLocation();
                    }
                }, 100, null, null);

            // Companion duel offer, valid at level 2 and higher during the day (see
            // fb_safeduelcompa_cond). Its consequence stores 19 in key 552 before the player
            // chooses a difficulty; cancelling removes the key again.
            obj.AddDialogLine("duelsafe_talk", "start", "duelsafecompa_talk1",
                "{=Fov11xx01}Well boss, I hope you're in top shape, because I won't go easy on you! Or, maybe you want a harder challenge?",
                fb_safeduelcompa_cond, () =>
                {
                    int _initduelval =
                        19;
                    FourberieBehavior._crimeValue.Remove(552);
                    FourberieBehavior._crimeValue.Add(552, _initduelval);
                }, 100, null);
            // Low difficulty stores 100 in key 551, the same figure the tooltip shows as the
            // player's damage target. The dueling companion is stored under "compaDuel". One
            // attempt is taken from key 553 with a pre-decrement, so 3 becomes 2.
            // FstartEncounterDuel is hooked to ConversationEndOneShot, so the duel starts only
            // after this conversation window closes.
            obj.AddPlayerLine("fb_assduel_low", "duelsafecompa_talk1", "close_window",
                "{=Fov11xx02}Nah, let's keep it reasonable.", null, () =>
                {
                    FourberieBehavior._crimeValue.Remove(551);
                    FourberieBehavior._crimeValue.Add(551, 100);
                    Hero heroDuel = Campaign.Current.ConversationManager.OneToOneConversationHero;
                    FourberieBehavior._stringHeroDico.Remove("compaDuel");
                    FourberieBehavior._stringHeroDico.Add("compaDuel", heroDuel);
                    FourberieBehavior._crimeValue.TryGetValue(553, out var _attdayduel);
                    FourberieBehavior._crimeValue[553] = --_attdayduel;
                    Campaign.Current.ConversationManager.ConversationEndOneShot += FourberieBehavior.FstartEncounterDuel;
                }, 10, CompanionDuelLowClickable);
            // Same steps as the low option, with 200 stored in key 551.
            obj.AddPlayerLine("fb_assduel_med", "duelsafecompa_talk1", "close_window",
                "{=Fov11xx08}Yeah, I'm in the mood for a bit of a challenge today!", null, () =>
                {
                    FourberieBehavior._crimeValue.Remove(551);
                    FourberieBehavior._crimeValue.Add(551, 200);
                    Hero heroDuel = Campaign.Current.ConversationManager.OneToOneConversationHero;
                    FourberieBehavior._stringHeroDico.Remove("compaDuel");
                    FourberieBehavior._stringHeroDico.Add("compaDuel", heroDuel);
                    FourberieBehavior._crimeValue.TryGetValue(553, out var _attdayduel);
                    FourberieBehavior._crimeValue[553] = --_attdayduel;
                    Campaign.Current.ConversationManager.ConversationEndOneShot += FourberieBehavior.FstartEncounterDuel;
                }, 10, CompanionDuelMedClickable);
            // Same steps as the low option, with 300 stored in key 551.
            obj.AddPlayerLine("fb_assduel_high", "duelsafecompa_talk1", "close_window",
                "{=Fov11xx10}Let's go all out. Show me what you got!", null, () =>
                {
                    FourberieBehavior._crimeValue.Remove(551);
                    FourberieBehavior._crimeValue.Add(551, 300);
                    Hero heroDuel = Campaign.Current.ConversationManager.OneToOneConversationHero;
                    FourberieBehavior._stringHeroDico.Remove("compaDuel");
                    FourberieBehavior._stringHeroDico.Add("compaDuel", heroDuel);
                    FourberieBehavior._crimeValue.TryGetValue(553, out var _attdayduel);
                    FourberieBehavior._crimeValue[553] = --_attdayduel;
                    Campaign.Current.ConversationManager.ConversationEndOneShot += FourberieBehavior.FstartEncounterDuel;
                }, 10, CompanionDuelHighClickable);
            // Cancelling clears the value the offer line put in key 552; key 551 and the attempt
            // count are left alone.
            obj.AddPlayerLine("fb_assduel_stop", "duelsafecompa_talk1", "close_window",
                "{=FoDiaFl12}Actually, let think about it...", null, () =>
                {
                    FourberieBehavior._crimeValue.Remove(552);
                }, 90, null);
            // Offer line for the assassin master at night (fb_safeduelassa_cond). It stores 9 in
            // key 552, not the 19 used for companions.
            obj.AddDialogLine("duelsafe_talk", "start", "duelsafe_talk1",
                "{=Fov11xx11}I'm here to challenge you, for the sake of keeping both our blades sharp. If you best me, I'll impart some of my knowledge onto your agents. Now, how much of a challenge can you handle?",
                fb_safeduelassa_cond,
                () =>
                {
                    int _initduelval =
                        9;
                    FourberieBehavior._crimeValue.Remove(552);
                    FourberieBehavior._crimeValue.Add(552, _initduelval);
                }, 100, null);
            // Assassin duels have no attempt counter. Instead the time stamp under 551 starts the
            // 7-day cooldown that fb_safeduel_time reads for all three assassin options. 100 goes
            // into key 551 as with companions, and the duel starts when the conversation ends.
            obj.AddPlayerLine("fb_assduel_low", "duelsafe_talk1", "close_window",
                "{=Fov11xx02}Nah, let's keep it reasonable.", null, () =>
                {
                    FourberieBehavior._campaignTimeDictio.Remove(551);
                    FourberieBehavior._campaignTimeDictio.Add(551, CampaignTime.Now);
                    FourberieBehavior._crimeValue.Remove(551);
                    FourberieBehavior._crimeValue.Add(551, 100);
                    Campaign.Current.ConversationManager.ConversationEndOneShot += FourberieBehavior.FstartEncounterDuel;
                }, 10, AssassinDuelLowClickable);
            // As the low assassin option, with 200.
            obj.AddPlayerLine("fb_assduel_med", "duelsafe_talk1", "close_window",
                "{=Fov11xx08}Yeah, I'm in the mood for a bit of a challenge today!", null, () =>
                {
                    FourberieBehavior._campaignTimeDictio.Remove(551);
                    FourberieBehavior._campaignTimeDictio.Add(551, CampaignTime.Now);
                    FourberieBehavior._crimeValue.Remove(551);
                    FourberieBehavior._crimeValue.Add(551, 200);
                    Campaign.Current.ConversationManager.ConversationEndOneShot += FourberieBehavior.FstartEncounterDuel;
                }, 10, AssassinDuelMedClickable);
            // As the low assassin option, with 300.
            obj.AddPlayerLine("fb_assduel_high", "duelsafe_talk1", "close_window",
                "{=Fov11xx10}Let's go all out. Show me what you got!", null, () =>
                {
                    FourberieBehavior._campaignTimeDictio.Remove(551);
                    FourberieBehavior._campaignTimeDictio.Add(551, CampaignTime.Now);
                    FourberieBehavior._crimeValue.Remove(551);
                    FourberieBehavior._crimeValue.Add(551, 300);
                    Campaign.Current.ConversationManager.ConversationEndOneShot += FourberieBehavior.FstartEncounterDuel;
                }, 10, AssassinDuelHighClickable);
            obj.AddPlayerLine("fb_assduel_stop", "duelsafe_talk1", "close_window",
                "{=FoDiaFl12}Actually, let think about it...", null, () =>
                {
                    FourberieBehavior._crimeValue.Remove(552);
                }, 90, null);
            // The greeting appears only while fb_crooked_time says the trader's waiting period is
            // over. The farewell line below uses the opposite test, so the trader who just dealt
            // gets "done for the moment" the next time the player talks to him.
            obj.AddDialogLine("fb_crooked_talk", "start", "crooked_talk1",
                "{=Fov11xx14}Good day to you! You have quite an interesting business operating here.",
                fb_crookedtrader_cond, null, 100, null);
            obj.AddDialogLine("fb_crooked_talkend", "start", "crooked_end",
                "{=Fov11xx15}I think we're done for the moment.", fb_crookedtraderend_cond, null, 100, null);
            obj.AddPlayerLine("fb_crooked_talk_p1", "crooked_talk1", "crooked_talk2",
                "{=Fov11xx16}Who knows... You took a big risk by coming here. What do you want?", null, null, 10,
                null);
            obj.AddDialogLine("fb_crooked_talk1", "crooked_talk2", "crooked_talk3",
                "{=Fov11xx17}Trading of course! Listen, I need a bigger workforce urgently, what can you offer?", null,
                null, 100, null);
            // Sells a quarter of the slave count (key 1500): 50 slaves give 12 in integer
            // division. The gold paid is GetRansomValueOfSlaves(12), and PrisonersVirtualLogic
            // receives 0 and that quantity. The time stamp under 556 and a counter rise of 1
            // lengthen the next wait: fb_crooked_time needs 5 + counter days.
            obj.AddPlayerLine("fb_crooked_talk_p2", "crooked_talk3", "crooked_deal",
                "{=Fov11xx18}Well, I can sell you a few slaves.", null, () =>
                {
                    FourberieBehavior._campaignTimeDictio.Remove(556);
                    FourberieBehavior._campaignTimeDictio.Add(556, CampaignTime.Now);
                    int ratio = 4;
                    int k = 1;
                    FourberieBehavior._crimeValue.TryGetValue(1500, out var size);
                    int qty = size / ratio;
                    int val = GetRansomValueOfSlaves(qty);
                    FourberieBehavior.PrisonersVirtualLogic(0, qty);
                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, val);

                    FourberieBehavior._crimeValue.TryGetValue(556, out var _dirst);
                    FourberieBehavior._crimeValue[556] = _dirst + k;
                }, 10, SellSomeSlavesClickable);
            // Same as the previous option with ratio 2: 50 slaves give 25, paid at the same
            // per-head value.
            obj.AddPlayerLine("fb_crooked_talk_p3", "crooked_talk3", "crooked_deal",
                "{=Fov11xx21}I can sell you more than you'll need.", null, () =>
                {
                    FourberieBehavior._campaignTimeDictio.Remove(556);
                    FourberieBehavior._campaignTimeDictio.Add(556, CampaignTime.Now);
                    int ratio = 2;
                    int k = 1;
                    FourberieBehavior._crimeValue.TryGetValue(1500, out var size);
                    int qty = size / ratio;
                    int val = GetRansomValueOfSlaves(qty);
                    FourberieBehavior.PrisonersVirtualLogic(0, qty);
                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, val);

                    FourberieBehavior._crimeValue.TryGetValue(556, out var _dirst);
                    FourberieBehavior._crimeValue[556] = _dirst + k;
                }, 10, SellManySlavesClickable);
            obj.AddDialogLine("fb_crooked_talk2", "crooked_deal", "crooked_end",
                "{=Fov11xx22}Deal! Here's your money, I'll set off momentarily.", null, null, 100, null);

            // Refusing to trade still resets the time stamp and raises counter 556 by 3, so the
            // next visit waits three days longer than after a sale.
            obj.AddPlayerLine("fb_crooked_talk_p4", "crooked_talk3", "crooked_nothing",
                "{=Fov11xx23}Sorry, I don't have anything for you at the moment.", null, () =>
                {
                    FourberieBehavior._campaignTimeDictio.Remove(556);
                    FourberieBehavior._campaignTimeDictio.Add(556, CampaignTime.Now);
                    int k = 3;
                    FourberieBehavior._crimeValue.TryGetValue(556, out var _dirst);
                    FourberieBehavior._crimeValue[556] = _dirst + k;
                }, 10, NothingToSellClickable);
            obj.AddDialogLine("fb_crooked_talk3", "crooked_nothing", "crooked_end",
                "{=Fov11xx25}I see. Well, that's a pity. Maybe another time then...", null, null, 100, null);

            // Extortion pays half of RegionWealth. The cast binds before the division, so 1001.7
            // becomes 1001 and then 500. Raising counter 556 by 10 reaches the value of 10 or more
            // at which the Manage and Walk around options can start the night mercenary raid once
            // fb_crooked_time allows.
            obj.AddPlayerLine("fb_crooked_talk_p5", "crooked_talk3", "crooked_payfee",
                "{=Fov11xx26}Oh, I won't be selling you anything. Rather, I think you should pay ME so you can get out of this place alive!",
                null, () =>
                {
                    FourberieBehavior._campaignTimeDictio.Remove(556);
                    FourberieBehavior._campaignTimeDictio.Add(556, CampaignTime.Now);
                    int k = 10;
                    float wealth = FourberieBehavior.RegionWealth();
                    int val = (int)wealth / 2;
                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, val);

                    FourberieBehavior._crimeValue.TryGetValue(556, out var _dirst);
                    FourberieBehavior._crimeValue[556] = _dirst + k;
                }, 10, ExtortTraderClickable);
            obj.AddDialogLine("fb_crooked_talk4", "crooked_payfee", "crooked_end",
                "{=FoEx27}You will regret this![ib:agressive][if:convo_furious]", null, null, 100, null);

            obj.AddPlayerLine("slave_talk_p1", "crooked_end", "close_window",
                "{=Fov11xx28}As you wish.", null, null, 100, null);

            // Entry line for the intendant character. Several replies return to "start", and that
            // token re-runs the start conditions, so the intendant greets again and the menu
            // reopens.
            obj.AddDialogLine("fb_intend_talk", "start", "intend_talk1",
                "{=Fov11xx29}No time to talk boss... Got plenty of work to do...", fb_intendant_cond, null, 100,
                null);
            // Shows the upgrade list as an inquiry, then goes back to the intendant's greeting.
            obj.AddPlayerLine("intend_talk_p1", "intend_talk1", "start",
                "{=Fov11xx30}Tell me more about the upgrades planned for this place.", null, () => { SHupgradesStatus(); }, 100,
                null);
            // The stash is the base party's own ItemRoster, so items placed here belong to that
            // party.
            obj.AddPlayerLine("intend_talk_p2", "intend_talk1", "start", "{=Fov11xx31}Let me check the stash.", null,
                () => { InventoryManager.OpenScreenAsStash(FourberieBehavior._crimebprty.ItemRoster); }, 100,
                null);
            obj.AddPlayerLine("intend_talk_p3", "intend_talk1", "intend_talk2",
                "{=Fov11xx32}Tell me more about the mining business.", null, null, 100, null);
            obj.AddPlayerLine("intend_talk_p4", "intend_talk1", "intend_talk3",
                "{=Fov11xx33}Any other money makers you can tell me about?",
                null, null, 100, null);
            obj.AddDialogLine("fb_intend_talk1", "intend_talk2", "start",
                "{=Fov11xx34}The demand for stone is stable, and the market doesn't care how we get it... Wars, sieges in particular, are good for business...",
                null, null, 100, null);
            obj.AddDialogLine("fb_intend_talk2", "intend_talk3", "start",
                "{=Fov11xx35}Sometimes crooked traders with specific requests show up. I don't have time, nor the skills to deal with them, so I'll leave them to you boss.",
                null, null, 100, null);
            obj.AddPlayerLine("intend_talk_p5", "intend_talk1", "close_window", "{=Fov11xx36}Never mind.", null, null,
                100, null);
            // Both relic lines use text variables that fb_intendantRelic_cond fills as it runs.
            // Because that condition is checked again for the reply, the NPC text is set just
            // before it is shown. Neither line appears until key 557 exists.
            obj.AddPlayerLine("intend_talk_p6", "intend_talk1", "intend_talk4", "{RELPLAYER}", fb_intendantRelic_cond,
                null, 100, null);
            obj.AddDialogLine("fb_intend_talk3", "intend_talk4", "start", "{RELNPC}", fb_intendantRelic_cond, null,
                100, null);

            obj.AddDialogLine("fb_emi_talk", "start", "emi_talk1",
                "{=Fov11xx37}They say crime doesn't pay, but you seem to prove otherwise...", fb_emi_cond, null, 100,
                null);
            // Resets key 554 to 0 and then opens a trade screen on FourberieBehavior's `_stash`,
            // creating an empty roster first if there is none. The clickable check also stores the
            // conversation agent in `_asstarget` (see EmissaryStrengthClickable).
            obj.AddPlayerLine("emi_talk_p1", "emi_talk1", "emi_talk2", "{=Fov11xx38}I have some stuff that may interest you...", null,
                () =>
                {
                    if (FourberieBehavior._stash == null)
                    {
                        FourberieBehavior._stash = new ItemRoster();
                    }

                    FourberieBehavior._crimeValue.Remove(554);
                    FourberieBehavior._crimeValue.Add(554, 0);

                    InventoryManager.OpenScreenAsStash(FourberieBehavior._stash);
                }, 100, EmissaryStrengthClickable);
            // Opens the party screen, where only troops that pass IsTroopTransferable can move.
            // The done-button condition and the done handler come from FourbBanditBehavior, and
            // the screen is labelled with the settlement culture's name.
            obj.AddPlayerLine("emi_talk_p2", "emi_talk1", "emi_talk2", "{=Fov11xx39}I have a few prisoners to give away…", fb_emi_cond,
                () =>
                {
                    PartyScreenManager.OpenScreenWithCondition(FourberieBehavior.IsTroopTransferable,
                        FourbBanditBehavior.GiveAwayDoneButtonCondition, FourbBanditBehavior.GiveAwayOnDoneClicked, null,
                        PartyScreenLogic.TransferState.NotTransferable, PartyScreenLogic.TransferState.Transferable,
                        Settlement.CurrentSettlement.Culture.Name,
                        100);
                }, 100, EmissaryStrengthClickable);
            obj.AddDialogLine("fb_emi_talk2", "emi_talk2", "emi_talk3",
                "{=Fov11xx40}Our strength wouldn't mean much without your support.", fb_emi_cond, null, 100, null);
            obj.AddPlayerLine("emi_talk_p3", "emi_talk3", "start", "{=Fov11xx41}It's a win-win situation.", null, null, 100,
                null);
            obj.AddPlayerLine("emi_talk_p4", "emi_talk1", "close_window",
                "{=Fov11xx42}Sorry, I don't have anything for you at the moment.", null, null, 100, null, null);

            obj.AddDialogLine("fb_slave_talk", "start", "slave_talk1",
                "{=Fov11xx43}Am I a slave or am I free? I guess it depends on how I myself see it...", fb_slave_cond,
                null, 100, null);
            obj.AddPlayerLine("slave_talk_p1", "slave_talk1", "close_window", "{=Fov11xx44}I don't think so.", null,
                null, 100,
                null);


            obj.AddDialogLine("fb_lads_talk", "start", "lads_talk1", "{=Fov11xx45}Hey boss, doing my best here!",
                fb_lads_cond, null,
                100, null);
            obj.AddPlayerLine("lads_talk_p1", "lads_talk1", "close_window", "{=Fov11xx46}I can see that.", null, null,
                100, null);

            obj.AddDialogLine("fb_night_talk", "start", "night_talk1",
                "{=Fov11xx47}Nothing like some good food after a good day of crime, right boss? Good to see you with us!",
                fb_safenight_cond, null, 100, null);
            obj.AddPlayerLine("night_talk_p1", "night_talk1", "close_window", "{=FoDiaFl11}Aye, I couldn't agree more!",
                null, null, 100,
                null);

            // Shown at level 1 only (fb_safeduelNG_cond); the duel lines themselves require level
            // 2 or more.
            obj.AddDialogLine("fb_safelvl1_talk", "start", "safelvl1_talk1",
                "{=Fov11xx48}Hey boss, there's enough space over there to make a training field. Can't wait to cross swords with you!",
                fb_safeduelNG_cond, null, 100, null);
            obj.AddPlayerLine("safelvl1_talk_p1", "safelvl1_talk1", "close_window", "{=Fov11xx49}Sounds great!",
                null, null, 100,
                null);

            obj.AddDialogLine("fb_enfo_talk", "start", "enfo_talk1",
                "{=Fov11xx50}Sometimes it's good to just sit down and take time to think about what we've gotta do...",
                fb_safenfo_cond, null, 100, null);
            // Opens the scheme room view and then returns to the enforcer's greeting.
            obj.AddPlayerLine("enfo_talk_p1", "enfo_talk1", "start", "{=Fov11xx51}Indeed, let's have a talk...", null,
                () => { FourberieBehavior.SchemeRoomVM(); }, 100, null);
            obj.AddPlayerLine("enfo_talk_p2", "enfo_talk1", "close_window", "{=Fov11xx52}You might be right, but not now.",
                null, null, 100, null);
        }

        /// <summary>
        /// Stores a random roll, MBRandom.RandomInt(1, 5), under key 557. Every caller checks that
        /// the key is missing first, so an existing relic spot is never rolled again. Key 557
        /// holding 10 is treated elsewhere as the relic being held.
        /// </summary>
        private void SetRelicLocation()
        {
            var locationn = MBRandom.RandomInt(1, 5);
            FourberieBehavior._crimeValue.Remove(557);
            FourberieBehavior._crimeValue.Add(557, locationn);
        }

        /// <summary>
        /// Adds the menu tree: the build option, the safe house menu with Manage, Walk around, Hide
        /// and Leave, the wait menu, and the post-battle encounter menu.
        /// </summary>
        private void MenuSafeHouse(CampaignGameStarter obj)
        {
            // Shown in the hideout menu at any hideout that is not the current base; EstabHid_cond
            // decides whether it is enabled.
            obj.AddGameMenuOption("hideout_fourberie", "safe_fourberie",
                "{=FoSafHou02}Build a safe house.", EstabHid_cond,
                _ =>
                {
                    // Set before the conversation opens, so the first dialog condition checked
                    // (fb_safestart_cond) sees it.
                    _dialogActive = 1;
                    // Looks for a non-hero ManAtArms of level 26 from the settlement's culture to
                    // speak for the bandits. If no such troop exists, any ManAtArms of that
                    // culture is used instead.
                    var convBandit = CharacterObject.All.FirstOrDefault(t =>
                        !t.IsHero && t.Occupation == Occupation.ManAtArms && t.Level == 26 &&
                        t.Culture == Settlement.CurrentSettlement.Culture);
                    if (convBandit == null)
                    {
                        convBandit = CharacterObject.All.FirstOrDefault(t =>
                            !t.IsHero && t.Occupation == Occupation.ManAtArms &&
                            t.Culture == Settlement.CurrentSettlement.Culture);
                    }

                    // A town base has to be abandoned first, so a confirmation comes before the
                    // conversation. A hideout base cannot get here, because EstabHid_cond disables
                    // the option in that case.
                    if (FourberieBehavior._crimebase != null && FourberieBehavior._crimebase.IsTown)
                    {
                        InformationManager.ShowInquiry(
                            new InquiryData(
                                new TextObject("{=FoSafHou33}A difficult choice.").ToString(),
                                new TextObject("{=FoSafHou34}Do you want to abandon your base at {BASE}? You will keep your troops and warehouse supplies, but will lose all upgrades.")
                                    .SetTextVariable("BASE", FourberieBehavior._crimebase.ToString()).ToString(),
                                true, true, new TextObject("{=FoCom29}Let's do it!").ToString(),
                                new TextObject("{=FoCom26}Wait a second!").ToString(), () =>
                                {
                                    CampaignMapConversation.OpenConversation(
                                        new ConversationCharacterData(CharacterObject.PlayerCharacter,
                                            null), new ConversationCharacterData(convBandit, null));
                                },
                                () => { }
                            ), true);
                    }
                    else
                    {
                        CampaignMapConversation.OpenConversation(
                            new ConversationCharacterData(CharacterObject.PlayerCharacter,
                                null), new ConversationCharacterData(convBandit, null));
                    }
                }, false, 1);

            // The text is a single variable, INTRO, filled by safehouse_OnInit each time the menu
            // opens.
            obj.AddGameMenu("safehouse_menu", "{=NoTXT}{INTRO}", safehouse_OnInit);

            // The same entry appears in both the hideout menu and the outside menu; SafeHouse_cond
            // shows it only at the current base.
            obj.AddGameMenuOption("hideout_fourberie", "hide_visitsafe", "{=FoSafHou01}Safe House",
                SafeHouse_cond,
                _ => { GameMenu.SwitchToMenu("safehouse_menu"); }, false, 1);
            obj.AddGameMenuOption("hideout_place", "outside_visitsafe", "{=FoSafHou01}Safe House",
                SafeHouse_cond,
                _ => { GameMenu.SwitchToMenu("safehouse_menu"); }, false, 1);
            // Manage picks one of three outcomes in order. First comes a bandit raid: relation
            // with the settlement culture at or below the critical value, daytime, and a last
            // bandit raid (stamp 5500) more than 12 hours ago; a missing stamp skips this raid.
            // Next comes the night mercenary raid. Otherwise the management view opens.
            obj.AddGameMenuOption("safehouse_menu", "hide_managesafe", "{=Fov11xx53}Manage",
                SafeHouse_cond,
                _ =>
                {
                    CultureObject faction = Settlement.CurrentSettlement.Culture;
                    // A culture with no stored relation reads as 0.
                    FourberieBehavior._stringIntDico.TryGetValue(faction.StringId, out var _settrelation);
                    if (_settrelation <= FourbBanditBehavior._banditsRelationCritical && Campaign.Current.IsDay &&
                        FourberieBehavior._campaignTimeDictio.TryGetValue(5500, out var _decayschck) &&
                        _decayschck.ElapsedHoursUntilNow > 12)
                    {
                        BanditsRelEncounterStart();
                    }
                    else
                    {
                        FourberieBehavior._crimeValue.TryGetValue(556, out var _crookedtiming);
                        // Raid preconditions: the player is not wounded, the party has at least 20
                        // healthy members, it is night, counter 556 is at least 10 and the trader
                        // waiting period is over.
                        if (!Hero.MainHero.IsWounded && MobileParty.MainParty.MemberRoster.TotalHealthyCount >= 20
                            && Campaign.Current.IsNight &&
                            _crookedtiming >= 10 && fb_crooked_time())
                        {
                            CrookedEncounterStart();
                        }
                        else
                        {
                            // Adds the gap between current morale and 100 to recent-event morale.
                            // Example: morale 70 adds 30.
                            float morale = 100 - MobileParty.MainParty.Morale;
                            MobileParty.MainParty.RecentEventsMorale = MobileParty.MainParty.RecentEventsMorale + morale;
                            // The squared distance of 100 means bandit parties within 10 map
                            // units; each one is told not to attack the main party, passing 96.
                            foreach (var mobileParty in MobileParty.AllBanditParties.Where(x =>
                                         x.Position2D.DistanceSquared(MobileParty.MainParty.Position2D) <= 100f))
                            {
                                mobileParty.Ai.SetDoNotAttackMainParty(96);
                            }

                            // The old view layer is removed before a new one is built, so the
                            // management screen is not stacked twice.
                            FourberieBehavior.DeleteVMLayer();
                            FourberieBehavior.SafeHouseVM();
                        }
                    }
                }, false, 1);
            // Walk around also checks for raids before opening the scene. Key 560 is filled with
            // level 1 when missing so that the mission always gets a level. The bandit raid here
            // needs only daytime and a relation at or below the critical value.
            obj.AddGameMenuOption("safehouse_menu", "hide_safehouse_visit", "{=Fov11xx54}Walk around",
                SafehouseOnCondition,
                _ =>
                {
                    if (!FourberieBehavior._crimeValue.TryGetValue(560, out var _relictnum))
                    {
                        FourberieBehavior._crimeValue.Add(560, 1);
                        _relictnum = 1;
                    }

                    CultureObject faction = Settlement.CurrentSettlement.Culture;
                    FourberieBehavior._stringIntDico.TryGetValue(faction.StringId, out var _settrelation);
                    if (Campaign.Current.IsDay && _settrelation <= FourbBanditBehavior._banditsRelationCritical)
                    {
                        BanditsRelEncounterStart();
                    }
                    else
                    {
                        FourberieBehavior._crimeValue.TryGetValue(556, out var _crookedtiming);
                        if (!Hero.MainHero.IsWounded && MobileParty.MainParty.MemberRoster.TotalHealthyCount >= 20
                            && Campaign.Current.IsNight &&
                            _crookedtiming >= 10 && fb_crooked_time())
                        {
                            CrookedEncounterStart();
                        }
                        else
                        {
                            // Makes sure a relic spot exists before the scene spawns.
                            if (!FourberieBehavior._crimeValue.ContainsKey(557))
                            {
                                SetRelicLocation();
                            }

                            // The biome is worked out from the terrain and the base id, then used
                            // both to pick the scene and to set FourbSafeHouseController's biome.
                            var biome = SceneBiomeSelection();
                            OpenMissionWithSettingPreviousLocation("fo_safehouse", _relictnum, biome);
                        }
                    }
                }, false, 0);

            // Opened by the raid starters before their battle; when it initializes after the
            // mission it settles the result.
            obj.AddGameMenu("safehouse_encounter", "", encounter_after_fight_init);

            // Hiding sets every bandit follower to hold and patrol around this settlement, ignored
            // by others for 3 days. The main party is made invisible and ignored for 3 hours. Key
            // 9 is set to 1 and is removed again by "Stop waiting".
            obj.AddGameMenuOption("safehouse_menu", "safehouse_wait",
                "{=FoCom54}Hide here for some time", safehouse_wait_cond,
                _ =>
                {
                    if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                    {
                        foreach (var nearbylads in FourberieBehavior._banditsFollowers)
                        {
                            nearbylads.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3));
                            nearbylads.Ai.SetDoNotMakeNewDecisions(true);
                            nearbylads.Ai.SetMoveModeHold();
                            nearbylads.Ai.SetMovePatrolAroundSettlement(Settlement.CurrentSettlement);
                        }
                    }

                    // Removed before Add so that a repeat never hits an existing key.
                    FourberieBehavior._crimeValue.Remove(9);
                    FourberieBehavior._crimeValue.Add(9, 1);

                    MobileParty.MainParty.IsVisible = false;
                    MobileParty.MainParty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(3f));
                    GameMenu.SwitchToMenu("hide_wait_fmenus2");
                }, false, -1);

            obj.AddWaitGameMenu("hide_wait_fmenus2", "{=FoSafHou03}You are waiting in your safe house...",
                game_menu_settlement_wait_on_init,
                null, null, delegate { }, GameMenu.MenuAndOptionType.WaitMenuHideProgressAndHoursOption);
            // Reverses the hide: clears key 9, makes the party visible again, stops waiting and
            // goes back to the safe house menu.
            obj.AddGameMenuOption("hide_wait_fmenus2", "wait_leave", "{=UqDNAZqM}Stop waiting", FourberieBehavior.BackCondition,delegate
                {
                    FourberieBehavior._crimeValue.Remove(9);
                    MobileParty.MainParty.IsVisible = true;
                    PlayerEncounter.Current.IsPlayerWaiting = false;
                    GameMenu.SwitchToMenu("safehouse_menu");
                }, true);

            // The exit depends on relation: above the critical value it returns to the player's
            // hideout menu, otherwise to the outside hideout menu.
            obj.AddGameMenuOption("safehouse_menu", "hide_safehouse_back",
                "{=FoCom09}Leave", BackOnCondition,
                _ =>
                {
                    CultureObject faction = Settlement.CurrentSettlement.Culture;
                    FourberieBehavior._stringIntDico.TryGetValue(faction.StringId, out var _settrelation);
                    if (_settrelation > FourbBanditBehavior._banditsRelationCritical)
                    {
                        GameMenu.SwitchToMenu("hideout_fourberie");
                    }
                    else
                    {
                        GameMenu.SwitchToMenu("hideout_place");
                    }
                },
                true, 5);
        }

        /// <summary>
        /// Always shown; it only sets the wait icon.
        /// </summary>
        private static bool safehouse_wait_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Wait;
            return true;
        }

        private void game_menu_settlement_wait_on_init(MenuCallbackArgs args)
        {
            if (PlayerEncounter.Current != null)
            {
                PlayerEncounter.Current.IsPlayerWaiting = true;
            }

            PlayerEncounter.Current.IsPlayerWaiting = false;
        }

        /// <summary>
        /// Reads the terrain under the main party's navigation face: desert or dune gives 1. A base
        /// whose StringId contains "sea" gives 2 whatever the terrain, and anything else gives 0.
        /// The result is also written to FourbSafeHouseController._biomeMission for the mission
        /// code.
        /// </summary>
        private int SceneBiomeSelection()
        {
            int biome = 0;
            TerrainType currentTerrainTye =
                Campaign.Current.MapSceneWrapper.GetFaceTerrainType(MobileParty.MainParty.CurrentNavigationFace);
            if (currentTerrainTye == TerrainType.Desert || currentTerrainTye == TerrainType.Dune)
            {
                biome = 1;
            }

            if (FourberieBehavior._crimebase.StringId.Contains("sea"))
            {
                biome = 2;
            }

            FourbSafeHouseController._biomeMission = biome;
            return biome;
        }

        /// <summary>
        /// Mercenary raid. The only inquiry button starts a defence battle at the safe house scene.
        /// </summary>
        private void CrookedEncounterStart()
        {
            InformationManager.ShowInquiry(
                new InquiryData(
                    new TextObject("{=Fov11xx55}Intruders!").ToString(),
                    new TextObject("{=Fov11xx56}A small army has been spotted nearby. It's too late to gather the lads (most of them are drunk anyway). You'll have to defend the place with your own men!")
                        .ToString(),
                    true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "",
                    () =>
                    {
                        // Type 1 tells PlayerEncounterResult to handle the outcome as a mercenary
                        // raid.
                        _safeHouseEncounterType = 1;
                        // Counter 556 is removed, so the next trader starts from a counter of 0
                        // and waits 5 days from the new time stamp. Key 5560 is also reset to 0.
                        FourberieBehavior._crimeValue.Remove(556);
                        FourberieBehavior._crimeValue.Remove(5560);
                        FourberieBehavior._crimeValue.Add(5560, 0);
                        FourberieBehavior._campaignTimeDictio.Remove(556);
                        FourberieBehavior._campaignTimeDictio.Add(556, CampaignTime.Now);
                        // The intruders are four groups of unmounted mercenaries of level 21 or
                        // higher: two of RandomInt(5, 7) and two of RandomInt(20, 22). Each group
                        // is a random character that matches its predicate.
                        MobileParty fbparty = MobileParty.CreateParty("hide_intruders_party", null);
                        fbparty.SetCustomName(new TextObject("Bounty hunters"));
                        fbparty.MemberRoster.AddToCounts(
                            CharacterObject.All.GetRandomElementWithPredicate(t =>
                                t.Occupation == Occupation.Mercenary && !t.IsMounted && t.Level >= 21),
                            MBRandom.RandomInt(5, 7));
                        fbparty.MemberRoster.AddToCounts(
                            CharacterObject.All.GetRandomElementWithPredicate(t =>
                                t.Occupation == Occupation.Mercenary && !t.IsMounted && !t.IsRanged && t.Level == 21),
                            MBRandom.RandomInt(20, 22));
                        fbparty.MemberRoster.AddToCounts(
                            CharacterObject.All.GetRandomElementWithPredicate(t =>
                                t.Occupation == Occupation.Mercenary && !t.IsMounted && t.Level == 21),
                            MBRandom.RandomInt(20, 22));
                        fbparty.MemberRoster.AddToCounts(
                            CharacterObject.All.GetRandomElementWithPredicate(t =>
                                t.Occupation == Occupation.Mercenary && !t.IsMounted && !t.IsRanged && t.Level >= 21),
                            MBRandom.RandomInt(5, 7));
                        // Marked as a quest party with AI off and hidden, so it never moves on the
                        // map; it exists only to be the enemy side of this encounter.
                        fbparty.SetPartyUsedByQuest(true);
                        fbparty.Ai.DisableAi();
                        fbparty.IsVisible = false;
                        // Gives the party the looters bandit clan.
                        Clan randomDest = Clan.BanditFactions.FirstOrDefault(t => t.Culture.StringId == "looters");
                        fbparty.ActualClan = randomDest;
                        // The encounter must be restarted against the new party before
                        // StartBattle. The menu is activated and the flag raised first, so
                        // encounter_after_fight_init processes the battle once the mission closes.
                        PlayerEncounter.RestartPlayerEncounter(PartyBase.MainParty, fbparty.Party);
                        // Kept so that PlayerEncounterResult can remove the party afterwards.
                        FourberieBehavior._FourbParty = fbparty;
                        GameMenu.ActivateGameMenu("safehouse_encounter");
                        _isReadyToBeFinalizedSH = true;
                        PlayerEncounter.StartBattle();
                        var biome = SceneBiomeSelection();
                        CampaignMission.OpenBattleMission(_safehouse.GetSceneName(biome));
                    },
                    null, ""), true);
        }

        /// <summary>
        /// Bandit raid. Its size scales with the player's own healthy troops after
        /// TakeLadsFromTroopRoster has run.
        /// </summary>
        private void BanditsRelEncounterStart()
        {
            InformationManager.ShowInquiry(
                new InquiryData(
                    new TextObject("{=Fov11xx55}Intruders!").ToString(),
                    new TextObject("{=Fov128x022}The bandits seem to no longer tolerate your presence near their hideout. Prepare to defend yourself!")
                        .ToString(),
                    true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "",
                    () =>
                    {
                        // Type 2 tells PlayerEncounterResult to handle the outcome as a bandit
                        // raid. The 5500 stamp stops Manage from starting another bandit raid
                        // within 12 hours.
                        _safeHouseEncounterType = 2;
                        FourberieBehavior._campaignTimeDictio.Remove(5500);
                        FourberieBehavior._campaignTimeDictio.Add(5500, CampaignTime.Now);
                        FourbSafeHouseSpawner.TakeLadsFromTroopRoster();
                        // Counted after TakeLadsFromTroopRoster, so the enemy size depends on the
                        // main party's roster at that moment.
                        int ladsqty = MobileParty.MainParty.MemberRoster.TotalHealthyCount;
                        int ladsdiv = ladsqty / 3;
                        Settlement actualSett = Settlement.CurrentSettlement;
                        CultureObject setCult = actualSett.Culture;
                        // Uses the bandit clan with the settlement's culture; the party name is
                        // that culture's name.
                        Clan banditClan =
                            Clan.BanditFactions.FirstOrDefault(x => x.Culture != null && x.Culture == setCult);

                        FourberieBehavior._crimeValue.Remove(556);
                        FourberieBehavior._crimeValue.Remove(5560);
                        FourberieBehavior._crimeValue.Add(5560, 0);
                        FourberieBehavior._campaignTimeDictio.Remove(556);
                        FourberieBehavior._campaignTimeDictio.Add(556, CampaignTime.Now);
                        var fbparty = MobileParty.CreateParty("hide_intruders_party", null);
                        fbparty.SetCustomName(new TextObject(setCult.Name.ToString()));
                        // Groups of levels 11, 16 and 21 each get Math.Max(healthy / 3, 10) plus
                        // 5, 3 and 1, and one level-26 troop is added. Example: 45 healthy gives
                        // 15, so 20 + 18 + 16 + 1 = 55; 12 healthy gives 4, raised to 10, so 15 +
                        // 13 + 11 + 1 = 40.
                        fbparty.MemberRoster.AddToCounts(
                            CharacterObject.All.GetRandomElementWithPredicate(t =>
                                t.Occupation == Occupation.ManAtArms && t.Culture == setCult && t.Level == 11),
                            Math.Max(ladsdiv, 10) + 5);
                        fbparty.MemberRoster.AddToCounts(
                            CharacterObject.All.GetRandomElementWithPredicate(t =>
                                t.Occupation == Occupation.ManAtArms && t.Culture == setCult && t.Level == 16),
                            Math.Max(ladsdiv, 10) + 3);
                        fbparty.MemberRoster.AddToCounts(
                            CharacterObject.All.GetRandomElementWithPredicate(t =>
                                t.Occupation == Occupation.ManAtArms && t.Culture == setCult && t.Level == 21),
                            Math.Max(ladsdiv, 10) + 1);
                        fbparty.MemberRoster.AddToCounts(
                            CharacterObject.All.GetRandomElementWithPredicate(t =>
                                t.Occupation == Occupation.ManAtArms && t.Culture == setCult && t.Level == 26),
                            1);
                        fbparty.SetPartyUsedByQuest(true);
                        fbparty.Ai.DisableAi();
                        fbparty.IsVisible = false;
                        fbparty.ActualClan = banditClan;
                        PlayerEncounter.RestartPlayerEncounter(PartyBase.MainParty, fbparty.Party);
                        FourberieBehavior._FourbParty = fbparty;
                        GameMenu.ActivateGameMenu("safehouse_encounter");
                        _isReadyToBeFinalizedSH = true;
                        PlayerEncounter.StartBattle();
                        var biome = SceneBiomeSelection();
                        CampaignMission.OpenBattleMission(_safehouse.GetSceneName(biome));
                    },
                    null, ""), true);
        }

        /// <summary>
        /// 0 means no raid, 1 a mercenary raid and 2 a bandit raid; PlayerEncounterResult reads it
        /// to choose the outcome.
        /// </summary>
        private int _safeHouseEncounterType = 0;

        /// <summary>
        /// The winner is read from the battle before FinalizeBattle runs; then the flag is cleared
        /// so the menu does not finalize again.
        /// </summary>
        private void encounter_after_fight_init(MenuCallbackArgs args)
        {
            if (_isReadyToBeFinalizedSH)
            {
                var ladsWIN = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
                PlayerEncounter.Current.FinalizeBattle();
                PlayerEncounterResult(ladsWIN);
                _isReadyToBeFinalizedSH = false;
            }
        }

        /// <summary>
        /// Removes the spawned enemy party and finishes the encounter before showing any outcome.
        /// </summary>
        private void PlayerEncounterResult(bool hasPlayerwonf)
        {
            if (FourberieBehavior._FourbParty != null)
            {
                FourberieBehavior._FourbParty.RemoveParty();
            }

            PlayerEncounter.Finish();

            if (_safeHouseEncounterType == 1)
            {
                _safeHouseEncounterType = 0;
                if (hasPlayerwonf)
                {
                    InformationManager.ShowInquiry(
                        new InquiryData(
                            new TextObject("{=Fov11xx57}Suspicious").ToString(),
                            new TextObject("{=Fov11xx58}You and your men managed to counter the attack. There were no survivors left, so you couldn't determine who hired those mercenaries or how they located your safe house...")
                                .ToString(),
                            true, false, new TextObject("{=FoSchRm23}Those bastards!").ToString(), "",
                            () => { },
                            null, ""), true);
                }
                else
                {
                    InformationManager.ShowInquiry(
                        new InquiryData(
                            new TextObject("{=Fov11xx59}Confusion").ToString(),
                            new TextObject("{=Fov11xx60}Hopefully your lads and the nearby bandits manage to drive off any lurking mercenaries. Unfortunately, in the chaos, your slaves didn't miss the opportunity to escape...")
                                .ToString(),
                            true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "",
                            () =>
                            {
                                // A lost mercenary raid costs half the slave count in integer
                                // division: 30 gives 15, and 1 gives 0.
                                int k = 2;
                                FourberieBehavior._crimeValue.TryGetValue(1500, out var size);
                                int qty = size / k;
                                FourberieBehavior.PrisonersVirtualLogic(0, qty);

                                InformationManager.DisplayMessage(new InformationMessage(
                                    new TextObject("{=Fov11xx61}You lost {QTY} slaves.").SetTextVariable("QTY", qty)
                                        .ToString(), Colors.Red));
                            },
                            null, ""), true);
                }
            }
            else if (_safeHouseEncounterType == 2)
            {
                if (hasPlayerwonf)
                {
                    InformationManager.ShowInquiry(
                        new InquiryData(
                            new TextObject("{=FoGaTr09}Relation is important").ToString(),
                            new TextObject("{=Fov128x023}You and your men managed to counter the attack. However, the security of your safe house is compromised... The bandits will not give up so easily...")
                                .ToString(),
                            true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "",
                            () => { },
                            null, ""), true);
                }
                else
                {
                    // A lost bandit raid calls HideoutDeactivatedF on the base.
                    FourberieBehavior.HideoutDeactivatedF(FourberieBehavior._crimebase);
                }
            }
        }

        /// <summary>
        /// Shown only at the current base; the Manage icon is set either way.
        /// </summary>
        private static bool SafeHouse_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Manage;
            if (FourberieBehavior._crimebase != null && Settlement.CurrentSettlement == FourberieBehavior._crimebase)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hidden at the current base. Otherwise it is disabled in two cases: relation with the
        /// settlement culture below the high value (a missing relation counts as 0), or a base that
        /// already sits in a hideout. When both apply, the later tooltip, about the existing base,
        /// replaces the first.
        /// </summary>
        private static bool EstabHid_cond(MenuCallbackArgs args)
        {
            if (FourberieBehavior._crimebase != null && FourberieBehavior._crimebase == Settlement.CurrentSettlement)
            {
                return false;
            }

            {
                args.optionLeaveType = GameMenuOption.LeaveType.ShowMercy;
                bool disable = false;
                bool enable = true;
                var tooltip = new TextObject("OK");
                CultureObject faction = Settlement.CurrentSettlement.Culture;
                FourberieBehavior._stringIntDico.TryGetValue(faction.StringId, out var _settrelation);
                if (_settrelation < FourbBanditBehavior._banditsRelationHigh)
                {
                    disable = true;
                    enable = false;
                    tooltip = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.")
                        .SetTextVariable("LIMITREL", FourbBanditBehavior._banditsRelationHigh)
                        .SetTextVariable("GANGLEAD", faction.Name.ToString());
                }

                if (FourberieBehavior._crimebase != null && FourberieBehavior._crimebase.IsHideout)
                {
                    disable = true;
                    enable = false;
                    tooltip = new TextObject("{=FoSafHou39}You already have a safe house in another hideout. Abandon that one first if you want to build a new one here.");
                }
                return MenuHelper.SetOptionProperties(args, enable, disable, tooltip);
            }
        }

        /// <summary>
        /// Limits the build conversation to the map conversation opened from the hideout menu: the
        /// flag must be set, the player must be in a hideout and no mission may be running.
        /// </summary>
        private bool fb_safestart_cond()
        {
            if (_dialogActive != 1)
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            if (!Settlement.CurrentSettlement.IsHideout)
            {
                return false;
            }

            if (Mission.Current != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Companion duel offer: daytime, key 550 present (only during a walk-around visit), level
        /// 2 or more and the safe house location in the current complex. A mission must be running,
        /// and the speaker must be a companion hero other than the stored "enforcer".
        /// </summary>
        private bool fb_safeduelcompa_cond()
        {
            if (!Campaign.Current.IsDay)
            {
                return false;
            }

            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            if (!FourberieBehavior._crimeValue.TryGetValue(560, out var _relictnum))
            {
                return false;
            }

            // Level 1 is ruled out here; that level gets the training-field hint from
            // fb_safeduelNG_cond.
            if (_relictnum < 2)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out var enforcer);
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (!convCompa.IsHero)
            {
                return false;
            }

            if (convCompa.HeroObject == enforcer || !convCompa.HeroObject.IsPlayerCompanion)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The same checks as fb_safeduelcompa_cond except that the level must be exactly 1, so
        /// companions then speak the training-field hint and never the duel offer.
        /// </summary>
        private bool fb_safeduelNG_cond()
        {
            if (!Campaign.Current.IsDay)
            {
                return false;
            }

            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            if (!FourberieBehavior._crimeValue.TryGetValue(560, out var _relictnum))
            {
                return false;
            }

            if (_relictnum != 1)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out var enforcer);
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (!convCompa.IsHero)
            {
                return false;
            }

            if (convCompa.HeroObject == enforcer || !convCompa.HeroObject.IsPlayerCompanion)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the days left of the 7-day assassin cooldown, or 0 when it has expired. Elapsed
        /// days since stamp 551 are rounded to one decimal: 2.34 days gives 2.3, which returns 4.7;
        /// 7 or more returns 0.
        /// </summary>
        private double fb_safeduel_time()
        {
            int timerefractory = 7;
            FourberieBehavior._campaignTimeDictio.TryGetValue(551, out var clasm);
            double elapsedtime = Math.Round((double)clasm.ElapsedDaysUntilNow, 1);
            double waittime = timerefractory - elapsedtime;
            if (elapsedtime < timerefractory)
            {
                return waittime;
            }

            return 0;
        }

        /// <summary>
        /// The trader returns after 5 + counter 556 days since stamp 556. Example: counter 3 with a
        /// stamp 6 days old needs 8 days, so this returns false.
        /// </summary>
        private bool fb_crooked_time()
        {
            FourberieBehavior._crimeValue.TryGetValue(556, out var _crookedtiming);
            int timerefractory = 5 + _crookedtiming;
            FourberieBehavior._campaignTimeDictio.TryGetValue(556, out var _dirtytiming);
            if (_dirtytiming.ElapsedDaysUntilNow < timerefractory)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// At night, during a visit, for the character whose StringId is exactly
        /// "fb_assassin_master".
        /// </summary>
        private bool fb_safeduelassa_cond()
        {
            if (!Campaign.Current.IsNight)
            {
                return false;
            }

            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (convCompa.StringId != "fb_assassin_master")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ambient evening line for any companion hero during a visit.
        /// </summary>
        private bool fb_safenight_cond()
        {
            if (!Campaign.Current.IsNight)
            {
                return false;
            }

            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (!convCompa.IsHero)
            {
                return false;
            }

            if (!convCompa.HeroObject.IsPlayerCompanion)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Daytime line reserved for the hero stored as "enforcer".
        /// </summary>
        private bool fb_safenfo_cond()
        {
            if (!Campaign.Current.IsDay)
            {
                return false;
            }

            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out var enforcer);
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (!convCompa.IsHero)
            {
                return false;
            }

            if (convCompa.HeroObject != enforcer)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches any character whose StringId contains "fb_crooked", but only when the waiting
        /// period is over. fb_crookedtraderend_cond matches the same characters when it is not.
        /// </summary>
        private bool fb_crookedtrader_cond()
        {
            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            if (!fb_crooked_time())
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (!convCompa.StringId.Contains("fb_crooked"))
            {
                return false;
            }

            return true;
        }

        private bool fb_crookedtraderend_cond()
        {
            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            if (fb_crooked_time())
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (!convCompa.StringId.Contains("fb_crooked"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches the two beggar templates of the current settlement's culture, which the slave
        /// spawners evidently use.
        /// </summary>
        private bool fb_slave_cond()
        {
            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            Settlement faction = Settlement.CurrentSettlement;
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (convCompa != faction.Culture.Beggar && convCompa != faction.Culture.FemaleBeggar)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches only the character whose StringId is "fb_intendant".
        /// </summary>
        private bool fb_intendant_cond()
        {
            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (convCompa.StringId != "fb_intendant")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Besides returning whether key 557 exists, fills the RELPLAYER and RELNPC text variables
        /// that the two relic dialog lines display. A value of 10 selects the relic-held lines and
        /// any other value selects the rumor lines.
        /// </summary>
        private bool fb_intendantRelic_cond()
        {
            if (FourberieBehavior._crimeValue.TryGetValue(557, out var _playrrelicknowledge))
            {
                if (_playrrelicknowledge != 10)
                {
                    MBTextManager.SetTextVariable("RELPLAYER",
                        new TextObject(
                            "{=Fov123x78}I've heard the bandits talking about some kind of old relic, do you know anything about this?"),
                        false);
                    MBTextManager.SetTextVariable("RELNPC",
                        new TextObject(
                            "{=Fov123x79}Perhaps they're referring to Bulla's Brand. Bulla Felix was a famous brigand- a true king of bandits, outcasts, and the like. It was said that whoever held the relic would spread relentless fervor amongst their men in battle. And apparently the relic is hidden somewhere around here... Pah, quite a waste of time if you ask me."),
                        false);
                }
                else
                {
                    MBTextManager.SetTextVariable("RELPLAYER", new TextObject("{=Fov123x80}About Bulla's Brand..."),
                        false);
                    MBTextManager.SetTextVariable("RELNPC",
                        new TextObject(
                            "{=Fov123x81}Huh, so the legend was true after all... You've got your hands on quite a powerful relic. With this in your posession, Bulla Felix's spirit will inspire any bandits fighting alongside you."),
                        false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Non-hero Soldier or ManAtArms characters in the scene get this line.
        /// </summary>
        private bool fb_lads_cond()
        {
            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (convCompa.IsHero)
            {
                return false;
            }

            if (convCompa.Occupation != Occupation.Soldier && convCompa.Occupation != Occupation.ManAtArms)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Emissaries are ManAtArms agents whose action set name contains "_unarmed_guard". This
        /// tells them apart from the ManAtArms lads, who also pass fb_lads_cond.
        /// </summary>
        private bool fb_emi_cond()
        {
            if (!FourberieBehavior._crimeValue.TryGetValue(550, out var mssn))
            {
                return false;
            }

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            CharacterObject convCompa = CharacterObject.OneToOneConversationCharacter;
            // The agent is read before the location and mission checks, so it is used even in
            // conversations that fail those checks.
            Agent oto = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
            string actionName = oto.ActionSet.GetName();
            Location locTrain = Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("fo_safehouse");
            if (locTrain == null)
            {
                return false;
            }

            if (Mission.Current == null)
            {
                return false;
            }

            if (convCompa.Occupation != Occupation.ManAtArms ||
                !actionName.Contains("_unarmed_guard"))
            {
                return false;
            }

            return true;
        }

        private static bool BackOnCondition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }

        /// <summary>
        /// Disabled, with a tooltip, while the player's party belongs to an army.
        /// </summary>
        private bool SafehouseOnCondition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Mission;
            bool disable = false;
            bool enable = true;
            var tooltip = new TextObject("OK");
            if (Hero.MainHero.PartyBelongedTo.Army != null)
            {
                disable = true;
                enable = false;
                tooltip = new TextObject("{=FoCom65}Not available while in an army.");
            }

            return MenuHelper.SetOptionProperties(args, enable, disable, tooltip);
        }

        /// <summary>
        /// Uses the hideout's wait mesh as the menu background and fills INTRO for the menu text.
        /// </summary>
        private static void safehouse_OnInit(MenuCallbackArgs args)
        {
            Settlement faction = Settlement.CurrentSettlement;
            args.MenuContext.SetBackgroundMeshName(faction.Hideout.WaitMeshName);
            TextObject fbintroText =
                new TextObject(
                    "{=Fov11xx62}Formerly, a fort was built at the top of a pass. It protected the upper valley and the trade route that ran through it, but the road gradually fell out of use, and the fort with it. Over time, the fortifications fell to ruins. For decades the place remained unoccupied, until a group of brigands settled there. The place offered ideal protection: the river provided access to drinking water, while the rugged terrain and the caves that dotted the mountain formed an easily defendable natural shelter.");
            MBTextManager.SetTextVariable("INTRO", fbintroText);
        }

        /// <summary>
        /// Fills the safe house scene when its characters are ready to spawn. Half the base party's
        /// healthy troops are split into guards and idlers using counter 1000 as a percentage. Half
        /// the slave count is split into partying and banditry groups using counter 1001. Example:
        /// 40 healthy gives 20; with 30, guards get 20·70/100 = 14 and idlers 6. Integer division
        /// can drop one: 20 at 33 gives 13 + 6.
        /// </summary>
        public void SHLocationCharactersAreReadyToSpawn(Dictionary<string, int> unusedUsablePointCount)
        {
            if (Settlement.CurrentSettlement != null &&
                CampaignMission.Current.Location.StringId == "fo_safehouse")
            {
                // Spawned lads and slaves use the nearest village's culture for their look; the
                // special characters use the settlement's own culture.
                Settlement ordinarySettl = SettlementHelper.FindNearestVillage();
                int k = unusedUsablePointCount.Count();
                FourberieBehavior._crimeValue.TryGetValue(560, out var _relictnum);
                int lads_guarding = 0;
                int lads_hangout = 0;
                int lads_hangout_wounded = 0;
                int lads_hangout_banditry = 0;
                int slave_healthy = 0;
                int lads_partying = 0;
                if (FourberieBehavior._crimebprty != null)
                {
                    // Refreshes the troop snapshot that the spawner callbacks draw from.
                    PrepareLadsToSpawn(FourberieBehavior._crimebprty);
                    int k2 = 2;
                    int lads_healthy = FourberieBehavior._crimebprty.MemberRoster.TotalHealthyCount / k2;
                    // Here `slave_healthy` keeps the full count; only `slave_healthy2` is halved.
                    // The trader check below compares the full count with 50.
                    FourberieBehavior._crimeValue.TryGetValue(1500, out slave_healthy);
                    int slave_healthy2 = slave_healthy / k2;
                    lads_hangout_wounded = FourberieBehavior._crimebprty.MemberRoster.TotalWounded;
                    FourberieBehavior._crimeValue.TryGetValue(1000, out var _corrny);
                    FourberieBehavior._crimeValue.TryGetValue(1001, out var _banditryny);

                    lads_guarding = lads_healthy * (100 - _corrny) / 100;
                    lads_hangout = lads_healthy * _corrny / 100;
                    lads_partying = slave_healthy2 * (100 - _banditryny) / 100;
                    lads_hangout_banditry = slave_healthy2 * _banditryny / 100;
                }

                #region Standard Animations + Non Cultural animations

                if (Campaign.Current.IsDay)
                {
                    if (FourberieBehavior._supportedBandits.Any())
                    {
                        FourbSafeHouseSpawner.AddEmissariesToSafehouse(_safehouse, "fb_emissary");
                    }

                    // The main hero counts as one of the party's heroes, so this needs at least
                    // one other hero in the party.
                    if (MobileParty.MainParty.MemberRoster.TotalHeroes > 1)
                    {
                        FourbSafeHouseSpawner.AddCompanionsAndClanMembersToSafehouse(_safehouse, "fb_clanmember");
                    }

                    // The trader spawns by day at level 2 or more, with over 50 slaves, after the
                    // waiting period and while counter 556 is under 10. At 10 or more the night
                    // raid takes over instead.
                    if (_relictnum >= 2 && slave_healthy > 50 && fb_crooked_time())
                    {
                        FourberieBehavior._crimeValue.TryGetValue(556, out var _dirst);
                        if (_dirst<10)
                        {
                            _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateCrookedTrader,
                                Settlement.CurrentSettlement.Culture,
                                LocationCharacter.CharacterRelations.Neutral, 1);
                        }
                    }

                    FourbSafeHouseSpawner.AddIntendantToSafehouse(_safehouse, "fb_architect");
                }
                else //Evening / Night
                {
                    if (FourberieBehavior._supportedBandits.Any())
                    {
                        FourbSafeHouseSpawner.AddEmissariesToSafehouse(_safehouse, "fb_evening");
                    }

                    if (MobileParty.MainParty.MemberRoster.TotalHeroes > 1)
                    {
                        FourbSafeHouseSpawner.AddCompanionsAndClanMembersToSafehouse(_safehouse, "fb_evening");
                    }
                    
                    // The assassin master needs a clan tier above 1 and level 3 or more.
                    if (Hero.MainHero.Clan.Tier > 1 && _relictnum > 2)
                    {
                        _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateMasterAssassin,
                            Settlement.CurrentSettlement.Culture,
                            LocationCharacter.CharacterRelations.Neutral, 1);
                    }
                }

                #endregion
                
                #region LadSlave Placements

                //Day or night
                if (lads_guarding > 0)
                {
                    // Guards fill the "fb_lads_guarding" spots first, then patrol spots, then
                    // relax spots, each capped by the free points. Example: 14 guards with 8, 4
                    // and 10 points gives 8, 4 and 2.
                    int ltglgal = 0;
                    int ltgppl = 0;
                    if (unusedUsablePointCount.TryGetValue("fb_lads_guarding", out var traininglads) &&
                        traininglads > 0)
                    {
                        ltglgal = Math.Min(lads_guarding, traininglads);
                        _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateGuarding,
                            ordinarySettl.Culture,
                            LocationCharacter.CharacterRelations.Neutral, ltglgal);
                    }

                    lads_guarding = lads_guarding - ltglgal;
                    //Guarding Patrolling
                    if (lads_guarding > 0 && unusedUsablePointCount.TryGetValue("sp_guard_patrol", out var ardd) &&
                        ardd > 0)
                    {
                        ltgppl = Math.Min(lads_guarding, ardd);
                        _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreatePatrollingGuard,
                            ordinarySettl.Culture,
                            LocationCharacter.CharacterRelations.Neutral, ltgppl);
                    }

                    lads_guarding = lads_guarding - ltgppl;
                    if (lads_guarding > 0 && unusedUsablePointCount.TryGetValue("fb_lads", out var ysads) &&
                        ysads > 0)
                    {
                        _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateLadsRelax,
                            ordinarySettl.Culture,
                            LocationCharacter.CharacterRelations.Neutral, Math.Min(lads_guarding, ysads));
                    }
                }

                // Wounded lads have only one kind of spot; those beyond its point count are not
                // placed.
                if (lads_hangout_wounded > 0)
                {
                    int ltgwlad = 0;
                    if (unusedUsablePointCount.TryGetValue("fb_lads_wounded",
                            out var wounded) &&
                        wounded > 0)
                    {
                        ltgwlad = Math.Min(lads_hangout_wounded, wounded);
                        _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateWoundedLads,
                            ordinarySettl.Culture,
                            LocationCharacter.CharacterRelations.Neutral, ltgwlad);
                    }
                }

                if (lads_hangout > 0)
                {
                    if (unusedUsablePointCount.TryGetValue("fb_lads_banditry", out var banditry) &&
                        banditry > 0)
                    {
                        _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateBanditry,
                            ordinarySettl.Culture,
                            LocationCharacter.CharacterRelations.Neutral, Math.Min(lads_hangout, banditry));
                    }
                }


                // By day, the partying group serves and the banditry group carries goods first,
                // with any overflow working.
                if (Campaign.Current.IsDay)
                {
                    //Day placement time
                    if (lads_partying > 0 &&
                        unusedUsablePointCount.TryGetValue("fb_slave_serving", out var slaver) &&
                        slaver > 0)
                    {
                        _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateSlaveServing,
                            ordinarySettl.Culture,
                            LocationCharacter.CharacterRelations.Neutral, Math.Min(lads_partying, slaver));
                    }

                    if (lads_hangout_banditry > 0)
                    {
                        int lthbly = 0;
                        if (unusedUsablePointCount.TryGetValue("fb_slave_carry", out var iack) &&
                            iack > 0)
                        {
                            lthbly = Math.Min(lads_hangout_banditry, iack);
                            _safehouse.AddLocationCharacters(
                                FourbSafeHouseSpawner.CreateVillageManCarryingStuff,
                                ordinarySettl.Culture,
                                LocationCharacter.CharacterRelations.Neutral, lthbly);
                        }

                        lads_hangout_banditry = lads_hangout_banditry - lthbly;
                        if (lads_hangout_banditry > 0 &&
                            unusedUsablePointCount.TryGetValue("fb_slave_worker",
                                out var gensrant) &&
                            gensrant > 0)
                        {
                            _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateSlaveWorker,
                                ordinarySettl.Culture,
                                LocationCharacter.CharacterRelations.Neutral,
                                Math.Min(lads_hangout_banditry, gensrant));
                        }
                    }
                }
                else
                {
                    // At night the partying group fills tavern-wench spots, then dancer spots.
                    // When any dancer is placed, every free musician spot is filled too, whatever
                    // the group size.
                    if (lads_partying > 0)
                    {
                        int ltplolt = 0;
                        if (unusedUsablePointCount.TryGetValue("sp_tavern_wench", out var wench) &&
                            wench > 0)
                        {
                            ltplolt = Math.Min(lads_partying, wench);
                            _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateTavernWench,
                                ordinarySettl.Culture,
                                LocationCharacter.CharacterRelations.Neutral, ltplolt);
                        }

                        lads_partying = lads_partying - ltplolt;
                        int ltpdcr = 0;
                        if (lads_partying > 0 &&
                            unusedUsablePointCount.TryGetValue("npc_dancer", out var _dancer) &&
                            _dancer > 0)
                        {
                            ltpdcr = Math.Min(lads_partying, _dancer);
                            _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateDancer,
                                ordinarySettl.Culture,
                                LocationCharacter.CharacterRelations.Neutral, ltpdcr);

                            if (unusedUsablePointCount.TryGetValue("musician", out var _musician) &&
                                _musician > 0)
                            {
                                _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateMusician,
                                    ordinarySettl.Culture,
                                    LocationCharacter.CharacterRelations.Neutral, _musician);
                            }
                        }

                        lads_partying = lads_partying - ltpdcr;
                    }

                    // What is left goes to night-slave spots, capped by the banditry group size
                    // and the free points.
                    if ((lads_partying > 0 ? lads_partying : 0) + lads_hangout_banditry > 0)
                    {
                        if (unusedUsablePointCount.TryGetValue("fb_nightslave",
                                out var _night) &&
                            _night > 0)
                        {
                            _safehouse.AddLocationCharacters(FourbSafeHouseSpawner.CreateSlaveWorkerNight,
                                ordinarySettl.Culture,
                                LocationCharacter.CharacterRelations.Neutral,
                                Math.Min(lads_hangout_banditry, _night));
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Prices slaves as the ransom of the first non-hero tier-5 character, multiplied by the
        /// quantity. Example: a value of 300 for 12 slaves gives 3600; a quantity of 0 gives 0.
        /// </summary>
        static int GetRansomValueOfSlaves(int qty)
        {
            CharacterObject foo = CharacterObject.All.FirstOrDefault(x => x.IsHero == false && x.Tier == 5);
            int val = Campaign.Current.Models.RansomValueCalculationModel.PrisonerRansomValue(foo, Hero.MainHero);
            return val * qty;
        }


        /// <summary>
        /// Records each roster entry's character with its healthy count for spawning; wounded
        /// troops are left out.
        /// </summary>
        public static void PrepareLadsToSpawn(MobileParty mobileParty)
        {
            _listTroopsToSpawn.Clear();
            foreach (var currentt in mobileParty.MemberRoster.GetTroopRoster())
            {
                _listTroopsToSpawn.Add((currentt.Character, currentt.Number - currentt.WoundedNumber));
            }
        }

        /// <summary>
        /// Only companions with a relation of 40 or less can gain, and then just +1 and only when
        /// RandomInt(0, 10) returns more than 5.
        /// </summary>
        public static void GainRelationCompa(Hero compa)
        {
            float nowrel = compa.GetRelationWithPlayer();
            if (nowrel <= 40 && MBRandom.RandomInt(0, 10) > 5)
            {
                ChangeRelationAction.ApplyPlayerRelation(compa, 1);
            }
        }


        /// <summary>
        /// Shows the upgrades as one selection list. Key 560 is the level: above 1 it enables
        /// entries 2–4 and above 2 it enables entries 5–8. The level-2 xp entry, with a 1500
        /// target, is shown while the level is below 2. The level-3 entry, with a 4000 target, is
        /// shown while it is not 3. Both read xp from key 561.
        /// </summary>
        static public void SHupgradesStatus()
        {
            FourberieBehavior._crimeValue.TryGetValue(560, out var _relictnum);
            FourberieBehavior._crimeValue.TryGetValue(561, out var _crimexp);
            
            List<InquiryElement> elements = new List<InquiryElement>();
            elements.Add(new InquiryElement("0",
                    new TextObject("{=Fov123x224}Stone mining").ToString(),
                    imageIdentifier: null,
                    true,
                    new TextObject("{=Fov123x225}The mine allows basic daily income. Assign more slaves for more income. Profit is also impacted by global warfare.")
                        .ToString())
            );
            elements.Add(new InquiryElement("1",
                new TextObject("{=Fov123x226}Bandit faction emissaries").ToString(),
                imageIdentifier: null,
                true,
                new TextObject("{=Fov123x227}Any bandit faction with at least 500 strength will leave an emissary in your safe house.")
                    .ToString())
            );
            if (_relictnum < 2)
            {
                elements.Add(new InquiryElement("20",
                    new TextObject("{=Fov123x228}Level {VAL}").SetTextVariable("VAL", 2).ToString(),
                    imageIdentifier: null,
                    true,
                    new TextObject("{=Fov11xx63}{LVLXP} / {NEXT} xp").SetTextVariable("LVLXP", _crimexp)
                        .SetTextVariable("NEXT", 1500).ToString())
                );
            }

            elements.Add(new InquiryElement("2",
                new TextObject("{=Fov123x229}Slave dormitory").ToString(),
                imageIdentifier: null,
                (_relictnum > 1),
                new TextObject("{=Fov123x230}Slightly reduces slave escape and death rate.")
                    .ToString())
            );
            elements.Add(new InquiryElement("3",
                    new TextObject("{=Fov123x231}Small farm").ToString(),
                    imageIdentifier: null,
                    (_relictnum > 1),
                    new TextObject("{=Fov123x232}Serving will now produce a small amount of food.")
                        .ToString())
            );
            elements.Add(new InquiryElement("4",
                new TextObject("{=Fov123x233}Training field").ToString(),
                imageIdentifier: null,
                (_relictnum > 1),
                new TextObject("{=Fov123x234}Allows you to duel your companions for xp and fun.")
                    .ToString())
            );
            if (_relictnum != 3)
            {
                elements.Add(new InquiryElement("30",
                    new TextObject("{=Fov123x228}Level {VAL}").SetTextVariable("VAL", 3).ToString(),
                    imageIdentifier: null,
                    true,
                    new TextObject("{=Fov11xx63}{LVLXP} / {NEXT} xp").SetTextVariable("LVLXP", _crimexp)
                        .SetTextVariable("NEXT", 4000).ToString())
                );
            }

            elements.Add(new InquiryElement("5",
                new TextObject("{=Fov123x235}Assassin trial").ToString(),
                imageIdentifier: null,
                (_relictnum > 2),
                new TextObject("{=Fov123x236}The Assassin Master appears at night (Clan tier 2 required). Challenge him if you dare.")
                    .ToString())
            );
            elements.Add(new InquiryElement("6",
                new TextObject("{=Fov123x237}Improved dormitory").ToString(),
                imageIdentifier: null,
                (_relictnum > 2),
                new TextObject("{=Fov123x230}Slightly reduces slave escape and death rate.")
                    .ToString())
            );
            elements.Add(new InquiryElement("7",
                new TextObject("{=Fov123x238}Infirmary").ToString(),
                imageIdentifier: null,
                (_relictnum > 2),
                new TextObject("{=Fov123x239}Increases the maximum healing rate of your lads. The cost of -Heal your wounds- is halved.")
                    .ToString())
            );
            elements.Add(new InquiryElement("8",
                new TextObject("{=Fov123x240}Cranes").ToString(),
                imageIdentifier: null,
                (_relictnum > 2),
                new TextObject("{=Fov123x241}Improve the efficiency of the mine.")
                    .ToString())
            );
            string titleText = new TextObject("{=Fov12xx71}Current level is {VAL}").SetTextVariable("VAL", _relictnum)
                .ToString();
            string descriptionText = new TextObject("{=Fov12xx88}The safe house has 3 levels. Daily xp is based on the number of slaves assigned to Serving (1 slave serving = +{XP}xp per day).")
                .SetTextVariable("XP", 1).ToString();
            string doneLabel = new TextObject("{=DM6luo3c}Continue").ToString();
            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(titleText, descriptionText, elements, true, 1, 1,
                    doneLabel, null, (List<InquiryElement> args) =>
                    {
                        // Closing without a selection changes nothing.
                        if (args == null || !args.Any())
                        {
                            return;
                        }

                        InformationManager.HideInquiry();
                        string upgradeId = args.Select(element => element.Identifier as string).First();
                        int upgradeIndex = int.Parse(upgradeId);
                    }, null, ""));
        }

        /// <summary>
        /// Gets the nearest village's location complex and, through reflection on its private
        /// `_locations` dictionary, registers the shared `_safehouse` there. Any earlier entry is
        /// removed first so that Add does not throw. A village encounter is then started so the
        /// mission can open from that complex, and key 550 is set to 0 so that mission end and the
        /// next menu opening bring the player back.
        /// </summary>
        private static void OpenMissionWithSettingPreviousLocation(string missionLocationId, int lvl, int biome)
        {
            Settlement oldSettlement = SettlementHelper.FindNearestVillage();
            LocationComplex oldLocationComplex = oldSettlement.LocationComplex;
            FieldInfo oldFieldLocation = oldLocationComplex.GetType()
                .GetField("_locations", BindingFlags.NonPublic | BindingFlags.Instance);
            var fieldValue =
                (Dictionary<string, Location>)oldFieldLocation.GetValue(oldLocationComplex);
            if (fieldValue.ContainsKey("fo_safehouse"))
            {
                fieldValue.Remove("fo_safehouse");
            }

            // The location's owner must be this complex, because the mission takes its settlement
            // context from the complex.
            _safehouse.SetOwnerComplex(oldLocationComplex);
            fieldValue.Add("fo_safehouse", _safehouse);
            if (oldFieldLocation != null)
            {
                oldFieldLocation.SetValue(oldLocationComplex, fieldValue);
            }

            FourberieBehavior._crimeValue.Remove(550);
            FourberieBehavior._crimeValue.Add(550, 0);
            PlayerEncounter.LocationEncounter = new VillageEncounter(oldSettlement);
            EncounterManager.StartSettlementEncounter(MobileParty.MainParty, oldSettlement);
            // NextLocation is read back through the complex, so it is the `_safehouse` just added.
            // Next and previous locations are cleared after the mission opens so later menus do
            // not reuse them.
            Campaign.Current.GameMenuManager.NextLocation =
                oldLocationComplex.GetLocationWithId(missionLocationId);
            CreateAndOpenMissionController(Campaign.Current.GameMenuManager.NextLocation, lvl, biome);
            Campaign.Current.GameMenuManager.NextLocation = null;
            Campaign.Current.GameMenuManager.PreviousLocation = null;
        }

        /// <summary>
        /// Opens the village mission only for the "fo_safehouse" location. Level 0 uses an empty
        /// scene level, and levels 1–3 use "civilian level_N". Any other level or location returns
        /// null.
        /// </summary>
        public static IMission CreateAndOpenMissionController(Location nextLocation, int lvl, int biome,
            Location previousLocation = null, CharacterObject talkToChar = null, string playerSpecialSpawnTag = null)
        {
            IMission mission = null;
            if (nextLocation.StringId == "fo_safehouse")
            {
                if (lvl == 0)
                {
                    mission = SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(biome), nextLocation,
                        talkToChar, "");
                }
                else if (lvl == 1)
                {
                    mission = SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(biome), nextLocation,
                        talkToChar, "civilian level_1");
                }
                else if (lvl == 2)
                {
                    mission = SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(biome), nextLocation,
                        talkToChar, "civilian level_2");
                }
                else if (lvl == 3)
                {
                    mission = SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(biome), nextLocation,
                        talkToChar, "civilian level_3");
                }
            }

            return mission;
        }


        #region Assassin Duels
        
        /// <summary>
        /// Disabled while the 7-day cooldown runs, with the remaining days formatted to one
        /// decimal. Otherwise the tooltip shows a damage target of 100 against 100, one assassin
        /// trained, and one attempt per week.
        /// </summary>
        private bool AssassinDuelLowClickable(out TextObject explanation)
        {
            double timetodu = fb_safeduel_time();
            if (timetodu != 0)
            {
                explanation = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).")
                    .SetTextVariable("WAITCHCK", timetodu.ToString("0.0"));
                return false;
            }

            string win = new TextObject("{=Fov129x053}Total damage to win: You {VAL} - Opponent {VAL2}.")
                .SetTextVariable("VAL", 100)
                .SetTextVariable("VAL2", 100).ToString();
            string rwd = new TextObject("{=Fov11xx12}+{QTY} assassin(s) trained.")
                .SetTextVariable("QTY", 1).ToString();
            string cnd = new TextObject("{=Fov11xx05}{TRY} attempt(s) per {TIME}.")
                .SetTextVariable("TRY", 1).SetTextVariable("TIME", "week").ToString();
            explanation = new TextObject("{=Fov11xx13}{HLT}{newline}{RWD}{newline}{COND}")
                .SetTextVariable("HLT", win).SetTextVariable("RWD", rwd).SetTextVariable("COND", cnd);
            return true;
        }

        /// <summary>
        /// As the low option, with a damage target of 200 and 2 assassins.
        /// </summary>
        private bool AssassinDuelMedClickable(out TextObject explanation)
        {
            double timetodu = fb_safeduel_time();
            if (timetodu != 0)
            {
                explanation = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).")
                    .SetTextVariable("WAITCHCK", timetodu.ToString("0.0"));
                return false;
            }

            string win = new TextObject("{=Fov129x053}Total damage to win: You {VAL} - Opponent {VAL2}.")
                .SetTextVariable("VAL", 200)
                .SetTextVariable("VAL2", 100).ToString();
            string rwd = new TextObject("{=Fov11xx12}+{QTY} assassin(s) trained.")
                .SetTextVariable("QTY", 2).ToString();
            string cnd = new TextObject("{=Fov11xx05}{TRY} attempt(s) per {TIME}.")
                .SetTextVariable("TRY", 1).SetTextVariable("TIME", "week").ToString();
            explanation = new TextObject("{=Fov11xx13}{HLT}{newline}{RWD}{newline}{COND}")
                .SetTextVariable("HLT", win).SetTextVariable("RWD", rwd).SetTextVariable("COND", cnd);

            return true;
        }

        /// <summary>
        /// As the low option, with a damage target of 300 and 3 assassins.
        /// </summary>
        private bool AssassinDuelHighClickable(out TextObject explanation)
        {
            double timetodu = fb_safeduel_time();
            if (timetodu != 0)
            {
                explanation = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).")
                    .SetTextVariable("WAITCHCK", timetodu.ToString("0.0"));
                return false;
            }

            string win = new TextObject("{=Fov129x053}Total damage to win: You {VAL} - Opponent {VAL2}.")
                .SetTextVariable("VAL", 300)
                .SetTextVariable("VAL2", 100).ToString();
            string rwd = new TextObject("{=Fov11xx12}+{QTY} assassin(s) trained.")
                .SetTextVariable("QTY", 3).ToString();
            string cnd = new TextObject("{=Fov11xx05}{TRY} attempt(s) per {TIME}.")
                .SetTextVariable("TRY", 1).SetTextVariable("TIME", "week").ToString();
            explanation = new TextObject("{=Fov11xx13}{HLT}{newline}{RWD}{newline}{COND}")
                .SetTextVariable("HLT", win).SetTextVariable("RWD", rwd).SetTextVariable("COND", cnd);
            return true;
        }

        /// <summary>
        /// Disabled once key 553 is at 0 or below; a missing key counts as 0. The tooltip states 10
        /// attempts per day above level 2, otherwise 5, with a damage target of 100 and a ×1 xp
        /// bonus.
        /// </summary>
        private bool CompanionDuelLowClickable(out TextObject explanation)
        {
            FourberieBehavior._crimeValue.TryGetValue(553, out var attempts);
            FourberieBehavior._crimeValue.TryGetValue(560, out var _relictnum);
            int cooldown = _relictnum > 2 ? 10 : 5;
            if (attempts <= 0)
            {
                explanation = new TextObject("{=Fov11xx06}Remaining attempt(s): {ATT}")
                    .SetTextVariable("ATT", attempts);
                return false;
            }

            string win = new TextObject("{=Fov129x053}Total damage to win: You {VAL} - Opponent {VAL2}.")
                .SetTextVariable("VAL", 100).SetTextVariable("VAL2", 100).ToString();
            string rwd = new TextObject("{=Fov11xx04}Win this duel to give +{QTY}X xp bonus to your opponent (For primary melee weapon and athletics skills).")
                .SetTextVariable("QTY", 1).ToString();
            string cnd = new TextObject("{=Fov11xx05}{TRY} attempt(s) per {TIME}.")
                .SetTextVariable("TRY", cooldown).SetTextVariable("TIME", "day").ToString();
            string outt = new TextObject("{=Fov11xx06}Remaining attempt(s): {ATT}")
                .SetTextVariable("ATT", attempts).ToString();
            explanation = new TextObject("{=Fov11xx07}{HLT}{newline}{RWD}{newline}{COND}{newline}{RES}")
                .SetTextVariable("HLT", win).SetTextVariable("RWD", rwd).SetTextVariable("COND", cnd)
                .SetTextVariable("RES", outt);
            return true;
        }

        /// <summary>
        /// As the low companion option, with a target of 200 and a ×2 bonus.
        /// </summary>
        private bool CompanionDuelMedClickable(out TextObject explanation)
        {
            FourberieBehavior._crimeValue.TryGetValue(553, out var attempts);
            FourberieBehavior._crimeValue.TryGetValue(560, out var _relictnum);
            int cooldown = _relictnum > 2 ? 10 : 5;
            if (attempts <= 0)
            {
                explanation = new TextObject("{=Fov11xx06}Remaining attempt(s): {ATT}")
                    .SetTextVariable("ATT", attempts);
                return false;
            }

            string win = new TextObject("{=Fov129x053}Total damage to win: You {VAL} - Opponent {VAL2}.")
                .SetTextVariable("VAL", 200).SetTextVariable("VAL2", 100).ToString();
            string rwd = new TextObject("{=Fov11xx04}Win this duel to give +{QTY}X xp bonus to your opponent (For primary melee weapon and athletics skills).")
                .SetTextVariable("QTY", 2).ToString();
            string cnd = new TextObject("{=Fov11xx05}{TRY} attempt(s) per {TIME}.")
                .SetTextVariable("TRY", cooldown).SetTextVariable("TIME", "day").ToString();
            string outt = new TextObject("{=Fov11xx06}Remaining attempt(s): {ATT}")
                .SetTextVariable("ATT", attempts).ToString();
            explanation = new TextObject("{=Fov11xx07}{HLT}{newline}{RWD}{newline}{COND}{newline}{RES}")
                .SetTextVariable("HLT", win).SetTextVariable("RWD", rwd).SetTextVariable("COND", cnd)
                .SetTextVariable("RES", outt);
            return true;
        }

        /// <summary>
        /// As the low companion option, with a target of 300 and a ×3 bonus.
        /// </summary>
        private bool CompanionDuelHighClickable(out TextObject explanation)
        {
            FourberieBehavior._crimeValue.TryGetValue(553, out var attempts);
            FourberieBehavior._crimeValue.TryGetValue(560, out var _relictnum);
            int cooldown = _relictnum > 2 ? 10 : 5;
            if (attempts <= 0)
            {
                explanation = new TextObject("{=Fov11xx06}Remaining attempt(s): {ATT}")
                    .SetTextVariable("ATT", attempts);
                return false;
            }

            string win = new TextObject("{=Fov129x053}Total damage to win: You {VAL} - Opponent {VAL2}.")
                .SetTextVariable("VAL", 300).SetTextVariable("VAL2", 100).ToString();
            string rwd = new TextObject("{=Fov11xx04}Win this duel to give +{QTY}X xp bonus to your opponent (For primary melee weapon and athletics skills).")
                .SetTextVariable("QTY", 3).ToString();
            string cnd = new TextObject("{=Fov11xx05}{TRY} attempt(s) per {TIME}.")
                .SetTextVariable("TRY", cooldown).SetTextVariable("TIME", "day").ToString();
            string outt = new TextObject("{=Fov11xx06}Remaining attempt(s): {ATT}")
                .SetTextVariable("ATT", attempts).ToString();
            explanation = new TextObject("{=Fov11xx07}{HLT}{newline}{RWD}{newline}{COND}{newline}{RES}")
                .SetTextVariable("HLT", win).SetTextVariable("RWD", rwd).SetTextVariable("COND", cnd)
                .SetTextVariable("RES", outt);
            return true;
        }

        #endregion

        #region Crooked mechanics

        /// <summary>
        /// Uses the same quarter and price as the matching sale, so the tooltip figure equals the
        /// payout. It stays clickable even when the quantity is 0.
        /// </summary>
        private bool SellSomeSlavesClickable(out TextObject explanation)
        {
            int ratio = 4;
            FourberieBehavior._crimeValue.TryGetValue(1500, out var size);
            int qty = size / ratio;
            string slaveTypeName = new TextObject("{=Fov11xx19}slaves").ToString();
            int val = GetRansomValueOfSlaves(qty);
            explanation = new TextObject("{=Fov11xx20}Sell {QTY} {TYPE} for {VAL}{GOLD_ICON}.")
                .SetTextVariable("QTY", qty).SetTextVariable("TYPE", slaveTypeName).SetTextVariable("VAL", val);
            return true;
        }

        /// <summary>
        /// The half-sale tooltip, matching its consequence.
        /// </summary>
        private bool SellManySlavesClickable(out TextObject explanation)
        {
            int ratio = 2;
            FourberieBehavior._crimeValue.TryGetValue(1500, out var size);
            int qty = size / ratio;
            string slaveTypeName = new TextObject("{=Fov11xx19}slaves").ToString();
            int val = GetRansomValueOfSlaves(qty);
            explanation = new TextObject("{=Fov11xx20}Sell {QTY} {TYPE} for {VAL}{GOLD_ICON}.")
                .SetTextVariable("QTY", qty).SetTextVariable("TYPE", slaveTypeName).SetTextVariable("VAL", val);
            return true;
        }

        private bool NothingToSellClickable(out TextObject explanation)
        {
            explanation = new TextObject("{=Fov11xx24}Another trader will come back in a while.");
            return true;
        }

        /// <summary>
        /// Same formula as the extortion payout: `(int)wealth / 2`.
        /// </summary>
        private bool ExtortTraderClickable(out TextObject explanation)
        {
            float wealth = FourberieBehavior.RegionWealth();
            int val = (int)wealth / 2;
            explanation = new TextObject("{=Fov11xx27}You take {VAL}{GOLD_ICON} from the trader, but this action may have some serious consequences.")
                .SetTextVariable("VAL", val);
            return true;
        }
        #endregion

        #region Emissaries

        /// <summary>
        /// Besides building the tooltip, stores the current conversation agent in
        /// FourberieBehavior._asstarget. It then reads that agent's culture strength from
        /// _supportedBandits (a missing culture shows 0) and always stays clickable.
        /// </summary>
        private bool EmissaryStrengthClickable(out TextObject explanation)
        {
            FourberieBehavior._asstarget = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
            CultureObject faction = (CultureObject)FourberieBehavior._asstarget.Character.Culture;
            FourberieBehavior._supportedBandits.TryGetValue(faction.StringId, out var _banditpower);
            explanation = new TextObject("{=FoOutlaw11}Strength of {CULT}: {VAL}")
                .SetTextVariable("CULT", faction.Name.ToString())
                .SetTextVariable("VAL", _banditpower);
            return true;
        }

        #endregion
    }
}
