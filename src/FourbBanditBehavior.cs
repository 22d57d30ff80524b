using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using MathF = TaleWorlds.Library.MathF;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    /// <summary>
    /// Holds no saved state of its own, since SyncData is empty. The shared counters live in
    /// FourberieBehavior, and the static tuning values at the end of the class set the thresholds
    /// and costs used by every method below.
    /// </summary>
    public class FourbBanditBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Every listener is added as non-serialized, so none of them is stored in the save; they
        /// exist only because this method attaches them again each time the behaviour is
        /// registered.
        /// </summary>
        public override void RegisterEvents()
        {
            CampaignEvents.OnAfterSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(BanditAddMenu));
            CampaignEvents.GameMenuOpened.AddNonSerializedListener(this, new Action<MenuCallbackArgs>(BanditOnGaMenOpened));
            CampaignEvents.PlayerInventoryExchangeEvent.AddNonSerializedListener(this, (new Action<List<(ItemRosterElement, int)>, List<(ItemRosterElement, int)>, bool>(OnPlayerInventoryChanged)));
            CampaignEvents.HourlyTickEvent.AddNonSerializedListener(this, new Action(BanditHourlyTick));
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, (new Action(BanditWeeklyTick)));
            CampaignEvents.DailyTickPartyEvent.AddNonSerializedListener(this, new Action<MobileParty>(FOnDailyTickParty));
            CampaignEvents.DailyTickSettlementEvent.AddNonSerializedListener(this, new Action<Settlement>(FOnDailyTickSettlement));
            // MapEventStarted lets nearby parties join the player's battles while the player has
            // bandit followers. WarDeclared releases any follower whose faction takes part in the
            // new war.
            CampaignEvents.MapEventStarted.AddNonSerializedListener((object)this, new Action<MapEvent, PartyBase, PartyBase>(this.BanditMapEventStarted));
            CampaignEvents.WarDeclared.AddNonSerializedListener(this, new Action<IFaction, IFaction, DeclareWarAction.DeclareWarDetail>(this.BanditOnWarDeclared));
        }

        /// <summary>
        /// Acts only on the player's own battle, while an encounter is active and the player has at
        /// least one bandit follower, and only when the battle is a field battle or takes place at
        /// a village; sieges of towns and castles do not pull anyone in.
        /// </summary>
        private void BanditMapEventStarted(MapEvent mapEvent, PartyBase attackerParty, PartyBase defenderParty)
        {
            if (mapEvent.IsPlayerMapEvent)
            {
                if (PlayerEncounter.IsActive && (FourberieBehavior._banditsFollowers.Any() && (mapEvent.IsFieldBattle || (mapEvent.MapEventSettlement != null && mapEvent.MapEventSettlement.IsVillage))))
                {
                    FindNonAttachedNpcPartiesWhoWillJoinEvent(mapEvent);
                }
            }
        }

        /// <summary>
        /// Walks the locatable search around the battle position with a radius of 4 and moves each
        /// qualifying free party onto the side opposite the player, so the call must happen while
        /// the map event is still open to new parties.
        /// </summary>
        public void FindNonAttachedNpcPartiesWhoWillJoinEvent(MapEvent mapEvent)
        {
            LocatableSearchData<MobileParty> searchData = MobileParty.StartFindingLocatablesAroundPosition(mapEvent?.Position ?? MobileParty.MainParty.Position2D, 4f);
            for (MobileParty mobileParty = MobileParty.FindNextLocatable(ref searchData); mobileParty != null; mobileParty = MobileParty.FindNextLocatable(ref searchData))
            {
                // A party qualifies only when it is not the main party, is free (no map event, no
                // siege, not inside a settlement, not attached to an army) and is a lord party, a
                // bandit party, or a party flagged to join player battles.
                if (mobileParty != MobileParty.MainParty && mobileParty.MapEvent == null && mobileParty.SiegeEvent == null && mobileParty.CurrentSettlement == null && mobileParty.AttachedTo == null && (mobileParty.IsLordParty || mobileParty.IsBandit || mobileParty.ShouldJoinPlayerBattles))
                {
                    // It must be at war with the player's faction and not at war with the faction
                    // of the party the player encountered, so it enters as that party's ally.
                    // Example: lords at war with the player but at peace with the encountered
                    // bandits join the bandits' side.
                    if (mobileParty.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction) && !mobileParty.MapFaction.IsAtWarWith(PlayerEncounter.EncounteredParty.MapFaction))
                    {
                        // GetOtherSide flips the player's side: a defending player gets the new
                        // party on the attacker side, and an attacking player gets it on the
                        // defender side.
                        mobileParty.MapEventSide = mapEvent.GetMapEventSide(FourbBanditBehavior.GetOtherSide(mapEvent.PlayerSide));
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to wars between a bandit faction and the main party's faction, whichever of
        /// the two declared.
        /// </summary>
        private void BanditOnWarDeclared(IFaction declaringWar, IFaction declared, DeclareWarAction.DeclareWarDetail detail)
        {            
            if ((declaringWar.IsBanditFaction && declared == MobileParty.MainParty.MapFaction)
                || declared.IsBanditFaction && declaringWar == MobileParty.MainParty.MapFaction)
            {
                var cnt = 0;
                if (FourberieBehavior._banditsFollowers.Any())
                {
                    // The loop runs over a copy because followers are removed from the shared list
                    // inside it; removing from the list being enumerated would throw.
                    List<MobileParty> oldBanditList = new List<MobileParty>();
                    oldBanditList.AddRange(FourberieBehavior._banditsFollowers);
                    foreach (MobileParty mbparty in from x in oldBanditList where x != null &&  x.MapFaction != null select x)
                    {
                        // A follower is released when its faction is either side of this war: it
                        // is ignored by others for one hour, gets its own AI decisions back and
                        // leaves the follower list. Followers of other bandit factions stay.
                        if (mbparty.MapFaction == declaringWar || mbparty.MapFaction == declared)
                        {
                            mbparty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1f));
                            mbparty.Ai.SetDoNotMakeNewDecisions(false);
                            FourberieBehavior._banditsFollowers.Remove(mbparty);
                            cnt++;
                        }
                    }
                }
                // The message names the bandit side of the war: the declaring faction when the
                // player's faction was declared on, otherwise the declared faction. No message
                // appears when no follower was released.
                if (cnt > 0)
                {
                    if (declared == MobileParty.MainParty.MapFaction)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov128x004}{VAL} are no longer following you.", null).SetTextVariable("VAL", declaringWar.Name).ToString(), Colors.Red));
                    }
                    else if (declaringWar == MobileParty.MainParty.MapFaction)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov128x004}{VAL} are no longer following you.", null).SetTextVariable("VAL", declared.Name).ToString(), Colors.Red));
                    }
                }
            }
        }


        /// <summary>
        /// Runs once a day for every settlement. Spotted hideouts with a culture get new bandit
        /// parties and a recruit-pool refill based on that culture's strength; villages have
        /// ruler-side issues tied to neutral hideouts cancelled.
        /// </summary>
        private void FOnDailyTickSettlement(Settlement set)
        {
            if (set != null)
            {
                if (set.IsHideout)
                {
                    if (set.Hideout.IsSpotted && set.Culture != null)
                    {
                        // num1 is the culture's bandit strength, or 0 when the culture has no
                        // entry, and it drives both the party spawns and the pool refill below.
                        FourberieBehavior._supportedBandits.TryGetValue(set.Culture.StringId, out var num1);
                        
                        Clan banditClan = set.OwnerClan;
                        // One extra party is allowed per full 3000 strength, so a culture below
                        // 3000 spawns nothing here. Example: strength 7500 gives maxParty 2.
                        int maxParty = num1 / 3000;
                        if (banditClan != null && maxParty > 0)
                        {
                            int limitCrew = Campaign.Current.Models.BanditDensityModel.NumberOfMaximumBanditPartiesAroundEachHideout;                            
                            // Counts the owning clan's war parties whose home settlement is this
                            // hideout, which is compared with the game's per-hideout maximum.
                            int currentCrew = set.OwnerClan.WarPartyComponents.Count(x => x.HomeSettlement != null && x.HomeSettlement == set);
                            // Spawns the smaller of the gap to the game's maximum and the strength
                            // allowance. Example: maximum 4, 3 present, maxParty 2 gives 1 party;
                            // when the hideout is already full the gap is zero or negative and the
                            // loop does not run.
                            int missingCrew = Math.Min(limitCrew - currentCrew, maxParty);

                            if (missingCrew > 0)
                            {
                                for (int i = 0; i < missingCrew; i++)
                                {
                                    // Each party is created for the hideout's clan, filled from
                                    // the clan's default template at the gate within radius 45,
                                    // then renamed and given trade gold and food by
                                    // InitBanditParty.
                                    MobileParty newBandit = BanditPartyComponent.CreateBanditParty(banditClan.StringId + "_1", banditClan, set.Hideout, false);
                                    PartyTemplateObject faction = banditClan.DefaultPartyTemplate;
                                    newBandit.InitializeMobilePartyAroundPosition(faction, set.GatePosition, 45f, 0f, -1);
                                    FourbBanditBehavior.InitBanditParty(newBandit, banditClan, banditClan.Name);

                                    // Aggressiveness is 1 minus up to 0.2, so it falls between 0.8
                                    // and 1.0.
                                    newBandit.Aggressiveness = (1f - 0.2f * MBRandom.RandomFloat) * 1f;
                                    newBandit.Ai.SetMovePatrolAroundPoint(set.Position2D);
                                    
                                    // Each spawned party costs the culture 25 strength, with no
                                    // relation change and no message, so spawning slowly drains
                                    // the strength that allowed it.
                                    FourbBanditBehavior.BanditsDiploLogic(set.Culture.StringId,null, -25, false, 0, false, false);
                                }

                            }
                        }
                        // The hideout's own string id keys its recruit pool, and the Get some lads
                        // option creates that entry; hideouts the player has never recruited from
                        // have no pool and are skipped.
                        if (FourberieBehavior._stringIntDico.TryGetValue(set.StringId, out int value))
                        {
                            int poolSBonus = 0;
                            var hide = FourberieBehavior._crimebase;
                            // At the player's crime base the pool cap rises by _poolShBonus per
                            // point stored under key 560 of _crimeValue. Example: a stored 2
                            // raises the cap by 60, from 100 to 160.
                            if (hide != null && hide.IsHideout && set.StringId == hide.StringId)
                            {
                                FourberieBehavior._crimeValue.TryGetValue(560, out int strb);
                                poolSBonus = strb * FourbBanditBehavior._poolShBonus;
                            }                           
                            // poolHab is the room left under the cap, _poolBase plus the bonus,
                            // minus the lads still in the pool; a full or overdrawn pool gets
                            // nothing.
                            int poolHab = FourbBanditBehavior._poolBase + poolSBonus - value;                            
                            if (poolHab > 0)
                            {
                                if (num1 > 0)
                                {
                                    // The daily refill is strength divided by _poolIncrease, never
                                    // past the cap. Example: strength 1000 gives 4 a day; with 98
                                    // in a pool capped at 100 only 2 are added.
                                    int forrec = num1 / FourbBanditBehavior._poolIncrease;
                                    if (forrec > 0) 
                                    {
                                        FourberieBehavior._stringIntDico[set.StringId] = value + Math.Min(poolHab, forrec);
                                    }                                    
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (set.IsVillage)
                    {
                        FourbBanditBehavior.ClearRelatedissuesRuler(set);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once a day for every party. A bandit party whose culture has more than 1000
        /// strength and whose home hideout is spotted, while it is moving and not in a battle,
        /// trains its troops at the culture's expense and may get recruits on one weekday.
        /// </summary>
        private void FOnDailyTickParty(MobileParty mbParty)
        {
            if (mbParty.IsBandit && mbParty.ActualClan != null && mbParty.ActualClan.Culture != null)
            {
                if (FourberieBehavior._supportedBandits.TryGetValue(mbParty.ActualClan.Culture.StringId, out int value))
                {
                    if (value > 1000)
                    {
                        var cultString = mbParty.ActualClan.Culture.StringId;                        
                        if (mbParty.HomeSettlement != null && mbParty.HomeSettlement.IsHideout && mbParty.HomeSettlement.Hideout.IsSpotted)
                        {
                            if (mbParty.MapEvent == null && mbParty.IsActive && mbParty.IsMoving)
                            {

                                if (mbParty.MemberRoster.TotalHealthyCount > 0)
                                {
                                    // Heroes are skipped; every regular stack gains XP and may
                                    // cost strength.
                                    foreach (TroopRosterElement troopRosterElement in mbParty.MemberRoster.GetTroopRoster())
                                    {
                                        if (!troopRosterElement.Character.IsHero && troopRosterElement.Number > 0)
                                        {
                                            // value / 300 is an integer division done before the
                                            // float conversion, so XP per man moves in whole
                                            // steps. Example: strength 1500 gives 5 XP per man,
                                            // and a stack of 12 gains 60.
                                            float xpValue = value / 300;
                                            int number = troopRosterElement.Number;
                                            mbParty.Party.MemberRoster.AddXpToTroop(MathF.Round(xpValue * (float)number), troopRosterElement.Character);
                                            // Each full group of three men in a stack costs the
                                            // culture one strength point, without a message;
                                            // stacks of one or two men cost nothing.
                                            int facrelat = number / 3;
                                            if (facrelat > 0)
                                            {
                                                FourbBanditBehavior.BanditsDiploLogic(cultString, null, -facrelat, false, 0, false, false);
                                            }
                                        }
                                    }
                                    // Reinforcement runs only on the day whose GetDayOfWeek equals
                                    // 3, so each qualifying party is topped up at most once a
                                    // week.
                                    if (CampaignTime.Now.GetDayOfWeek == 3)  {
                                        // bandmax is one per full 3000 strength and bounds the
                                        // random recruit count; a random draw of zero adds no one.
                                        int bandmax = value / 3000;
                                        if (bandmax > 0)
                                        {
                                            int banditReinb = MBRandom.RandomInt(0, 1 + bandmax);
                                            if (banditReinb > 0)
                                            {
                                                // The recruit type is the first character of the
                                                // party's culture below tier 3. Parties with 20 or
                                                // more men are not reinforced.
                                                CharacterObject banditRecruit = CharacterObject.FindFirst((CharacterObject x) => x.Culture.StringId == cultString && x.Tier < 3);
                                                var checkCount = mbParty.MemberRoster.TotalManCount;
                                                if (banditRecruit != null && checkCount < 20) {
                                                    mbParty.AddElementToMemberRoster(banditRecruit, banditReinb, false);
                                                    // Each recruit costs the culture one strength, and
                                                    // the party's grain is topped up without clearing
                                                    // its other items.
                                                    FourbBanditBehavior.BanditsDiploLogic(cultString, null, -banditReinb, false, 0, false, false);
                                                    FourbBanditBehavior.BanditsItemRosterRoutine(mbParty, false);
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
        }

        /// <summary>
        /// Weekly relation recovery: each bandit culture at or below _banditsRelationCritical gains
        /// _relationRecovery, so -10 becomes -8 after one week. Relations above the critical value
        /// are left alone. The dictionary is written directly, so no clamp or stance change from
        /// BanditsDiploLogic happens here.
        /// </summary>
        private void BanditWeeklyTick()
        {
            foreach (IFaction Fact in Clan.BanditFactions)
            {
                if (Fact != null && Fact.Culture != null)
                {
                    var cultString = Fact.Culture.StringId;
                    if (FourberieBehavior._stringIntDico.TryGetValue(Fact.Culture.StringId, out int RelBandId))
                    {
                        if (RelBandId <= FourbBanditBehavior._banditsRelationCritical)
                        {
                            FourberieBehavior._stringIntDico[cultString] = RelBandId + FourbBanditBehavior._relationRecovery;
                        } 
                    }                    
                }
            }
        }

        /// <summary>
        /// Runs every hour while the player has followers: their wages become crime rating with the
        /// faction of the nearest kingdom settlement, and a starving main party loses all of them.
        /// </summary>
        private void BanditHourlyTick()
        {
            if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
            {
                float wageX = 0f;
                // Crime per hour is the followers' total wage divided by 5000. Example: followers
                // with 2500 total wage add 0.5 crime each hour, 12 a day.
                float wageBalanceK = 5000f;
                Settlement nearestKingdomSettl = SettlementHelper.FindNearestSettlement((Settlement x) => x.MapFaction != null && x.MapFaction.IsKingdomFaction);
                if (nearestKingdomSettl != null && nearestKingdomSettl.MapFaction != null)
                {                    
                    foreach (MobileParty item in FourberieBehavior._banditsFollowers)
                    {
                        wageX += item.TotalWage;
                    }
                    float hourCr = wageX / wageBalanceK;                    
                    ChangeCrimeRatingAction.Apply(nearestKingdomSettl.MapFaction, hourCr, false);
                }
                if (MobileParty.MainParty != null)
                {
                    // Starvation releases every follower at once: each is ignored by others for an
                    // hour and gets its own AI back, then the list is cleared and the player is
                    // told why.
                    if (MobileParty.MainParty.Party.IsStarving)
                    {
                        foreach (MobileParty item in FourberieBehavior._banditsFollowers)
                        {
                            item.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1f));
                            item.Ai.SetDoNotMakeNewDecisions(false);
                        }
                        FourberieBehavior._banditsFollowers.Clear();
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x259}You've run out of food... The bandits have decided to stop following you...").ToString(), Colors.Red));
                    }
                }
            }
        }

        /// <summary>
        /// Routes game menu openings. Entering a hideout whose faction is neutral to the player
        /// settles quests aimed at it and replaces hideout_place with hideout_fourberie; several
        /// encounter menus first settle matching quests through ClearRelatedQuests with the menu
        /// id.
        /// </summary>
        private void BanditOnGaMenOpened(MenuCallbackArgs obj)
        {
            if (obj.MenuContext.GameMenu.StringId == "hideout_place")
            {
                Settlement hideout = Settlement.CurrentSettlement;
                if (hideout != null && hideout.IsHideout)
                {                    
                    // A neutral stance means this hideout is not a target for the player, so
                    // quests aimed at it are completed before the switch to the bandit menu.
                    if (hideout.MapFaction.GetStanceWith(Hero.MainHero.MapFaction).IsNeutral)
                    {
                        FourbBanditBehavior.ClearRelatedQuests(obj.MenuContext.GameMenu.StringId, null);
                        GameMenu.SwitchToMenu("hideout_fourberie");
                    }
                }                
            }            
            else if (obj.MenuContext.GameMenu.StringId == "army_of_poachers_village")
            {
                ClearRelatedQuests(obj.MenuContext.GameMenu.StringId, null);
            }
            else if (obj.MenuContext.GameMenu.StringId == "join_encounter")
            {
                ClearRelatedQuests(obj.MenuContext.GameMenu.StringId, null);
            }
            else if (obj.MenuContext.GameMenu.StringId == "encounter")
            {
                ClearRelatedQuests(obj.MenuContext.GameMenu.StringId, null);
            }
        }

        /// <summary>
        /// Finishes a loot donation. The Donate loot option stores key 554 in _crimeValue before
        /// opening the stash, so inventory exchanges without that key pass through untouched.
        /// </summary>
        private void OnPlayerInventoryChanged(List<(ItemRosterElement, int)> purchasedItems, List<(ItemRosterElement, int)> soldItems, bool isTrading)
        {
            if (FourberieBehavior._crimeValue.TryGetValue(554, out _))
            {
                int incrBandits = 0;                
                // Food is handed back to the main party. Every other stack adds its count times
                // its item value / 100, with at least 1 and at most 150 per item. Example: 3 items
                // of value 2500 add 3 × 25 = 75 strength.
                for (int i = 0; i < FourberieBehavior._stash.Count; i++)
                {
                    if (FourberieBehavior._stash.GetItemAtIndex(i).IsFood)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov90xx31}The bandits don't need your food...").ToString(), Colors.Red));
                        MobileParty.MainParty.ItemRoster.AddToCounts(FourberieBehavior._stash.GetItemAtIndex(i), FourberieBehavior._stash.GetElementNumber(i));
                    }
                    else
                    {
                        int val = Math.Max(FourberieBehavior._stash.GetItemAtIndex(i).Value / 100, 1);
                        incrBandits += FourberieBehavior._stash.GetElementNumber(i) * Math.Min(150, val);
                    }                                   

                }
                if (incrBandits > 0)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoOutlaw35}Strength increase: {UP}").SetTextVariable("UP", incrBandits).ToString(), Colors.Green));  
                    CultureObject target = Settlement.CurrentSettlement.Culture;
                    string targetString = target.StringId;
                    // When key 550 is present and _asstarget is set, both the shown name and the
                    // strength go to the _asstarget culture.
                    if (FourberieBehavior._crimeValue.TryGetValue(550, out int key) && FourberieBehavior._asstarget != null)
                    {
                        target = FourberieBehavior._asstarget.Character.Culture;
                        targetString = target.StringId;
                    }                    
                    // The donation raises strength and, as a give-away, relation by strength / 50
                    // with no minimum of 1, and shows both messages. Example: 75 strength gives +1
                    // relation, 40 strength gives none.
                    FourbBanditBehavior.BanditsDiploLogic(targetString, target.Name.ToString(), incrBandits, true, 0, true, true );
                    Settlement set = SettlementHelper.FindNearestSettlement(x => !x.IsHideout);
                    if (set != null && set.OwnerClan != null && set.OwnerClan.MapFaction != null && !set.OwnerClan.IsRebelClan && !(set.OwnerClan.MapFaction.Leader == Hero.MainHero))
                    {
                        // Crime with the nearest non-hideout settlement's faction rises by
                        // strength / 20, capped at 100, unless its owner is a rebel clan or the
                        // player leads that faction. Example: 75 strength adds 3.75 crime.
                        float htake = Math.Min(incrBandits / 20f, 100f);
                        ChangeCrimeRatingAction.Apply(set.MapFaction, htake, true);
                    }
                }
                // The stash and the 554 marker are cleared even when nothing was donated, so the
                // next inventory exchange is ignored until the option is used again.
                FourberieBehavior._stash.Clear();
                FourberieBehavior._crimeValue.Remove(554);
            }            
        }

        /// <summary>
        /// Dialog lines and menus are registered on session launch, both on the starter passed by
        /// the event.
        /// </summary>
        private void BanditAddMenu(CampaignGameStarter obj)
        {            
            this.BanditDialogs(obj);
            this.BanditMenus(obj);
        }
        
        private void BanditMenus(CampaignGameStarter obj)
        {            
            // Entering the bandit menu also calls SetDoNotAttackMainParty(96) on every bandit
            // party within 100 of the main agent before switching to hideout_fourberie.
            // hide_mainmenu_cond greys the option out when relation is critical.
            obj.AddGameMenuOption("hideout_place", "hide_visitfourberie", "{=FoMa01}Fourberie", this.hide_mainmenu_cond, delegate (MenuCallbackArgs _)
            {
                foreach (MobileParty item in MobileParty.AllBanditParties.Where(x => x.GetTrackDistanceToMainAgent() <= 100f))
                {
                    item.Ai.SetDoNotAttackMainParty(96);
                }
                GameMenu.SwitchToMenu("hideout_fourberie");
            }, false, 1, false, null);

            // The connection list is offered both from the normal hideout menu and from the bandit
            // menu, so it stays reachable when the bandit menu itself is locked.
            obj.AddGameMenuOption("hideout_place", "hide_outsideconnect", "{=Fov123x260}Bandit connection", bandits_connection_cond, delegate (MenuCallbackArgs _)
            {
                BanditsConnectionList();
            }, false, 1, false, null);

            obj.AddGameMenuOption("hideout_fourberie", "hide_visitconnect", "{=Fov123x260}Bandit connection", bandits_connection_cond, delegate (MenuCallbackArgs _)
            {
                BanditsConnectionList();
            }, false, 1, false, null);

            // The menu text is built from the STR, REL, NWL and CRIME variables set by
            // fb_menu_hide_on_init, plus INFO.
            obj.AddGameMenu("hideout_fourberie", "{INFO}{NWL}{STR}{NWL}{REL}{NWL}{CRIME}", new OnInitDelegate(fb_menu_hide_on_init), GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);
                       
           
            // Lists the recruit sizes the player can afford from the hideout's pool, the culture's
            // strength and the free party slots, then hands the chosen size to FourbRecruitBandit.
            obj.AddGameMenuOption("hideout_fourberie", "hideout_visitfourberie", "{=FoOutlaw12}Get some lads", GetLads_cond, delegate (MenuCallbackArgs _)
            { // get lads

                List<InquiryElement> list = new List<InquiryElement>();
                Settlement set = Settlement.CurrentSettlement;

                int poolSBonus = 0;
                Settlement hide = FourberieBehavior._crimebase;
                // Same crime-base bonus as in FOnDailyTickSettlement, so the starting pool and the
                // daily cap agree.
                if (hide != null && hide.IsHideout && set == hide)
                {
                    FourberieBehavior._crimeValue.TryGetValue(560, out int strb);
                    poolSBonus = strb * FourbBanditBehavior._poolShBonus;
                }
                // The pool for this hideout is created on first use, full at _poolBase plus the
                // bonus; after that only recruiting lowers it and the daily tick refills it.
                if (!FourberieBehavior._stringIntDico.ContainsKey(set.StringId))
                {
                    FourberieBehavior._stringIntDico.Add(set.StringId, FourbBanditBehavior._poolBase + poolSBonus);
                }
                FourberieBehavior._stringIntDico.TryGetValue(set.StringId, out int num);
                CultureObject cult = set.Culture;
                FourberieBehavior._supportedBandits.TryGetValue(cult.StringId, out int num1);
                // availP is the number of free slots in the main party, which bounds every size
                // offered.
                int availP = MobileParty.MainParty.Party.PartySizeLimit - MobileParty.MainParty.MemberRoster.TotalManCount;
                int minTr = 5;
                int stepTr = 5;
                int maxTr = 30;                
                // Sizes normally go 5, 10, … 30. When strength can't pay for 5 lads (below 25 at
                // cost 5) the steps become 1 up to 10; when fewer than 5 slots are free the steps
                // become 1 but the cap of 30 stays.
                if (num1 < minTr * FourbBanditBehavior._recruitCost)
                {
                    minTr = 1;
                    stepTr = 1;
                    maxTr = 10;
                }
                else if (availP < minTr)
                {
                    minTr = 1;
                    stepTr = 1;
                }

                string text = "<img src=\"General\\Icons\\Party@2x\" extend=\"8\">";
                // The first row shows only the pool size and is created disabled, so only the
                // numeric size rows can be picked.
                list.Add(new InquiryElement("infoMax", new TextObject("{=Fov123x253}Maximum available: {VAL} lads{VAL2}").SetTextVariable("VAL", num).SetTextVariable("VAL2", text).ToString(), (ImageIdentifier)null, false, null));

                // A size is listed only while it fits the free slots and the cap, the strength
                // covers size × _recruitCost, and the pool holds that many. Example: 12 free
                // slots, strength 200, pool 8 and default steps list only 5, since 10 exceeds the
                // pool.
                while (minTr <= Math.Min(availP, maxTr) && num1 >= minTr * FourbBanditBehavior._recruitCost && num >= minTr)
                {
                    list.Add(new InquiryElement(minTr.ToString(), minTr.ToString() + text + "     -" + (minTr * FourbBanditBehavior._recruitCost).ToString() + " str", null));
                    minTr = minTr + stepTr;
                }
                string text2 = new TextObject("{=FoMa05}Recruit bandits").ToString();
                string text3 = new TextObject("{=FoCom79}Confirm").ToString();
                // num3 is the daily refill shown to the player, computed with the same division as
                // the daily settlement tick.
                int num3 = num1 / FourbBanditBehavior._poolIncrease;
                string text4 = new TextObject("{=Fov123x254} (+{VAL} from your safe house level)").SetTextVariable("VAL", poolSBonus).ToString();
                string text5 = new TextObject("{=Fov123x253}Maximum available: {VAL} lads{VAL2}").SetTextVariable("VAL", num).SetTextVariable("VAL2", (poolSBonus > 0 ? text4 : string.Empty)).ToString();
                string text6 = new TextObject("{=Fov123x255}+{VAL} new recruits per day. This value will increase with bandit strength.").SetTextVariable("VAL", num3).ToString();
                string text7 = new TextObject("{=NoTXT}{VAL}{newline}{VAL2}").SetTextVariable("VAL", text5).SetTextVariable("VAL2", text6).ToString();
                
                // Exactly one row must be chosen (minimum and maximum selection are both 1).
                MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text2, text7, list, true, 1, 1, text3, null, delegate (List<InquiryElement> args)
                {
                    if (args != null && args.Any())
                    {
                        InformationManager.HideInquiry();
                        // The row identifier is the size as text, parsed back into the count to
                        // recruit.
                        string text11 = args.Select(element => element.Identifier as string).First();
                        int xx = int.Parse(text11);
                        int num5 = xx * FourbBanditBehavior._recruitCost;
                        
                        // Strength is checked again against the value read when the list was built
                        // before the party screen opens.
                        if (num1 < num5)
                        {
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoOutlaw13}Not strong enough.").ToString(), new TextObject("{=FoOutlaw36}The strength of the {CULT} is too low.").SetTextVariable("CULT", cult.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0, null), false, false);
                            return;                                                     
                        } 
                        FourbRecruitBandit(xx);                        
                    }
                }, null, ""), false, false);
                return; 
            }, false, 2, false, null);

            // Opens a party screen where members are locked and prisoners can be moved to the
            // hideout side; FourberieBehavior.IsTroopTransferable filters the characters and
            // GiveAwayOnDoneClicked scores what ends on the left.
            obj.AddGameMenuOption("hideout_fourberie", "town_givepriso", "{=FoOutlaw15}Donate prisoners", Giveaway_cond, delegate (MenuCallbackArgs _)
            {                
                PartyScreenManager.OpenScreenWithCondition(FourberieBehavior.IsTroopTransferable,
                                                                GiveAwayDoneButtonCondition,
                                                                GiveAwayOnDoneClicked,
                                                                null,
                                                                PartyScreenLogic.TransferState.NotTransferable,
                                                                PartyScreenLogic.TransferState.Transferable,
                                                                Settlement.CurrentSettlement.Culture.Name, 100, afterAutoTransfer: false, showValuesDifferences: false, PartyScreenMode.Normal, null, null);
                return; 
            }, false, 1, false, null);
            
            obj.AddGameMenuOption("hideout_fourberie", "town_givestuff", "{=FoOutlaw34}Donate loot", Giveaway_cond, delegate (MenuCallbackArgs _)
            {   
                // The stash roster is created on first use. Key 554 is removed before it is added
                // so Add cannot throw on a duplicate key, and it marks the next inventory exchange
                // as a donation for OnPlayerInventoryChanged.
                if (FourberieBehavior._stash == null)
                {
                    FourberieBehavior._stash = new ItemRoster();
                }
                FourberieBehavior._crimeValue.Remove(554); 
                FourberieBehavior._crimeValue.Add(554, 0);
                InventoryManager.OpenScreenAsStash(FourberieBehavior._stash);
                return; 
            }, false, 2, false, null);

            // hide_healwound_cond sets the price tooltip and disables the option below the service
            // relation, at full health or without enough gold.
            obj.AddGameMenuOption("hideout_fourberie", "hid_visitwound", "{=FoMa04}Heal your wounds", FourbBanditBehavior.hide_healwound_cond, delegate (MenuCallbackArgs _)
            {                
                FourberieBehavior.HealYourWound();
                GameMenu.SwitchToMenu("hideout_fourberie");
            }, false, 5, false, null);
            
            // The market stock is rolled only while key 95 is absent from _crimeValue: the
            // hideout's gold and items are reset from the nearest town and key 95 is stored. Later
            // visits while the key is present reopen the existing stock.
            obj.AddGameMenuOption("hideout_fourberie", "hide_fourberie_trade", "{=FoOutlaw16}Black market", BlackMarkt_cond, delegate (MenuCallbackArgs _)
             { // black market

                if (!FourberieBehavior._crimeValue.TryGetValue(95, out int tradeBefore))
                {
                    Settlement setTar = SettlementHelper.FindNearestSettlement(x => !x.IsHideout);
                    if (setTar != null && setTar.OwnerClan != null && setTar.OwnerClan.MapFaction != null && !setTar.OwnerClan.IsRebelClan && !(setTar.OwnerClan.MapFaction.Leader == Hero.MainHero))
                    {
                        // Opening a fresh market adds 1 crime with the nearest non-hideout
                        // settlement's faction, with the same owner checks as the donations.
                        ChangeCrimeRatingAction.Apply(setTar.MapFaction, 1f, false);
                    }                    
                    Settlement hideout = Settlement.CurrentSettlement;
                    FourberieBehavior._supportedBandits.TryGetValue(hideout.Culture.StringId, out int banditSize);
                    // threshL is the larger of 1000 + strength / 10 and 75% of strength; threshU
                    // uses 50%. Example: strength 4000 gives threshL max(1400, 3000) = 3000 and
                    // threshU max(1400, 2000) = 2000.
                    int threshL = Math.Max(1000 + banditSize / 10, banditSize * 75 / 100);
                    int threshU = Math.Max(1000 + banditSize / 10, banditSize / 2);
                    int curGold = hideout.Hideout.Gold;
                    // At the player's crime base the two checks together set the gold to exactly
                    // threshL whenever it differs; at other hideouts gold is only lowered to
                    // threshU when it is above it.
                    if (FourberieBehavior._crimebase != null && FourberieBehavior._crimebase == hideout)
                    {
                        if (hideout.Hideout.Gold < threshL)
                        {
                            // ChangeGold adds to the current amount, so the gold is first brought
                            // to zero and then raised to the threshold.
                            hideout.Hideout.ChangeGold(-curGold);
                            hideout.Hideout.ChangeGold(threshL);
                        }
                        if (hideout.Hideout.Gold > threshL)
                        {
                            hideout.Hideout.ChangeGold(-curGold);
                            hideout.Hideout.ChangeGold(threshL);
                        }
                    }
                    else
                    {
                        if (hideout.Hideout.Gold > threshU)
                        {
                            hideout.Hideout.ChangeGold(-curGold);
                            hideout.Hideout.ChangeGold(threshU);
                        }                       
                    }

                    // The hideout's items are replaced by single copies of random items from the
                    // nearest town's stock.
                    Settlement.CurrentSettlement.ItemRoster.Clear();
                    Settlement set = SettlementHelper.FindNearestTown(null,null);
                    int added = 0;
                    // Only items worth more than 100 and less than max(10000, strength × 10)
                    // qualify; anyInBand keeps the loop from starting when the town holds none of
                    // them.
                    bool InBand(ItemRosterElement x) => x.EquipmentElement.ItemValue > 100 && x.EquipmentElement.ItemValue < Math.Max(10000, banditSize * 10);
                    bool anyInBand = set.ItemRoster.Any(InBand);
                    // Because added starts at 0 and the test is <=, the loop adds 6 + min(15,
                    // strength / 500) items. Example: strength 3000 gives 6 + 6 = 12 items.
                    while (anyInBand && added <= 5 + Math.Min(15, banditSize / 500))
                    {
                        ItemRosterElement hideoutItem = set.ItemRoster.GetRandomElement();
                        if (InBand(hideoutItem))
                        {
                            Settlement.CurrentSettlement.ItemRoster.AddToCounts(hideoutItem.EquipmentElement.Item, 1);
                            added++;
                        }
                    }                    
                    FourberieBehavior._crimeValue.Remove(95);
                    FourberieBehavior._crimeValue.Add(95, 1);
                }
                // The hideout is the trade partner, so its gold, set above, pays for what the
                // player sells.
                InventoryManager.OpenScreenAsTrade(Settlement.CurrentSettlement.ItemRoster, Settlement.CurrentSettlement.Hideout, InventoryManager.InventoryCategoryType.None, null);
                return;

            }, false, 6, false, null);

            // Followers are ignored for three days and parked to patrol around the hideout; key 9
            // marks the wait, and the main party is made invisible and ignored for three hours
            // before the wait menu opens. Stop waiting removes key 9 and makes the party visible
            // again.
            obj.AddGameMenuOption("hideout_fourberie", "hideout_wait", "{=FoCom54}Hide here for some time", FourbBanditBehavior.HideWaitF, delegate (MenuCallbackArgs x)
            {                                
                if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                {
                    foreach (MobileParty item in FourberieBehavior._banditsFollowers)
                    {
                        item.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3f));
                        item.Ai.SetDoNotMakeNewDecisions(true);
                        item.Ai.SetMoveModeHold();
                        item.Ai.SetMovePatrolAroundSettlement(Settlement.CurrentSettlement);
                    }
                }
                FourberieBehavior._crimeValue.Remove(9);
                FourberieBehavior._crimeValue.Add(9,1);
                MobileParty.MainParty.IsVisible = false;
                MobileParty.MainParty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(3f));
                GameMenu.SwitchToMenu("hide_wait_fmenus");
            }, false, -1, false, null);
            // The wait menu's tick handler does nothing; the waiting itself comes from the wait
            // menu type.
            obj.AddWaitGameMenu("hide_wait_fmenus", "{=FoCom55}The local bandit boss agreed to let you stay around... It's not the best place in Calradia, but perfect for hiding out... or even orchestrating an ambush.", new OnInitDelegate(game_menu_settlement_wait_on_init), null, null, delegate (MenuCallbackArgs args, CampaignTime dt)
            {}, GameMenu.MenuAndOptionType.WaitMenuHideProgressAndHoursOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);

            // Leaving the wait removes key 9 and makes the main party visible again before
            // returning to the bandit menu.
            obj.AddGameMenuOption("hide_wait_fmenus", "wait_leave", "{=UqDNAZqM}Stop waiting", FourberieBehavior.BackCondition, delegate (MenuCallbackArgs args)
            {                
                FourberieBehavior._crimeValue.Remove(9);
                MobileParty.MainParty.IsVisible = true;
                PlayerEncounter.Current.IsPlayerWaiting = false;                
                GameMenu.SwitchToMenu("hideout_fourberie");
            }, true, -1, false, null);


            // EncouBand_cond disables this when the player is at war with the hideout culture's
            // bandit clan.
            obj.AddGameMenuOption("hideout_fourberie", "hideout_call", "{=FoOutlaw21}Request nearby bandits follow you", EncouBand_cond, delegate (MenuCallbackArgs x)
            {
                FollowBanditsRequest();
            }, false, -1, false, null);
            
            // Each released follower gets its own AI back and gives its culture _onMapRelease
            // strength per man, with no relation change and no message. Example: 12 men give +60
            // strength.
            obj.AddGameMenuOption("hideout_fourberie", "hideout_release", "{=FoOutlaw22}Release your followers", EncouBandRel_cond, delegate (MenuCallbackArgs x)
            {                
                if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                {
                    foreach (MobileParty party in FourberieBehavior._banditsFollowers)
                    {
                        party.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1f));
                        party.Ai.SetDoNotMakeNewDecisions(false);
                        int num2 = party.MemberRoster.TotalManCount;
                        CultureObject cl = party.MapFaction.Culture;
                        FourbBanditBehavior.BanditsDiploLogic(cl.StringId, cl.Name.ToString(), num2 * FourbBanditBehavior._onMapRelease, false, 0, false, false);
                    }
                    FourberieBehavior._banditsFollowers.Clear();
                }
                GameMenu.SwitchToMenu("hideout_fourberie");
            }, false, -1, false, null);
            

            // Leaving finishes the encounter as well as the settlement visit.
            obj.AddGameMenuOption("hideout_fourberie", "hide_fourberie_back", "{=FoOutlaw02}Leave the hideout", FourberieBehavior.BackCondition, delegate (MenuCallbackArgs _)
            {                
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);
            }, false, -1, false, null);            

        }

        /// <summary>
        /// Registers the bandit conversation branches: a low-level "become a bandit" path, a
        /// notoriety-gated talk path, start lines for neutral parties and for followers, and the
        /// truce negotiation with a hideout boss.
        /// </summary>
        private void BanditDialogs(CampaignGameStarter obj)
        {
            // Offered only at hero level 10 or below, to a bandit party whose culture can own
            // settlements, that no quest uses and that is not following the player.
            obj.AddPlayerLine("bandit_player_def","bandit_defender","bandit_join_def", "{=Fov1211x057}I don't want any trouble, I just want to become a bandit, like you.", this.fb_questusedjoin_cond, null, 100, null, null);
            obj.AddDialogLine("bandit_join", "bandit_join_def", "bandit_discuss_joindef", "{=Fov1211x058}A bandit like me? You think I chose this life... Oh well, go on then. Those nobles will capture or kill you sooner than you may think...", null, null, 100, null);
            // Joining moves the bandit party to a reachable point around it, gives 100 crime with
            // the nearest kingdom settlement whose owner is not the player clan, not rebel and not
            // at war with the player, and gives the culture 100 strength and 10 relation with
            // messages.
            obj.AddPlayerLine("bandit_player_join", "bandit_discuss_joindef", "close_window", "{=Fov11xx44}I don't think so.", null, delegate ()
            {
                MobileParty conversationParty = MobileParty.ConversationParty;
                Vec2 pos = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(PlayerEncounter.EncounteredMobileParty.Party.Position2D, 3.5f, 2f);
                PlayerEncounter.EncounteredMobileParty.Position2D = pos;
                
                Settlement settCrim = SettlementHelper.FindNearestSettlement(x => !x.IsHideout && x.OwnerClan != null && x.OwnerClan != Clan.PlayerClan && !x.OwnerClan.IsRebelClan && x.OwnerClan.MapFaction != null && x.OwnerClan.MapFaction.IsKingdomFaction && !x.OwnerClan.IsAtWarWith(Clan.PlayerClan));
                if (settCrim != null)
                {
                    ChangeCrimeRatingAction.Apply(settCrim.OwnerClan.MapFaction, 100f, true);
                }

                // relationImpact 10 is added even though isImpactingRelation is false; that flag
                // only controls the default relation and its message in BanditsDiploLogic.
                FourbBanditBehavior.BanditsDiploLogic(conversationParty.ActualClan.Culture.StringId, conversationParty.ActualClan.Culture.Name.ToString(), 100, false, 10, false, true);
                PlayerEncounter.LeaveEncounter = true;
            }, 100, new ConversationSentence.OnClickableConditionDelegate(fb_banditjoin_cond), null);
            
            obj.AddPlayerLine("bandit_player_join2", "bandit_discuss_joindef", "start", "{=FoCom26}Wait a second!", null, null, 100, null, null);
            obj.AddPlayerLine("bandit_player_att", "bandit_attacker", "bandit_join_att", "{=Fov1211x057}I don't want any trouble, I just want to become a bandit, like you.", this.fb_questusedjoin_cond, null, 100, null, null);
            obj.AddDialogLine("bandit_join", "bandit_join_att", "bandit_discuss_joinatt", "{=Fov1211x058}A bandit like me? You think I chose this life... Oh well, go on then. Those nobles will capture or kill you sooner than you may think...", null, null, 100, null);
            // Same as the defender branch, except the crime target may be a kingdom already at war
            // with the player.
            obj.AddPlayerLine("bandit_player_join", "bandit_discuss_joinatt", "close_window", "{=Fov11xx44}I don't think so.", null, delegate ()
            {
                
                MobileParty conversationParty = MobileParty.ConversationParty;
                Vec2 pos = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(PlayerEncounter.EncounteredMobileParty.Party.Position2D, 3.5f, 2f);
                PlayerEncounter.EncounteredMobileParty.Position2D = pos;
                Settlement settCrim = SettlementHelper.FindNearestSettlement(x => !x.IsHideout && x.OwnerClan != null && x.OwnerClan != Clan.PlayerClan && !x.OwnerClan.IsRebelClan && x.OwnerClan.MapFaction != null && x.OwnerClan.MapFaction.IsKingdomFaction);
                if (settCrim != null)
                {
                    ChangeCrimeRatingAction.Apply(settCrim.OwnerClan.MapFaction, 100f, true);
                }
                FourbBanditBehavior.BanditsDiploLogic(conversationParty.ActualClan.Culture.StringId, conversationParty.ActualClan.Culture.Name.ToString(), 100, false, 10, false, true);
                PlayerEncounter.LeaveEncounter = true;
            }, 100, new ConversationSentence.OnClickableConditionDelegate(fb_banditjoin_cond), null);
            obj.AddPlayerLine("bandit_player_join2", "bandit_discuss_joinatt", "start", "{=FoCom26}Wait a second!", null, null, 100, null, null);

            // The notoriety-gated talk line; fb_netlvl_cond greys it out unless the player is
            // known to these bandits.
            obj.AddPlayerLine("bandit_player_def","bandit_defender","bandit_showoff","{=FoDiaFl01}You're bothering the wrong person...", this.fb_questused_cond, null, 100, this.fb_netlvl_cond, null);
            obj.AddPlayerLine("bandit_player_att", "bandit_attacker", "bandit_showoff", "{=Fov123x261}Let's talk, shall we?", this.fb_questused_cond, null, 100, this.fb_netlvl_cond, null);            
            obj.AddDialogLine("bandit_def", "bandit_showoff", "bandit_discuss_f", "{=FoDiaFl26}We've heard about you... What kind of business brings you here?[if:idle_angry][ib:normal]", null, null, 100, null);
            // Sending them off calls SetDoNotAttackMainParty(96) on this party and on every bandit
            // party within 100 that no quest uses, then ends the encounter.
            obj.AddPlayerLine("bandit_player_def1", "bandit_discuss_f", "close_window", "{=FoDiaFl03}Stop wasting my time and go back to your own business...", null, delegate ()
            {
                Vec2 pos = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(PlayerEncounter.EncounteredMobileParty.Party.Position2D, 3.5f, 2f);
                PlayerEncounter.EncounteredMobileParty.Position2D = pos;                
                PlayerEncounter.EncounteredMobileParty.Ai.SetDoNotAttackMainParty(96);
                foreach (MobileParty item in MobileParty.AllBanditParties.Where(x => !x.IsCurrentlyUsedByAQuest && x.GetTrackDistanceToMainAgent() < 100f))
                {
                    item.Ai.SetDoNotAttackMainParty(96);
                }
                PlayerEncounter.LeaveEncounter = true;
            }, 100, null, null);
            // The roster screen opens only after the conversation ends, through
            // ConversationEndOneShot. _recruitedBanditsOnMap is set to the party size so
            // OpenRosterScreenAfterBanditEncounter buys the whole party and charges its culture
            // for it.
            obj.AddPlayerLine("bandit_player_def2", "bandit_discuss_f", "close_window", "{=FoDiaFl05}I'm looking for some new lads, let's have a talk.", this.fb_followermerge_cond, delegate ()
            {
                MobileParty mparty = MobileParty.ConversationParty;
                Campaign.Current.ConversationManager.ConversationEndOneShot += delegate ()
                {
                    FourbBanditBehavior._recruitedBanditsOnMap = mparty.MemberRoster.TotalManCount;
                    this.OpenRosterScreenAfterBanditEncounter(mparty);
                    PlayerEncounter.LeaveEncounter = true;
                };
            }, 100, new ConversationSentence.OnClickableConditionDelegate(this.fb_factstrng_cond), null);

            // Priority 120, above the 100 used by the other lines here, for neutral, moving bandit
            // parties that are not in a battle, not used by a quest and not already following.
            obj.AddDialogLine("bandit_evilPact1","start","evilPactDiscuss1","{=Fov123x262}The enemy of our enemy is our friend. Do you have a proposal for us?[if:idle_angry][ib:normal]",this.conv_evilpact_cond, null, 120, null);            
            obj.AddPlayerLine("player_evilPact1", "evilPactDiscuss1", "close_window", "{=FoDiaFl05}I'm looking for some new lads, let's have a talk.", null, delegate ()
            {
                MobileParty mparty = MobileParty.ConversationParty;
                Campaign.Current.ConversationManager.ConversationEndOneShot += delegate ()
                {
                    FourbBanditBehavior._recruitedBanditsOnMap = mparty.MemberRoster.TotalManCount;
                    this.OpenRosterScreenAfterBanditEncounter(mparty);
                    PlayerEncounter.LeaveEncounter = true;
                };
            }, 100, new ConversationSentence.OnClickableConditionDelegate(this.fb_factstrng_cond), null);
            // FollowBanditsRequest runs after the conversation ends, so its selection inquiry
            // shows on the map; the talking party is moved to a reachable point first.
            obj.AddPlayerLine("player_evilPact2", "evilPactDiscuss1", "close_window", "{=FoOutlaw17}Follow me, lads!", null, delegate ()
            {
                Vec2 pos = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(PlayerEncounter.EncounteredMobileParty.Party.Position2D, 3.5f, 2f);
                PlayerEncounter.EncounteredMobileParty.Position2D = pos;
                Campaign.Current.ConversationManager.ConversationEndOneShot += delegate ()
                {
                    FollowBanditsRequest();
                    PlayerEncounter.LeaveEncounter = true;
                };
            }, 10, null, null);
            obj.AddPlayerLine("player_evilPact3", "evilPactDiscuss1", "close_window", "{=3W3eEIIZ}Never mind. You can go.", null, delegate ()
            {
                Campaign.Current.ConversationManager.ConversationEndOneShot += delegate ()
                {
                    PlayerEncounter.LeaveEncounter = true;
                };
            }, 100, null, null);

            // Start line for a party that is already a follower, chosen by conv_followers_cond.
            obj.AddDialogLine("bandit_followers", "start", "followersDiscuss1", "{=Fov123x263}So, what's the plan?[if:idle_angry][ib:normal]", this.conv_followers_cond, null, 120, null);
            obj.AddPlayerLine("player_followers","followersDiscuss1","close_window", "{=Fov123x261}Let's talk, shall we?", null, delegate ()
            {
                MobileParty mparty = MobileParty.ConversationParty;
                Campaign.Current.ConversationManager.ConversationEndOneShot += delegate ()
                {
                    // _recruitedBanditsOnMap = 0 makes the roster screen a free exchange: no
                    // strength charge and no party destruction before it opens.
                    FourbBanditBehavior._recruitedBanditsOnMap = 0;
                    this.OpenRosterScreenAfterBanditEncounter(mparty);
                    PlayerEncounter.LeaveEncounter = true;
                };
            }, 100, new ConversationSentence.OnClickableConditionDelegate(this.fb_followermanage_cond), null);
            // Releases only this follower after the conversation: it leaves the list, is ignored
            // for an hour, gets its AI back, and its culture gains _onMapRelease strength per man.
            obj.AddPlayerLine("player_followers1", "followersDiscuss1", "close_window", "{=Fov123x264}Stop following me.", null, delegate ()
            {
                MobileParty mparty = PlayerEncounter.EncounteredMobileParty;
                Vec2 pos = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(mparty.Party.Position2D, 3.5f, 2f);
                mparty.Position2D = pos;
                Campaign.Current.ConversationManager.ConversationEndOneShot += delegate ()
                {
                    FourberieBehavior._banditsFollowers.Remove(mparty);
                    mparty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1f));
                    mparty.Ai.SetDoNotMakeNewDecisions(false);
                    mparty.Ai.RecalculateShortTermAi();
                    int num2 = mparty.MemberRoster.TotalManCount * FourbBanditBehavior._onMapRelease;
                    CultureObject cl = mparty.MapFaction.Culture;
                    FourbBanditBehavior.BanditsDiploLogic(cl.StringId, cl.Name.ToString(), num2, false, 0, false, false);
                    PlayerEncounter.LeaveEncounter = true;
                };
            }, 10, null, null);
            obj.AddPlayerLine("player_followers2", "followersDiscuss1", "close_window", "{=3W3eEIIZ}Never mind. You can go.", null, new ConversationSentence.OnConsequenceDelegate(() => Campaign.Current.ConversationManager.ConversationEndOneShot += new Action(delegate () { PlayerEncounter.LeaveEncounter = true; })), 100, null, null);

            // Fires only while _dialogActive is 1, which BanditsConnectionList sets before opening
            // a map conversation with a bandit boss; both closing answers set it back to 0.
            obj.AddDialogLine("start_fnegoTruce", "start", "btruce_start_disc", "{BAND_NEGO}", this.fb_negostart_cond, null, 120, null);
            obj.AddPlayerLine("safe_player_FRec1", "btruce_start_disc", "btruce_talk_F", "{=Fov123x265}Well, it's quite simple. I wish to strike a deal so that your people are no longer a threat to my kingdom.", null, null, 100, null, null);
            obj.AddDialogLine("safe_boss_FRec2", "btruce_talk_F", "btruce_talk_F1", "{=Fov123x266}I see... Sure, we'll leave your people alone, so long as you're ready to pay the price for their safety![rb:very_positive]", null, null, 100, null);
            obj.AddPlayerLine("safe_player_FRec2a", "btruce_talk_F1", "close_window", "{=FoDiaFl12}Actually, let think about it...", null, delegate ()
            {
                _dialogActive = 0;                
            }, 90, null, null);
            // Accepting makes the hideout faction's culture neutral, bypassing the kingdom-leader
            // check, and stores a FoTruce entry for that culture. BanditsConnectionList then
            // offers Break the truce and shows the price.
            obj.AddPlayerLine("safe_player_FRec2", "btruce_talk_F1", "close_window", "{=FoDiagm52}That's all I wanted to hear.", null,
                new ConversationSentence.OnConsequenceDelegate(() =>
                {
                    _dialogActive = 0;
                    CultureObject band = Settlement.CurrentSettlement.MapFaction.Culture;
                    FourbBanditBehavior.BanditMakeStanceWith(band.StringId, true, true);
                    string text = "FoTruce" + band.StringId;
                    FourberieBehavior._stringIntDico.Remove(text);
                    FourberieBehavior._stringIntDico.Add(text, 0);
                }), 100, new ConversationSentence.OnClickableConditionDelegate(fb_trucehint_cond), null);
        }

        /// <summary>
        /// Enables the accept line only when the hero's gold covers BanditsTrucePrice for the
        /// hideout faction's culture; the hint shows the price or says the money is short.
        /// </summary>
        private bool fb_trucehint_cond(out TextObject hintText)
        {
            CultureObject band = Settlement.CurrentSettlement.MapFaction.Culture;
            int banditsTrucePrice = BanditsTrucePrice(band.StringId);
            int gold = Hero.MainHero.Gold;
            if (gold >= banditsTrucePrice)
            {
                hintText = new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.", null).SetTextVariable("COST", banditsTrucePrice);
                return true;
            }
            hintText = new TextObject("{=FoCom31}Not enough money.", null);
            return false;
        }

        /// <summary>
        /// Zero unless the hero leads a kingdom. Otherwise strength / 15 + 6 × (109 − relation) +
        /// min(kingdom strength / 30, 678). Example: strength 3000, relation 10 and kingdom
        /// strength 9000 give 200 + 594 + 300 = 1094.
        /// </summary>
        public static int BanditsTrucePrice(string cultStringId)
        {
            FourberieBehavior._stringIntDico.TryGetValue(cultStringId, out int scheme);
            int num = 0;
            if (Hero.MainHero.IsKingdomLeader)
            {
                float heroStrC = Hero.MainHero.MapFaction.TotalStrength;
                int clampMax = Math.Min((int)heroStrC / 30, 678);
                int numK = 6;
                int diference = 109 - scheme;
                int cultStrenght;
                FourberieBehavior._supportedBandits.TryGetValue(cultStringId, out cultStrenght);
                num += cultStrenght / 15 + (numK * diference) + clampMax;
            }
            return num;
        }

        /// <summary>
        /// Picks the boss greeting by relation band: at or below critical, below high, or high and
        /// above. Returns true only while _dialogActive is 1, in a hideout and outside a mission.
        /// </summary>
        private bool fb_negostart_cond()
        {
            if (_dialogActive == 1)
            {
                CultureObject culture = Settlement.CurrentSettlement.Culture;
                FourberieBehavior._stringIntDico.TryGetValue(culture.StringId, out int scheme);
                if (scheme <= FourbBanditBehavior._banditsRelationCritical)
                {
                    MBTextManager.SetTextVariable("BAND_NEGO", new TextObject("{=Fov123x267}Well, well, well... What an honor to have a true ruler among us... What would drive one of your prestige to endanger yourself just to meet with us?[if:idle_angry][ib:normal]", null), false);
                }
                else if (scheme < FourbBanditBehavior._banditsRelationHigh)
                {
                    MBTextManager.SetTextVariable("BAND_NEGO", new TextObject("{=Fov123x268}Good day to you, {PLAYER.NAME}! Or should we call you {?CONVERSATION_NPC.GENDER}my lady{?} my lord{\\?} now?[rb:very_positive]", null), false);
                }
                else if (scheme >= FourbBanditBehavior._banditsRelationHigh)
                {
                    MBTextManager.SetTextVariable("BAND_NEGO", new TextObject("{=FoDiagm49}So, here's our great benefactor! What can I do for you, {PLAYER.NAME}?[rb:very_positive]", null), false);
                }
            }
            return _dialogActive == 1 && Settlement.CurrentSettlement != null && Settlement.CurrentSettlement.IsHideout && Mission.Current == null;
        }

        /// <summary>
        /// Offers maxCount of every tier-2 character of the hideout culture, plus maxCount of each
        /// character listed for that culture in ListHelper._troopList that is not already offered,
        /// on the left of a troop screen capped at maxCount. Example: three tier-2 types and
        /// maxCount 5 offer 15 men, of whom 5 may be taken.
        /// </summary>
        public static void FourbRecruitBandit(int maxCount)
        {
            
            TroopRoster vlis = TroopRoster.CreateDummyTroopRoster();
            // _dummyTroopRoster is a copy of the offer. The done handlers compare it with what is
            // left, to count how many were taken.
            _dummyTroopRoster = TroopRoster.CreateDummyTroopRoster();
            
            Settlement setRec = Settlement.CurrentSettlement;
            string troopCult = setRec.Culture.StringId;
            foreach (CharacterObject charac in CharacterObject.All.Where(x => x.Culture != null && x.Culture.StringId == troopCult && x.Tier == 2))
            {
                if (charac != null)
                {
                    vlis.AddToCounts(charac, maxCount, false, 0, 0, true, -1);
                    _dummyTroopRoster.AddToCounts(charac, maxCount, false, 0, 0, true, -1);
                }
            }
            foreach (Tuple<string, string> mas in ListHelper._troopList)
            {
                if (mas.Item1 == troopCult)
                {
                    string hero = mas.Item2;
                    CharacterObject cap = MBObjectManager.Instance.GetObject<CharacterObject>(hero);
                    if (cap != null)
                    {
                        if (!vlis.Contains(cap)) {
                            vlis.AddToCounts(cap, maxCount, false, 0, 0, true, -1);
                            _dummyTroopRoster.AddToCounts(cap, maxCount, false, 0, 0, true, -1);
                        }
                    }
                }
            }


            PartyScreenManager.OpenScreenWithCondition(RecruitIsTransferable,
                                                            RecruitDoneButtonCondition,
                                                            RecruitLadsOnDoneClicked,
                                                            null,
                                                            PartyScreenLogic.TransferState.Transferable,
                                                            PartyScreenLogic.TransferState.NotTransferable,
                                                            new TextObject("{=Fov128x026}You can take a maximum of {VAL} unit(s).").SetTextVariable("VAL", maxCount),
                                                            maxCount, afterAutoTransfer: false, showValuesDifferences: false, PartyScreenMode.TroopsManage, vlis, null);
        }

        /// <summary>
        /// The number of recruits is the offer size minus what is left on the left. Each recruit
        /// comes out of the hideout pool and costs _recruitCost strength with a message, and the
        /// hero gains that many Roguery and Tactics XP. Example: 5 recruits cost 25 strength.
        /// </summary>
        private static bool RecruitLadsOnDoneClicked(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty)
        {   
        
            int recruits = _dummyTroopRoster.TotalManCount - leftMemberRoster.TotalManCount;
            Settlement set = Settlement.CurrentSettlement;
            CultureObject culture = set.Culture;
            FourberieBehavior._stringIntDico.TryGetValue(set.StringId, out int num);
            FourberieBehavior._stringIntDico[set.StringId] = num - recruits;
            int num2 = recruits * FourbBanditBehavior._recruitCost;            
            FourbBanditBehavior.BanditsDiploLogic(culture.StringId, culture.Name.ToString(), -num2, false, 0, false, true);
            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, recruits);
            Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, recruits);
            return true;
        }
        
        /// <summary>
        /// Blocks the Done button when more than the limit was taken, counted against the full
        /// offer in _dummyTroopRoster.
        /// </summary>
        public static Tuple<bool, TextObject> RecruitDoneButtonCondition(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum)
        {
            if (_dummyTroopRoster.TotalManCount - leftMemberRoster.TotalManCount > leftLimitNum)
            {
                TextObject textObject = new TextObject("{=FoMa11}You took too many recruits! The deal is limited to {LIMITREC} units only.").SetTextVariable("LIMITREC", leftLimitNum);
                return new Tuple<bool, TextObject>(false, textObject);
            }
            return new Tuple<bool, TextObject>(true, null);
        }

        /// <summary>
        /// Only characters from the offer can move, and only from the offer's side; lords and bandit
        /// occupations are excluded.
        /// </summary>
        public static bool RecruitIsTransferable(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase LeftOwnerParty)
        {
            return side == PartyScreenLogic.PartyRosterSide.Left && character.Occupation != Occupation.Lord && character.Occupation != Occupation.Bandit && _dummyTroopRoster.Contains(character);
        }

        /// <summary>
        /// Requires at least 5 prisoners on the hideout side and shows the strength they would add
        /// before the deal is confirmed.
        /// </summary>
        public static Tuple<bool, TextObject> GiveAwayDoneButtonCondition(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum)
        {
            if (leftPrisonRoster.TotalManCount < 5)
            {
                TextObject textObject = new TextObject("{=FoMa15}You need a minimum of 5 prisoners to start a deal. Nobles are not accepted.");
                return new Tuple<bool, TextObject>(false, textObject);
            }           

            // display strength message
            int bandStr = 0;
            for (int i = 0; i < leftPrisonRoster.Count; i++)
            {
                bandStr += FourbBanditBehavior.GiveAwayPriso(leftPrisonRoster, i);                
            }

            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoOutlaw35}Strength increase: {UP}").SetTextVariable("UP", bandStr).ToString()));
            return new Tuple<bool, TextObject>(true, null);
        }

        /// <summary>
        /// Gives 100 Roguery XP for any confirmed donation, then turns the prisoners on the left
        /// into strength and relation for the target culture.
        /// </summary>
        public static bool GiveAwayOnDoneClicked(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty)
        {
            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100f); 
            int preBudget = leftPrisonRoster.TotalManCount;
            CultureObject target = Settlement.CurrentSettlement.Culture;
            // Same retargeting as in OnPlayerInventoryChanged: key 550 with _asstarget set sends
            // the donation to that hero's culture.
            if (FourberieBehavior._crimeValue.TryGetValue(550, out _) && FourberieBehavior._asstarget != null)
            {
                target = FourberieBehavior._asstarget.Character.Culture;
            }

            int bandStr = 0;
            for (int i = 0; i < leftPrisonRoster.Count; i++)
            {
                bandStr += FourbBanditBehavior.GiveAwayPriso(leftPrisonRoster, i);                
            }
            // A donation worth no strength changes nothing beyond the XP.
            if (bandStr > 0)
            {
                FourbBanditBehavior.BanditsDiploLogic(target.StringId, target.Name.ToString(), bandStr, true, 0, true, true);
                Settlement settCrim = SettlementHelper.FindNearestSettlement(x => !x.IsHideout);
                if (settCrim != null && settCrim.OwnerClan != null && settCrim.OwnerClan.MapFaction != null && !settCrim.OwnerClan.IsRebelClan && !(settCrim.OwnerClan.MapFaction.Leader == Hero.MainHero))
                {
                    // Crime rises by strength / 20, capped at 100. Example: 72 strength adds 3.6
                    // crime.
                    float crimeInc = Math.Min((float)bandStr / 20f, 100f);
                    ChangeCrimeRatingAction.Apply(settCrim.MapFaction, crimeInc, true);
                }
                // Without key 550 the bandit menu is shown again; with it the menu is left
                // unchanged.
                if (!FourberieBehavior._crimeValue.TryGetValue(550, out int zero))
                {
                    GameMenu.SwitchToMenu("hideout_fourberie");
                }
            }
            return true;
        }
        /// <summary>
        /// Each prisoner is worth its tier, at least 1, times _giveAwayPriso, capped at 60.
        /// Example: 6 tier-3 prisoners give 6 × 12 = 72; a tier-0 prisoner counts as tier 1.
        /// </summary>
        private static int GiveAwayPriso(TroopRoster leftPrisonRoster,int i)
        {
            CharacterObject characterAtIndex = leftPrisonRoster.GetCharacterAtIndex(i);            
            int elementNumber = leftPrisonRoster.GetElementNumber(i);            
            int tierFactor = Math.Max(1, characterAtIndex.Tier) * FourbBanditBehavior._giveAwayPriso;
            int bandIntel = elementNumber * Math.Min(60, tierFactor);
            return bandIntel;
        }

        /// <summary>
        /// Handles hero prisoners first, then opens the roster screen. A positive
        /// _recruitedBanditsOnMap means the party is bought: its rosters are cloned, its culture is
        /// charged and the party is destroyed before the screen opens on the clones. Zero means a
        /// live exchange with a follower party.
        /// </summary>
        private void OpenRosterScreenAfterBanditEncounter(MobileParty conversationParty)
        {
            TroopRoster prisoners;
            TroopRoster cleanRoster;
            if (conversationParty.PrisonRoster.TotalHeroes > 0)
            {
                // Walks the prison roster from the end because DoHeroPrisoAfterMath can remove the
                // entry at the current index.
                for (int num18 = conversationParty.PrisonRoster.Count - 1; num18 > -1; num18--)
                {
                    CharacterObject troopAtIndex3 = conversationParty.PrisonRoster.GetCharacterAtIndex(num18);
                    if (troopAtIndex3.IsHero)
                    {
                        DoHeroPrisoAfterMath(conversationParty, troopAtIndex3);
                    }
                }
            }
            // _partyTemp keeps the party so BanditsOnDoneClicked can destroy it if it ends empty.
            _partyTemp = conversationParty;
            prisoners = TroopRoster.CreateDummyTroopRoster();
            cleanRoster = TroopRoster.CreateDummyTroopRoster();
            int MaxProsSizeReset = 0;
            int MaxSizeReset = conversationParty.MemberRoster.TotalManCount;
            if (FourbBanditBehavior._recruitedBanditsOnMap > 0)
            {
                MaxProsSizeReset = FourbBanditBehavior._recruitedBanditsOnMap;
                prisoners = conversationParty.PrisonRoster.CloneRosterData();
                cleanRoster = conversationParty.MemberRoster.CloneRosterData();
                // Buying costs _onMapCost strength per man. Example: 14 men cost 140 strength.
                int num15 = FourbBanditBehavior._recruitedBanditsOnMap * FourbBanditBehavior._onMapCost;
                CultureObject culture = conversationParty.MapFaction.Culture;
                FourbBanditBehavior.BanditsDiploLogic(culture.StringId, culture.Name.ToString(), -num15, false, 0, false, true);
                DestroyPartyAction.Apply(null, conversationParty);
            }
            else
            {
                // The exchange limit is _maxTroopBandits, or the party's current size when that is
                // larger, so the follower can keep all its men.
                MaxProsSizeReset = FourbBanditBehavior._maxTroopBandits;
                if (MaxSizeReset > FourbBanditBehavior._maxTroopBandits)
                {
                    MaxProsSizeReset = MaxSizeReset;
                }
                prisoners = conversationParty.PrisonRoster;
                cleanRoster = conversationParty.MemberRoster;
            }
            PartyScreenManager.OpenScreenWithCondition(BanditsIsTroopTransferable,
                                                               BanditsDoneButtonCondition,
                                                               BanditsOnDoneClicked,
                                                               null,
                                                               PartyScreenLogic.TransferState.Transferable,
                                                               PartyScreenLogic.TransferState.Transferable,
                                                               PlayerEncounter.EncounteredParty.Name,
                                                               MaxProsSizeReset, afterAutoTransfer: false, showValuesDifferences: false, PartyScreenMode.Normal, cleanRoster, prisoners);
        }

        /// <summary>
        /// Only regular troops can move; heroes stay where they are.
        /// </summary>
        private bool BanditsIsTroopTransferable(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase LeftOwnerParty)
        {
            return !character.IsHero;
        }

        /// <summary>
        /// Fugitive heroes on the player's side are set active whenever this check runs. The
        /// capacity limit applies only to the follower exchange, since a bought party has already
        /// been destroyed.
        /// </summary>
        private Tuple<bool, TextObject> BanditsDoneButtonCondition(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum)
        {
            foreach (TroopRosterElement troopRosterElement in rightMemberRoster.GetTroopRoster())
            {
                if (troopRosterElement.Character.IsHero && troopRosterElement.Character.HeroObject.HeroState == Hero.CharacterStates.Fugitive)
                {
                    troopRosterElement.Character.HeroObject.ChangeState(Hero.CharacterStates.Active);
                }
            }
            if (FourbBanditBehavior._recruitedBanditsOnMap == 0 && leftMemberRoster.TotalManCount > leftLimitNum)
            {
                TextObject textObject = new TextObject("{=Fov123x243}Party maximum capacity is {LIMITREC} units.").SetTextVariable("LIMITREC", leftLimitNum);
                return new Tuple<bool, TextObject>(false, textObject);
            }
            return new Tuple<bool, TextObject>(true, null);
        }

        /// <summary>
        /// A follower party left with no members after the exchange is destroyed.
        /// </summary>
        private bool BanditsOnDoneClicked(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty)
        {
            
            if (FourbBanditBehavior._recruitedBanditsOnMap == 0)
            {                
                if (leftMemberRoster.TotalManCount == 0)
                {
                    DestroyPartyAction.Apply(null, _partyTemp);
                }
            }            
            return true;
        }

        /// <summary>
        /// Resolves a hero held by a bandit party: a hero of the player's clan is freed, gets +3
        /// relation and joins the main party; a hero at war with the player becomes the player's
        /// prisoner; any other hero is released with +3 relation.
        /// </summary>
        public static void DoHeroPrisoAfterMath(MobileParty oldCaptor, CharacterObject characterObject)
        {
            Hero hero = characterObject.HeroObject;            
            if (hero.Clan == Clan.PlayerClan)
            {
                ChangeRelationAction.ApplyPlayerRelation(hero, 3, true, true);
                EndCaptivityAction.ApplyByPeace(hero, null);                
                hero.ChangeState(Hero.CharacterStates.Active);
                AddHeroToPartyAction.Apply(hero, MobileParty.MainParty, true);
                return;
            }
            if (hero.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction))
            {
                TransferPrisonerAction.Apply(characterObject, oldCaptor.Party, MobileParty.MainParty.Party);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x269}{VAL} is now your prisoner.").SetTextVariable("VAL", hero.EncyclopediaLinkWithName).ToString(), Colors.Green));
                return;
            }    
            ChangeRelationAction.ApplyPlayerRelation(hero, 3, true, true);
            EndCaptivityAction.ApplyByReleasedAfterBattle(hero);
        }

        /// <summary>
        /// Changes one culture's strength and relation: strength is clamped to 0..13000 and
        /// relation to -100..100, then the player's stance with that culture's bandit clans is set
        /// neutral at _banditsRelationService or above, or hostile at _banditsRelationCritical or
        /// below. relationImpact is always added; isImpactingRelation only sets a default when it
        /// is 0 and turns on the relation message.
        /// </summary>
        public static void BanditsDiploLogic(string cultureStringId, string cultureName, int strenghtImpact, bool isGiveAway, int relationImpact, bool isImpactingRelation, bool displayMessage)
        {
            // The default relation is strength / 50, with a floor of 1 except for give-aways.
            // Example: 120 strength gives 2; 30 strength gives 0 as a give-away and 1 otherwise.
            if (isImpactingRelation && relationImpact == 0)
            {
                if (isGiveAway)
                {
                    relationImpact = strenghtImpact / 50;
                }
                else
                {
                    relationImpact = Math.Max(1, strenghtImpact / 50);
                }
            }            
            FourberieBehavior._supportedBandits.TryGetValue(cultureStringId, out int curstr);
            FourberieBehavior._supportedBandits[cultureStringId] = curstr + strenghtImpact;            
            FourberieBehavior._stringIntDico.TryGetValue(cultureStringId, out int curr);
            FourberieBehavior._stringIntDico[cultureStringId] = curr + relationImpact;
            // cursch is read before the relation is clamped, so the stance checks use the raw sum;
            // the thresholds lie well inside -100..100, so the outcome is the same.
            int cursch = FourberieBehavior._stringIntDico[cultureStringId];
            if (FourberieBehavior._supportedBandits[cultureStringId] < 0)
            {
                FourberieBehavior._supportedBandits[cultureStringId] = 0;
            }
            else if (FourberieBehavior._supportedBandits[cultureStringId] > 13000)
            {
                FourberieBehavior._supportedBandits[cultureStringId] = 13000;
            }
            if (cursch < -100)
            {
                FourberieBehavior._stringIntDico[cultureStringId] = -100;
            }
            if (cursch > 100)
            {
                FourberieBehavior._stringIntDico[cultureStringId] = 100;
            }
            // Between the two thresholds the stance is left as it is, so relations from -9 to 9
            // keep whatever stance exists.
            if (cursch >= FourbBanditBehavior._banditsRelationService)
            {
                FourbBanditBehavior.BanditMakeStanceWith(cultureStringId, true, false);
            }
            else if (cursch <= FourbBanditBehavior._banditsRelationCritical)
            {
                FourbBanditBehavior.BanditMakeStanceWith(cultureStringId, false, false);
            }

            // Strength and relation messages are shown separately, each only for a non-zero
            // change; a relation message also needs isImpactingRelation.
            if (displayMessage)
            {
                if (strenghtImpact != 0)
                {
                    if (strenghtImpact > 0)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoOutlaw08}{UP} are getting stronger!").SetTextVariable("UP", cultureName).ToString(), Colors.Green));                        
                    }
                    else if (strenghtImpact < 0)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoOutlaw09}{DOWN} are getting weaker!").SetTextVariable("DOWN", cultureName).ToString(), Colors.Red));
                    }
                }
                if (isImpactingRelation)
                {
                    if (relationImpact > 0)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov128x005}Relation with {UP} is increasing.").SetTextVariable("UP", cultureName).ToString(), Colors.Green));
                    }
                    else if (relationImpact < 0)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov128x036}Relation with {UP} is decreasing.").SetTextVariable("UP", cultureName).ToString(), Colors.Red));
                    }
                }
            }            
        }

        /// <summary>
        /// Opens a party screen to form a party from the player's troops; _mapAction sets the cap:
        /// 5 for sendDiversion, 20 minus the current agents for trainSaboteurs, 25 otherwise.
        /// _partyTemp carries mobileParty to LadsOnDoneClicked.
        /// </summary>
        public static void FBanditsPartyCreate(MobileParty mobileParty)
        {
            _partyTemp = mobileParty;
            int maxTroopC = 25;
            if (_mapAction == "sendDiversion")
            {
                maxTroopC = 5;
            }
            if (_mapAction == "trainSaboteurs")
            {
                maxTroopC = 20 - FourberieBehavior._agentsParty.MemberRoster.TotalManCount;
            }
            PartyScreenManager.OpenScreenWithCondition(LadsIsTransferable,
                                                               LadsDoneButtonCondition,
                                                               LadsOnDoneClicked,
                                                               null,
                                                               PartyScreenLogic.TransferState.Transferable,
                                                               PartyScreenLogic.TransferState.NotTransferable,
                                                               new TextObject("{=FoSafHou65}New bandit party"),
                                                               maxTroopC, afterAutoTransfer: false, showValuesDifferences: false, PartyScreenMode.TroopsManage, null, null);
        }

        /// <summary>
        /// Only troops from the main party move, and never lords or bandit occupations.
        /// newBanditParty also requires outlaws. Any other _mapAction blocks every transfer.
        /// </summary>
        public static bool LadsIsTransferable(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase leftOwnerParty)
        {
            if (_mapAction == "trainSaboteurs" || _mapAction == "sendDiversion")
            {
                return (MobileParty.MainParty.MemberRoster.Contains(character) && (character.Occupation != Occupation.Lord && character.Occupation != Occupation.Bandit));
            }
            else if (_mapAction == "newBanditParty")
            {
                return (MobileParty.MainParty.MemberRoster.Contains(character) && character.Occupation != Occupation.Lord && character.Occupation != Occupation.Bandit && character.Occupation == Occupation.Outlaw);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sendDiversion needs exactly 5 men; trainSaboteurs allows up to 20 minus the current
        /// agents; newBanditParty needs 5 up to the limit, a main bandit culture other than
        /// looters, and that culture's clan not at war with the player.
        /// </summary>
        public static Tuple<bool, TextObject> LadsDoneButtonCondition(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum)
        {
            if (_mapAction == "sendDiversion")
            {
                if (leftMemberRoster.TotalManCount < 5 || leftMemberRoster.TotalManCount > 5)
                {
                    TextObject textObject = new TextObject("{=FoSafHou66}Must be a party of 5 units.");
                    return new Tuple<bool, TextObject>(false, textObject);
                }
            }
            else if (_mapAction == "trainSaboteurs")
            {
                int maxVal = 20 - FourberieBehavior._agentsParty.MemberRoster.TotalManCount;
                if (leftMemberRoster.TotalManCount > maxVal)
                {
                    TextObject textObject = new TextObject("{=FoAgeOp09}{MAX} agents maximum").SetTextVariable("MAX", maxVal);
                    return new Tuple<bool, TextObject>(false, textObject);

                }
            }
            else if (_mapAction == "newBanditParty")
            {
                if (leftMemberRoster.TotalManCount < 5)
                {
                    TextObject textObject = new TextObject("{=FoSafHou67}You need a minimum of 5 bandits.");
                    return new Tuple<bool, TextObject>(false, textObject);
                }
                else if (leftMemberRoster.TotalManCount > leftLimitNum)
                {
                    TextObject textObject = new TextObject("{=Fov123x243}Party maximum capacity is {LIMITREC} units.").SetTextVariable("LIMITREC", leftLimitNum);
                    return new Tuple<bool, TextObject>(false, textObject);
                }
                else
                {
                    Dictionary<CultureObject, int> cultdecide = new Dictionary<CultureObject, int>();
                    foreach (TroopRosterElement element in leftMemberRoster.GetTroopRoster())
                    {
                        if (element.Character.Culture != null && element.Character.Culture.IsBandit)
                        {
                           // Counts stacks, not men, per bandit culture. The first culture with
                           // the top count wins, and looters is the fallback when no bandit
                           // culture is present.
                           cultdecide.TryGetValue(element.Character.Culture, out int cultComCount);
                            cultdecide[element.Character.Culture] = cultComCount + 1;                            
                        }
                    }
                    CultureObject mcult = MBObjectManager.Instance.GetObject<CultureObject>("looters");
                    if (cultdecide.Any())
                    {
                        mcult = cultdecide.FirstOrDefault(x => x.Value == cultdecide.Values.Max()).Key;
                    }
                    if (mcult.StringId == "looters")
                    {
                        TextObject textObject = new TextObject("{=Fov128x006}Too many looters in this party...");
                        return new Tuple<bool, TextObject>(false, textObject);
                    }
                    else
                    {
                        Clan mFact = Clan.BanditFactions.FirstOrDefault((Clan p) => p.Culture == mcult);
                        if (MobileParty.MainParty.MapFaction.GetStanceWith(mFact).IsAtWar)
                        {
                            TextObject textObject = new TextObject("{=Fov128x007}This party will not follow you, you need to be neutral with {VAL}.").SetTextVariable("VAL", mcult.Name);
                            return new Tuple<bool, TextObject> (false, textObject);
                        }
                    }                    
                }
            }            
            return new Tuple<bool, TextObject>(true, null);
        }

        /// <summary>
        /// Agents are added to FourberieBehavior._agentsParty. Every other action builds a bandit
        /// party from the left rosters and then makes it a follower (newBanditParty) or sends it at
        /// _partyTemp (sendDiversion).
        /// </summary>
        public static bool LadsOnDoneClicked(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty)
        {
            if (_partyTemp != null)
            {
                if (_mapAction == "trainSaboteurs")
                {
                    FourberieBehavior._agentsParty.MemberRoster.Add(leftMemberRoster);
                }
                else
                {                    
                    Dictionary<CultureObject, int> cultdecide = new Dictionary<CultureObject, int>();                    
                    foreach (TroopRosterElement element in leftMemberRoster.GetTroopRoster())
                    {
                        if (element.Character.Culture != null && element.Character.Culture.IsBandit)
                        {
                            cultdecide.TryGetValue(element.Character.Culture, out int cultComCount);
                            cultdecide[element.Character.Culture] = cultComCount + 1;
                        }
                    }
                    CultureObject mcult = MBObjectManager.Instance.GetObject<CultureObject>("looters");
                    if (cultdecide.Any())
                    {
                        // Same main-culture choice as LadsDoneButtonCondition, so the accepted
                        // party is built for the culture that was checked.
                        mcult = cultdecide.FirstOrDefault(x => x.Value == cultdecide.Values.Max()).Key;
                    }
                    // The clan and home hideout default to the nearest hideout's; when the main
                    // culture can own settlements, its own clan and its nearest hideout are used
                    // instead.
                    Settlement culthid = SettlementHelper.FindNearestSettlement((Settlement x) => x.IsHideout);
                    Clan cBanditFact = Clan.BanditFactions.FirstOrDefault((Clan p) => p.Culture == culthid.Culture);
                    if (mcult != null && mcult.CanHaveSettlement)
                    {
                        cBanditFact = Clan.BanditFactions.FirstOrDefault((Clan p) => p.Culture == mcult);
                        culthid = SettlementHelper.FindNearestSettlement((Settlement x) => x.IsHideout && x.Culture == mcult);
                    }
                    MobileParty banditParty = BanditPartyComponent.CreateBanditParty(cBanditFact.StringId + "_1", cBanditFact, culthid.Hideout, false);
                    // The party is built from the left member and prisoner rosters within 2 units
                    // of the main party.
                    banditParty.InitializeMobilePartyAroundPosition(leftMemberRoster, leftPrisonRoster, MobileParty.MainParty.Position2D, 2f, 0f);
                    FourbBanditBehavior.InitBanditParty(banditParty, cBanditFact, cBanditFact.Name);                   
                    if (_mapAction == "newBanditParty")
                    {
                        Clan mFact = Clan.BanditFactions.FirstOrDefault((Clan p) => p.Culture == mcult);
                        if (MobileParty.MainParty.MapFaction.GetStanceWith(mFact).IsAtWar)
                        {
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov128x007}This party will not follow you, you need to be neutral with {VAL}.").SetTextVariable("VAL", mcult.Name).ToString(), Colors.Red));
                        }
                        else
                        {
                            // Followers are ignored by others for three days and stop making their
                            // own decisions; they hold position while the player is in a
                            // settlement and escort the player otherwise. FollowBanditsRequest
                            // sets up followers the same way.
                            banditParty.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3f));
                            banditParty.Ai.SetDoNotMakeNewDecisions(true);
                            if (MobileParty.MainParty.CurrentSettlement != null)
                            {
                                banditParty.Ai.SetMoveModeHold();
                            }
                            else
                            {
                                banditParty.Ai.SetMoveEscortParty(MobileParty.MainParty);
                            }
                            FourberieBehavior._banditsFollowers.Add(banditParty);
                        }
                    }
                    else if (_mapAction == "sendDiversion")
                    {                        
                        // Diversion parties are slowed by item weight, made fully aggressive,
                        // ignored for 12 hours and sent to engage _partyTemp.
                        Helpers.MobilePartyHelper.TryMatchPartySpeedWithItemWeight(banditParty, 8f, null);
                        banditParty.Aggressiveness = 1;
                        banditParty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(12));
                        banditParty.Ai.SetDoNotMakeNewDecisions(true);
                        banditParty.Ai.SetMoveEngageParty(_partyTemp);
                    }
                }                
            }            
            bool answ = true;
            return answ;
        }

        /// <summary>
        /// Lists bandit parties within 15 units, nearest first, that are free, not boss parties and
        /// leaderless, skipping _insubandF, quest parties and one fixed party id; chosen parties
        /// become followers at a strength cost.
        /// </summary>
        public static void FollowBanditsRequest()
        {
            int totB = 0;
            List<InquiryElement> list = new List<InquiryElement>();
            IOrderedEnumerable<MobileParty> orderedEnumerable = from x in MobileParty.AllBanditParties where x.GetTrackDistanceToMainAgent() <= 15f && x.MapEvent == null && x.CurrentSettlement == null && !x.IsBanditBossParty && x.LeaderHero == null orderby x.GetTrackDistanceToMainAgent() select x;
            // dicHord tracks each culture's remaining strength as parties are listed. Example:
            // strength 300 and two 20-man parties at 200 each leave the first enabled and show the
            // second as too weak, since only 100 is left.
            Dictionary<string, int> dicHord = new Dictionary<string, int>();
            foreach (MobileParty mobileParty in orderedEnumerable)
            {
                if (mobileParty.MapFaction.Culture != null)
                {
                    if (FourberieBehavior._supportedBandits.TryGetValue(mobileParty.MapFaction.Culture.StringId, out int value) && mobileParty != FourberieBehavior._insubandF && !mobileParty.IsCurrentlyUsedByAQuest && mobileParty.StringId != "ebdi_deserters_party_1")
                    {
                        CultureObject cl = mobileParty.MapFaction.Culture;
                        string cultString = cl.StringId;
                        if (!dicHord.ContainsKey(cultString))
                        {
                            dicHord.Add(cultString, value);
                        }
                        // Parties already without their own decisions and without a target
                        // settlement are added straight to the followers, without being listed or
                        // charged.
                        if (mobileParty.Ai.DoNotMakeNewDecisions && mobileParty.TargetSettlement == null)
                        {
                            if (!FourberieBehavior._banditsFollowers.Contains(mobileParty))
                            {
                                FourberieBehavior._banditsFollowers.Add(mobileParty);
                                mobileParty.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3f));
                                mobileParty.Ai.SetDoNotMakeNewDecisions(true);
                                if (MobileParty.MainParty.CurrentSettlement != null)
                                {
                                    mobileParty.Ai.SetMoveModeHold();
                                }
                                else
                                {
                                    mobileParty.Ai.SetMoveEscortParty(MobileParty.MainParty);
                                }
                            }
                        }
                        else if (!mobileParty.Ai.DoNotMakeNewDecisions)
                        {                            
                            int num2 = mobileParty.Party.MemberRoster.TotalManCount;
                            int choiceBande = num2 * FourbBanditBehavior._onMapCost;
                            dicHord.TryGetValue(cultString, out int strBap);
                            string valminstr = new TextObject("{=Fov123x65}Select and click continue to request that this party follow you.").ToString();
                            bool isEnabled = true;
                            if (MobileParty.MainParty.MapFaction.GetStanceWith(mobileParty.MapFaction).IsAtWar)
                            {
                                valminstr = new TextObject("{=Fov128x007}This party will not follow you, you need to be neutral with {VAL}.").SetTextVariable("VAL", cl.Name.ToString()).ToString();
                                isEnabled = false;
                            }
                            else if (strBap < choiceBande)
                            {
                                valminstr = new TextObject("{=FoOutlaw19}{CULT} are too weak to join you!").SetTextVariable("CULT", cl.Name.ToString()).ToString();
                                isEnabled = false;
                            }                             
                            // The budget drops for every listed party, even a disabled one, so a
                            // party at war still uses up its culture's strength in the list.
                            totB++;
                            dicHord[cultString] = strBap - choiceBande;
                            int xx = mobileParty.Party.PrisonRoster.TotalManCount;
                            list.Add(new InquiryElement(mobileParty, "<img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + num2.ToString() + "    <img src=\"General\\Icons\\Speed@2x\" extend=\"8\"> " + (int)mobileParty.Speed + "    Prisoners: " + xx, new ImageIdentifier(mobileParty.MapFaction.Banner), isEnabled, valminstr));
                            // Listed parties get SetDoNotAttackMainParty(96) whether or not the
                            // player picks them.
                            mobileParty.Ai.SetDoNotAttackMainParty(96);
                        }
                        // Parties within 1 unit are moved to a reachable point around them.
                        if (mobileParty.GetTrackDistanceToMainAgent() <= 1f)
                        {                            
                            Vec2 pos = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(mobileParty.Position2D, 3.5f, 2f);
                            mobileParty.Position2D = pos;                            
                        }

                    }                   
                }
            }
            if (totB > 0)
            {
                string ttitle = new TextObject("{=FoSafHou71}Choose an action").ToString();                
                string text3 = new TextObject("{=DM6luo3c}Continue").ToString();
                string txtout = new TextObject("{=Fov123x256}The horde will cost you denars every day.{newline}It will also increase your criminal rating with faction of the closest settlement (relative to your current position on the map).").ToString();
                // Up to 50 parties can be chosen. Each becomes a follower, its items are replaced
                // by grain, its culture pays _onMapCost per man, and morale rises by men / 5.
                // Example: 17 men cost 170 strength and add 3 morale.
                MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(ttitle, txtout, list, true, 1, 50, text3, null, delegate (List<InquiryElement> args)
                {
                    if (args != null && args.Any())
                    {
                        for (int i = args.Count - 1; i >= 0; i--)
                        {
                            if (args[i].Identifier is MobileParty mobileParty && !mobileParty.IsMainParty)
                            {                                
                                FourberieBehavior._banditsFollowers.Add(mobileParty);
                                int votresoldats = mobileParty.MemberRoster.TotalManCount;                                
                                mobileParty.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(3f));
                                mobileParty.Ai.SetDoNotMakeNewDecisions(true);
                                if (MobileParty.MainParty.CurrentSettlement != null)
                                {
                                    mobileParty.Ai.SetMoveModeHold();
                                }
                                else
                                {
                                    mobileParty.Ai.SetMoveEscortParty(MobileParty.MainParty);
                                }
                                FourbBanditBehavior.BanditsItemRosterRoutine(mobileParty, true);
                                int num2 = votresoldats * FourbBanditBehavior._onMapCost;
                                CultureObject cl = mobileParty.MapFaction.Culture;
                                FourbBanditBehavior.BanditsDiploLogic(cl.StringId, cl.Name.ToString(), -num2, false, 0, false, false);
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoOutlaw18}A {CULT} party is following you with {COUNT} men.").SetTextVariable("CULT", mobileParty.MapFaction.Culture.ToString()).SetTextVariable("COUNT", votresoldats.ToString()).ToString()));
                                MobileParty.MainParty.RecentEventsMorale += votresoldats / 5;
                            }
                        }
                    }
                }, null, ""), true, false);
                return;
            }
            // Reached only when no party qualified, since the inquiry branch returns.
            if (totB == 0)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoOutlaw20}There are no available bandit parties nearby.").ToString()));
            }
        }

        /// <summary>
        /// Adds grain equal to the party's positive FoodChange when its stored food is below that
        /// amount; a FoodChange of zero or less adds nothing.
        /// </summary>
        public static void BanditsItemRosterRoutine(MobileParty mparty, bool isClearRoster)
        {
            if (isClearRoster)
            {
                mparty.ItemRoster.Clear();
            }            
            var foodt = (int)mparty.FoodChange;
            if (foodt > 0)
            {
                if (mparty.TotalFoodAtInventory < foodt)
                {
                    mparty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("grain"), foodt); 
                }
            }
        }        
        /// <summary>
        /// Sets the clan and name, then trade gold of 10 × men × (0.5..1.5). Example: 20 men give
        /// 100 to 300 gold.
        /// </summary>
        public static void InitBanditParty(MobileParty banditParty, Clan faction, TextObject customName)
        {
            banditParty.Party.SetVisualAsDirty();            
            banditParty.ActualClan = faction;
            banditParty.SetCustomName(customName);
            int day = (int)(10f * (float)banditParty.Party.MemberRoster.TotalManCount * (0.5f + 1f * MBRandom.RandomFloat));
            banditParty.InitializePartyTrade(day);
            var allItems = TaleWorlds.CampaignSystem.Extensions.Items.All;
            foreach (ItemObject item in allItems)
            {
                if (item.IsFood)
                {
                    int th = 16;
                    // Per food item, men × 16 / item value times four random floats, rounded at
                    // random. Example: 20 men and value 10 give at most 32, and the four factors
                    // average 1/16, so about 2 items.
                    int num = MBRandom.RoundRandomized((float)banditParty.MemberRoster.TotalManCount * (1f / (float)((int)item.Value)) * th * MBRandom.RandomFloat * MBRandom.RandomFloat * MBRandom.RandomFloat * MBRandom.RandomFloat);
                    if (num > 0)
                    {
                        banditParty.ItemRoster.AddToCounts(item, num);
                    }
                }
            }            
        }

        /// <summary>
        /// Sets the stance between the bandit clans of one culture and the player side: the
        /// player's kingdom when the hero leads it, otherwise the player clan. A kingdom leader is
        /// affected only with bypassKindomCheck.
        /// </summary>
        public static void BanditMakeStanceWith(string banditCulture, bool toMakeNeutral, bool bypassKindomCheck)
        {

            IFaction factionHer = Clan.PlayerClan;
            if (factionHer.MapFaction.IsKingdomFaction && Hero.MainHero.IsKingdomLeader)
            {
                factionHer = Hero.MainHero.MapFaction;
            }
            if (!Hero.MainHero.IsKingdomLeader || bypassKindomCheck)
            {
                int banDitCul = 0;
                foreach (Clan Fact in Clan.BanditFactions.Where(x => x.Culture.StringId == banditCulture))
                {
                    if (Fact != null)
                    {
                        banDitCul++;
                        if (toMakeNeutral)
                        {
                            // Returns from the whole method on the first clan already in the
                            // requested stance, so later clans of the same culture are not handled
                            // in that call.
                            if (Fact.MapFaction.GetStanceWith(factionHer).IsNeutral)
                            {
                                return;
                            }
                            MakePeaceAction.Apply(factionHer, Fact, 0);
                        }
                        else
                        {
                            if (Fact.MapFaction.GetStanceWith(factionHer).IsAtWar)
                            {
                                return;
                            }
                            // Hostility is set by writing 1 into the stance object's private
                            // _stanceType field through reflection; OnWarDeclared is then raised
                            // by hand, so listeners such as BanditOnWarDeclared still run.
                            FieldInfo field = Fact.MapFaction.GetStanceWith(factionHer).GetType().GetField("_stanceType", BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            field.SetValue(Fact.MapFaction.GetStanceWith(factionHer), 1);
                            IFaction targ = Fact;
                            IFaction banda = factionHer;
                            // When one side is a kingdom and the other holds more than 1 + 20% of
                            // its fief count, that kingdom's stagnation becomes 85% of itself
                            // minus 3, floored at 0. Example: 40 becomes 31.
                            if (targ.IsKingdomFaction && banda.Fiefs.Count() > 1f + targ.Fiefs.Count() * 0.2f)
                            {
                                Kingdom knd = (Kingdom)targ;
                                knd.PoliticalStagnation = (int)(knd.PoliticalStagnation * 0.85f - 3f);
                                if (knd.PoliticalStagnation < 0)
                                {
                                    knd.PoliticalStagnation = 0;
                                }
                            }
                            if (banda.IsKingdomFaction && targ.Fiefs.Count() > 1f + banda.Fiefs.Count() * 0.2f)
                            {
                                Kingdom knd = (Kingdom)banda;
                                knd.PoliticalStagnation = (int)(knd.PoliticalStagnation * 0.85f - 3f);
                                if (knd.PoliticalStagnation < 0)
                                {
                                    knd.PoliticalStagnation = 0;
                                }
                            }
                            // When the player's faction is involved, visible settlements and
                            // parties of the other side are marked for a visual refresh.
                            if (targ == Hero.MainHero.MapFaction || banda == Hero.MainHero.MapFaction)
                            {                            
                                IFaction dirtySide = (targ == Hero.MainHero.MapFaction) ? banda : targ;                            
                                foreach (Settlement party in Settlement.All.Where(party => party.IsVisible && party.MapFaction == dirtySide))
                                {
                                    party.Party.SetVisualAsDirty();
                                }
                                foreach (MobileParty party in MobileParty.All.Where(party => party.IsVisible && party.MapFaction == dirtySide))
                                {
                                    party.Party.SetVisualAsDirty();
                                }
                            }
                            CampaignEventDispatcher.Instance.OnWarDeclared(banda, targ, DeclareWarAction.DeclareWarDetail.Default);
                        }
                    }
                }
                // banDitCul counts the matching clans; zero means no bandit clan has this culture.
                if (banDitCul == 0)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=noTxt}Error: Bandit clan missing").ToString(), Colors.Red));
                }
            }
        }

        /// <summary>
        /// Shows the relation with the hideout culture, which features it unlocks, and the truce or
        /// war choices; a picked row opens the bandit menu, starts the truce talk, breaks the truce
        /// or declares war.
        /// </summary>
        private void BanditsConnectionList()
        {
            List<InquiryElement> list = new List<InquiryElement>();
            Settlement setCur = Settlement.CurrentSettlement;
            CultureObject cult = setCur.MapFaction.Culture;
            string FoTruceId = "FoTruce" + cult.StringId;
            FourberieBehavior._stringIntDico.TryGetValue(cult.StringId, out int bandrel);            
            string text4 = new TextObject("{=Fov123x270}Support this faction to improve your relation with them and unlock bandit-related features.").ToString();
            string text5 = new TextObject("{=Fov128x030}Declare war on this bandit faction. They will likely not appreciate this decision...").ToString();
            string text6 = "<img src=\"SPGeneral\\MapOverlay\\Encounter\\WarIcon\" extend=\"4\">";
            string text7 = "<img src=\"SPGeneral\\GameMenu\\ransom_icon\" extend =\"10\">";
            // betray is true when the hideout faction is already at war with the player; sthbetray
            // is true when the hero leads a kingdom.
            bool betray = setCur.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction);
            string text8 = new TextObject("{=Fov123x271}Hostile actions against this faction will greatly reduce your relations. You may face severe consequences once your relation reaches {VAL} or below.").SetTextVariable("VAL", FourbBanditBehavior._banditsRelationCritical).ToString();
            string text9 = "<img src=\"General\\Icons\\icon_quest_failed_mark\" extend=\"5\">";
            string text10 = "<img src=\"General\\Icons\\icon_quest_done_checkmark\" extend=\"5\">";
            string image1 = ((bandrel >= FourbBanditBehavior._banditsRelationService) ? text10 : text9);
            string image2 = ((bandrel >= FourbBanditBehavior._banditsRelationHigh) ? text10 : text9);
            string text11 = new TextObject("{=Fov123x272}Only available if you are the ruler of a kingdom.").ToString();
            string text12 = new TextObject("{=Fov123x273}The bandits will become neutral with your clan. Not active if part of any kingdom.").ToString();
            bool sthbetray = Hero.MainHero.MapFaction != null && Hero.MainHero.MapFaction.IsKingdomFaction && Hero.MainHero.MapFaction.Leader != null && Hero.MainHero.MapFaction.Leader == Hero.MainHero;
            // An existing FoTruce entry switches the row to Break the truce with the current
            // price. Either truce row is enabled only for a kingdom ruler.
            if (FourberieBehavior._stringIntDico.ContainsKey(FoTruceId)) {
                int banditsTrucePrice = FourbBanditBehavior.BanditsTrucePrice(cult.StringId);
                string text13 = new TextObject("{=Fov123x274}Currently paying {VAL}{GOLD_ICON}.").SetTextVariable("VAL", banditsTrucePrice).ToString();
                list.Add(new InquiryElement("breakTruce", text6 + new TextObject("{=Fov123x275}Break the truce").ToString(), null, sthbetray, text13));
            } else {                
                list.Add(new InquiryElement("negoTruce", text7 + new TextObject("{=Fov123x276}Negotiate a truce").ToString(), null, sthbetray, text11));
            }
            list.Add(new InquiryElement("null", new TextObject("{=Fov123x277}Relation with {VAL} is {VAL2}.").SetTextVariable("VAL", cult.Name.ToString()).SetTextVariable("VAL2", bandrel).ToString(), null, false, null));
            list.Add(new InquiryElement("null", new TextObject("{=Fov123x280}{VAL} relation and above").SetTextVariable("VAL", FourbBanditBehavior._banditsRelationService).ToString(), null, false, null));
            // Feature rows are enabled by the relation thresholds; picking a toMenu row just opens
            // hideout_fourberie, and rows with the id "null" do nothing.
            list.Add(new InquiryElement("toMenu", image1 + new TextObject("{=FoOutlaw12}Get some lads").ToString(), null, bandrel >= FourbBanditBehavior._banditsRelationService, null));
            list.Add(new InquiryElement("toMenu", image1 + new TextObject("{=FoOutlaw16}Black market").ToString(), null, bandrel >= FourbBanditBehavior._banditsRelationService, null));
            list.Add(new InquiryElement("toMenu", image1 + new TextObject("{=FoMa04}Heal your wounds").ToString(), null, bandrel >= FourbBanditBehavior._banditsRelationService, null));
            list.Add(new InquiryElement("toMenu", image1 + new TextObject("{=Fov123x279}Wait in hideouts").ToString(), null, bandrel >= FourbBanditBehavior._banditsRelationService, null));
            list.Add(new InquiryElement("null", image1 + new TextObject("{=Fov123x281}Become neutral with your clan").ToString(), null, bandrel >= FourbBanditBehavior._banditsRelationService, text12));
            list.Add(new InquiryElement("toMenu", image1 + new TextObject("{=Fov123x278}Call the horde").ToString(), null, bandrel >= FourbBanditBehavior._banditsRelationService, null));
            list.Add(new InquiryElement("null", new TextObject("{=Fov123x280}{VAL} relation and above").SetTextVariable("VAL", FourbBanditBehavior._banditsRelationHigh).ToString(), null, false, null));
            list.Add(new InquiryElement("toMenu", image2 + new TextObject("{=FoSafHou02}Build a safe house.").ToString(), null, bandrel >= FourbBanditBehavior._banditsRelationHigh, null));
            // The war row is offered only when the hero is not a kingdom ruler and the faction is
            // not already at war with the player.
            if (!sthbetray && !betray) {
                list.Add(new InquiryElement("betray", text6 + new TextObject("{=EbB9y2zZ}Declare war").ToString(), null, true, text5));
            }
            string title = new TextObject("{=Fov123x260}Bandit connection").ToString();
            string txts = new TextObject("{=NoTXT}{VAL1}{newline}{VAL2}{newline}{VAL3}").SetTextVariable("VAL1", text4).SetTextVariable("VAL2", text8).ToString();
            string text15 = new TextObject("{=DM6luo3c}Continue").ToString();
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, txts, list, true, 1, 1, text15, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any())
                {
                    InformationManager.HideInquiry();
                    string text11 = args.Select(element => element.Identifier as string).First();
                    if (text11 == "toMenu")
                    {
                        GameMenu.SwitchToMenu("hideout_fourberie");
                    }
                    else if (text11 == "negoTruce")
                    {
                        _dialogActive = 1;
                        // The boss is a non-hero outlaw of the hideout culture at level 26 when
                        // one exists, otherwise any non-hero outlaw of that culture.
                        CharacterObject banditBoss = CharacterObject.All.FirstOrDefault((CharacterObject t) => !t.IsHero && t.Occupation == Occupation.Outlaw && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture);
                        if (banditBoss == null)
                        {
                            banditBoss = CharacterObject.All.FirstOrDefault((CharacterObject t) => !t.IsHero && t.Occupation == Occupation.Outlaw && t.Culture == Settlement.CurrentSettlement.Culture);
                        }
                        CampaignMapConversation.OpenConversation(new ConversationCharacterData(CharacterObject.PlayerCharacter, null, false, false, false, false, false, false), new ConversationCharacterData(banditBoss, null, false, false, false, false, false, false));
                    }
                    else if (text11 == "breakTruce")
                    {
                        // Breaking removes the FoTruce entry, turns hostile bypassing the kingdom
                        // check, and leaves the hideout.
                        FourberieBehavior._stringIntDico.Remove(FoTruceId);
                        FourbBanditBehavior.BanditMakeStanceWith(cult.StringId, false, true);
                        PlayerEncounter.LeaveSettlement();
                        PlayerEncounter.Finish(true);
                    }
                    else if (text11 == "betray")
                    {
                        // Costs 20 relation with a message, then sets a hostile stance (which
                        // BanditMakeStanceWith skips for a kingdom leader) and returns to the
                        // hideout menu.
                        FourbBanditBehavior.BanditsDiploLogic(setCur.Culture.StringId, setCur.Culture.Name.ToString(), 0, false, -20, true, true);
                        FourbBanditBehavior.BanditMakeStanceWith(setCur.Culture.StringId, false, false);
                        GameMenu.SwitchToMenu("hideout_place");
                    }
                }
            }, null, ""), false, false);
        }

        /// <summary>
        /// True for a neutral, moving bandit party that is not in a battle, not used by a quest and
        /// not already following.
        /// </summary>
        private bool conv_evilpact_cond()
        {
            MobileParty mbparty = MobileParty.ConversationParty;
            if (FourberieBehavior._banditsFollowers.Contains(mbparty))
            {
                return false;
            }   
            return (mbparty != null && mbparty.IsBandit && !mbparty.IsCurrentlyUsedByAQuest && mbparty.IsMoving && mbparty.MapEvent == null && mbparty.MapFaction.GetStanceWith(Clan.PlayerClan.MapFaction).IsNeutral);
        }

        private bool conv_followers_cond()
        {
            MobileParty mbParty = MobileParty.ConversationParty;
            return (mbParty != null && FourberieBehavior._banditsFollowers.Contains(mbParty));
        }

        private bool fb_followermanage_cond(out TextObject hintText)
        {
            hintText = new TextObject("{=Fov123x282}Choose this dialog option to manage this party.");
            return true;
        }

        /// <summary>
        /// Needs relation at least _banditsRelationService and strength strictly above men ×
        /// _onMapCost; _insubandF and parties without a faction culture get the destroy hint
        /// instead.
        /// </summary>
        private bool fb_factstrng_cond(out TextObject hintText)
        {
            MobileParty mbParty = MobileParty.ConversationParty;
            if (mbParty != null && (mbParty != FourberieBehavior._insubandF && mbParty.MapFaction != null) && mbParty.MapFaction.Culture != null)
            {
                CultureObject cl = mbParty.MapFaction.Culture;                
                int xc = MobileParty.ConversationParty.MemberRoster.TotalManCount;
                int xgold = xc * FourbBanditBehavior._onMapCost;
                FourberieBehavior._stringIntDico.TryGetValue(cl.StringId, out int banRelat);
                FourberieBehavior._supportedBandits.TryGetValue(cl.StringId, out int banStr);
                if (banRelat < FourbBanditBehavior._banditsRelationService)
                {
                    hintText = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.").SetTextVariable("LIMITREL", FourbBanditBehavior._banditsRelationService).SetTextVariable("GANGLEAD", cl.Name.ToString());
                    return false;
                }
                else if (banStr > xgold)
                {
                    hintText = new TextObject("{=Fov90xx28}The {CULT} will lose {STRC} str.").SetTextVariable("CULT", cl.Name.ToString()).SetTextVariable("STRC", xgold);
                    return true;
                }
                else
                {
                    hintText = new TextObject("{=FoOutlaw19}{CULT} are too weak to join you!").SetTextVariable("CULT", cl.Name.ToString());
                    return false;
                }
            }
            else
            {
                hintText = new TextObject("{=FoInsu04}Just destroy this bandit party...");
                return false;
            }
        }

        /// <summary>
        /// Sets the hideout background, strength and relation lines; CRIME is set only when the
        /// nearest non-hideout settlement's owner belongs to a kingdom.
        /// </summary>
        private static void fb_menu_hide_on_init(MenuCallbackArgs args)
        {
            Settlement set = Settlement.CurrentSettlement;            
            CultureObject cult = set.Culture;
            args.MenuContext.SetBackgroundMeshName(set.Hideout.WaitMeshName);
            FourberieBehavior._supportedBandits.TryGetValue(cult.StringId, out int val);
            TextObject textObject = new TextObject("{=FoOutlaw11}Strength of {CULT}: {VAL}").SetTextVariable("CULT", cult.Name.ToString()).SetTextVariable("VAL", val);
            MBTextManager.SetTextVariable("STR", textObject, false);
            FourberieBehavior._stringIntDico.TryGetValue(cult.StringId, out int val2);
            TextObject textObject2 = new TextObject("{=Fov123x141}Current relation is {VAL}.").SetTextVariable("VAL", val2);
            MBTextManager.SetTextVariable("REL", textObject2, false);
            MBTextManager.SetTextVariable("NWL", FourberieBehavior.newl, false);
            Settlement set2 = SettlementHelper.FindNearestSettlement(x => !x.IsHideout);
            if (set2 != null && set2.OwnerClan != null && set2.OwnerClan.Kingdom != null)
            {
                TextObject textObject3 = new TextObject("{=FoOutlaw32}This hideout lies in the kingdom of {KING}, and your criminal rating is {RATE}.").SetTextVariable("KING", set2.OwnerClan.Kingdom.ToString()).SetTextVariable("RATE", (int)set2.OwnerClan.MapFaction.MainHeroCrimeRating);
                MBTextManager.SetTextVariable("CRIME", textObject3, false);
            }
        }

        /// <summary>
        /// Checks in order: relation at service level, nearness to the crime base, crime rating,
        /// Roguery, then the scheme network; the first match sets the hint and returns true.
        /// </summary>
        private bool fb_netlvl_cond(out TextObject hintText)
        {
            MobileParty mbParty = MobileParty.ConversationParty;
            if (mbParty != null && mbParty != FourberieBehavior._insubandF)
            {
                CultureObject cl = mbParty.MapFaction.Culture;
                FourberieBehavior._stringIntDico.TryGetValue(cl.StringId, out int num);
                Settlement set = SettlementHelper.FindNearestSettlement(x => !x.IsHideout && x.OwnerClan != null && x.OwnerClan.Kingdom != null, null);
                int rogueP = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery) / 3;
                if (num >= FourbBanditBehavior._banditsRelationService)
                {
                    hintText = new TextObject("{=Fov1211x062}Known because you have a good relation with this bandit faction.");
                    return true;
                }
                if (FourberieBehavior._crimebase != null && FourberieBehavior._crimebase.GetTrackDistanceToMainAgent() < 100f)
                {
                    hintText = new TextObject("{=Fov1211x063}Known because you are in the influence zone of your criminal base.");
                    return true;
                }
                // Passes at crime rating 25 or more (× 2 ≥ 50), at Roguery 150 or more (÷ 3 ≥ 50,
                // integer division), or with a scheme network of 50 in the nearest kingdom.
                if (set != null && set.OwnerClan.Kingdom.MainHeroCrimeRating * 2f >= 50f)
                {
                    hintText = new TextObject("{=Fov1211x064}Known because you have a high criminal rate in this kingdom.");
                    return true;
                }
                if (set != null && rogueP >= 50)
                {
                    hintText = new TextObject("{=Fov1211x065}Known because you have a high level of roguery.");
                    return true;
                }
                if (set != null && FourberieBehavior.SchemeNet(set.OwnerClan.Kingdom) >= 50)
                {
                    hintText = new TextObject("{=Fov1211x066}Known because you have a good criminal network in this kingdom.");
                    return true;
                }
                hintText = new TextObject("{=Fov128x009}You are not really known here... (increase your criminal rating, roguery skill, criminal network, or relation with this bandit faction)");
                return false;
            }
            else
            {
                hintText = new TextObject("{=FoInsu04}Just destroy this bandit party...");
                return false;
            }
        }
        
        /// <summary>
        /// Joining is blocked while the player clan is in a kingdom and below relation 0 with the
        /// culture; otherwise the hint warns of the crime rating.
        /// </summary>
        private bool fb_banditjoin_cond(out TextObject hintText)
        {
            MobileParty mbParty = MobileParty.ConversationParty;
            if (mbParty != null && mbParty != FourberieBehavior._insubandF)
            {
                CultureObject cl = mbParty.MapFaction.Culture;
                FourberieBehavior._stringIntDico.TryGetValue(cl.StringId, out int num);
                if (Hero.MainHero.Clan.MapFaction.IsKingdomFaction)
                {
                    hintText = new TextObject("{=Fov1211x059}Not possible while being part of a kingdom.");
                    return false;
                }
                if (num < 0)
                {
                    hintText = new TextObject("{=Fov1211x060}Relation with this bandit faction must be above or equal to {VAL}.").SetTextVariable("VAL", 0);
                    return false;
                }
                
                hintText = new TextObject("{=Fov1211x061}The kingdom closest to your position on the world map will consider you a criminal and declare war on you.");
                return true;
            }
            else
            {
                hintText = new TextObject("{=FoInsu04}Just destroy this bandit party...");
                return false;
            }
        }

        /// <summary>
        /// Price is 1000 + nearest town prosperity / 100, halved when key 560 holds more than 2.
        /// Example: prosperity 5000 gives 1050, or 525.
        /// </summary>
        public static bool hide_healwound_cond(MenuCallbackArgs args)
        {
            
            int cost = 1000 + (int)SettlementHelper.FindNearestTown(null, null).Town.Prosperity / 100;
            FourberieBehavior._crimeValue.TryGetValue(560, out int num);
            if (num > 2)
            {
                cost = cost / 2;
            }
            args.Tooltip = new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", cost);
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool xx = false;
            bool flag = true;
            TextObject text = new TextObject("OK");
            CultureObject target = Settlement.CurrentSettlement.Culture;
            FourberieBehavior._stringIntDico.TryGetValue(target.StringId, out int banRelat);
            int price = Hero.MainHero.Gold;
            // The checks stop at the first failure: relation below service, full health, then not
            // enough gold.
            if (banRelat < FourbBanditBehavior._banditsRelationService)
            {
                xx = true;
                flag = false;
                text = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.").SetTextVariable("LIMITREL", FourbBanditBehavior._banditsRelationService).SetTextVariable("GANGLEAD", target.Name.ToString());
            }
            else if (Hero.MainHero.IsHealthFull())
            {
                xx = true;
                flag = false;
                text = new TextObject("{=Fov123x242}Health is 100%");
            }
            else if (price < cost)
            {
                xx = true;
                flag = false;
                text = new TextObject("{=FoCom88}Not enough gold. You need a minimum of {COST}{GOLD_ICON} to start the deal.").SetTextVariable("COST", cost);
            }
            return MenuHelper.SetOptionProperties(args, flag, xx, text);
        }

        private bool fb_questused_cond()
        {
            MobileParty mbParty = MobileParty.ConversationParty;
            return (mbParty != null && mbParty.IsBandit && mbParty.ActualClan.Culture.CanHaveSettlement && !mbParty.IsCurrentlyUsedByAQuest && !FourberieBehavior._banditsFollowers.Contains(mbParty));
        }
        /// <summary>
        /// Same as fb_questused_cond plus hero level 10 or below.
        /// </summary>
        private bool fb_questusedjoin_cond()
        {
            MobileParty mbParty = MobileParty.ConversationParty;
            return (Hero.MainHero.Level <= 10 && mbParty != null && mbParty.IsBandit && mbParty.ActualClan.Culture.CanHaveSettlement && !mbParty.IsCurrentlyUsedByAQuest && !FourberieBehavior._banditsFollowers.Contains(mbParty));
        }

        private bool fb_followermerge_cond()
        {
            MobileParty mbParty = MobileParty.ConversationParty;
            if (FourberieBehavior._banditsFollowers.Contains(mbParty))
            {
                return false;
            }            
            return true;
        }

        /// <summary>
        /// Blocks the bandit menu at or below the critical relation and tells the player how fast
        /// the weekly recovery raises it.
        /// </summary>
        private bool hide_mainmenu_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool xx = false;
            bool flag = true;
            TextObject text = new TextObject("OK");
            CultureObject target = Settlement.CurrentSettlement.Culture;
            FourberieBehavior._stringIntDico.TryGetValue(target.StringId, out int banRelat);
            if (banRelat <= FourbBanditBehavior._banditsRelationCritical)
            {
                string literalObject = new TextObject("{=Fov123x283}week").ToString();
                xx = true;
                flag = false;
                text = new TextObject("{=Fov123x284}You are considered a true enemy of {VAL}. You'd better leave them alone for some time (Current relation is {VAL2}, increasing by +{VAL3} per {VAL4}).").SetTextVariable("VAL", target.Name.ToString()).SetTextVariable("VAL2", banRelat).SetTextVariable("VAL3", FourbBanditBehavior._relationRecovery).SetTextVariable("VAL4", literalObject);
            }
            return MenuHelper.SetOptionProperties(args, flag, xx, text);
        }

        /// <summary>
        /// Always enabled; it only sets the icon and an OK tooltip.
        /// </summary>
        private static bool bandits_connection_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ShowMercy;
            bool xx = false;
            bool flag = true;
            TextObject text = new TextObject("OK");
            return MenuHelper.SetOptionProperties(args, flag, xx, text);
        }

        
        private static bool BlackMarkt_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool xx = false;
            bool flag = true;
            TextObject text = new TextObject("OK");
            CultureObject target = Settlement.CurrentSettlement.Culture;
            FourberieBehavior._stringIntDico.TryGetValue(target.StringId, out int banRelat);
            if (banRelat < FourbBanditBehavior._banditsRelationService)
            {
                xx = true;
                flag = false;
                text = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.").SetTextVariable("LIMITREL", FourbBanditBehavior._banditsRelationService).SetTextVariable("GANGLEAD", target.Name.ToString());
            }
            return MenuHelper.SetOptionProperties(args, flag, xx, text);
        }

        /// <summary>
        /// Disabled at 10000 strength or more, below the 13000 clamp in BanditsDiploLogic.
        /// </summary>
        private static bool Giveaway_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Pillage;
            args.Tooltip = new TextObject("{=Fov128x010}Gain +{VAL} relation per donation equivalent to a +{VAL2} strength increase.").SetTextVariable("VAL", 1).SetTextVariable("VAL2", 50);
            bool xx = false;
            bool flag = true;
            TextObject text = new TextObject("OK");
            FourberieBehavior._supportedBandits.TryGetValue(Settlement.CurrentSettlement.Culture.StringId, out int banStr);
            if (banStr >= 10000)
            {
                xx = true;
                flag = false;
                text = new TextObject("{=Fov128x033}Maximum strength reached: {VAL}").SetTextVariable("VAL", 10000);
            }
            return MenuHelper.SetOptionProperties(args, flag, xx, text);
        }        

        /// <summary>
        /// Needs relation at service level, strength for at least one recruit, and a free slot; the
        /// first failure sets the tooltip.
        /// </summary>
        private static bool GetLads_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.TroopSelection;
            bool xx = false;
            bool flag = true;
            TextObject text = new TextObject("OK");
            CultureObject target = Settlement.CurrentSettlement.Culture;
            FourberieBehavior._supportedBandits.TryGetValue(target.StringId, out int banStr);
            FourberieBehavior._stringIntDico.TryGetValue(target.StringId, out int banRelat);
            int num = MobileParty.MainParty.Party.PartySizeLimit - MobileParty.MainParty.MemberRoster.TotalManCount;
            if (banRelat < FourbBanditBehavior._banditsRelationService)
            {
                xx = true;
                flag = false;
                text = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.").SetTextVariable("LIMITREL", FourbBanditBehavior._banditsRelationService).SetTextVariable("GANGLEAD", target.Name.ToString());
            }
            else if (banStr < FourbBanditBehavior._recruitCost)
            {
                xx = true;
                flag = false;
                text = new TextObject("{=FoOutlaw36}The strength of the {CULT} is too low.").SetTextVariable("CULT", target.Name.ToString());
            }
            else if (num == 0)
            {
                xx = true;
                flag = false;
                text = new TextObject("{=Fov128x029}You party is full.");
            }
            return MenuHelper.SetOptionProperties(args, flag, xx, text);
        }

        /// <summary>
        /// Looks up the first bandit clan of the hideout culture and disables the option while the
        /// player is at war with it.
        /// </summary>
        private static bool EncouBand_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
            bool asw = false;
            bool isEnab = true;
            TextObject text = new TextObject("OK");
            CultureObject cult = Settlement.CurrentSettlement.Culture;            
            Clan cAf = Clan.BanditFactions.FirstOrDefault((Clan p) => p.Culture == cult);
            if (MobileParty.MainParty.MapFaction.GetStanceWith(cAf).IsAtWar)
            {
                asw = true;
                isEnab = false;
                text = new TextObject("{=Fov128x031}You need to be neutral with {VAL}.").SetTextVariable("VAL", cult.Name.ToString());
            }          
            return MenuHelper.SetOptionProperties(args, isEnab, asw, text);
        }

        /// <summary>
        /// Visible only while followers exist; it does not call SetOptionProperties.
        /// </summary>
        private static bool EncouBandRel_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
            return (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any());
        }

        /// <summary>
        /// Waiting needs relation at service level with the hideout culture.
        /// </summary>
        private static bool HideWaitF(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Wait;
            bool xx = false;
            bool flag = true;
            TextObject text = new TextObject("OK");
            Settlement set = Settlement.CurrentSettlement;
            CultureObject cult = set.Culture;
            FourberieBehavior._stringIntDico.TryGetValue(cult.StringId, out int banRelat);
            if (banRelat < FourbBanditBehavior._banditsRelationService)
            {
                xx = true;
                flag = false;
                text = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.").SetTextVariable("LIMITREL",FourbBanditBehavior._banditsRelationService).SetTextVariable("GANGLEAD",cult.Name.ToString());
            }
            return MenuHelper.SetOptionProperties(args, flag, xx, text);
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
        /// Only for settlements of a faction the hero leads: each notable's issue whose title
        /// contains one of the listed ids is cancelled when the hideout read from its private field
        /// is neutral to the player.
        /// </summary>
        public static void ClearRelatedissuesRuler(Settlement set)
        {
            if (set.MapFaction != null)
            {
                if (set.MapFaction.Leader != null && set.MapFaction.Leader == Hero.MainHero)
                {
                    foreach (Hero heronotif in set.Notables)
                    {
                        if (heronotif.Issue != null)
                        {
                            IssueBase issue = heronotif.Issue;
                            BindingFlags Flags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                            TextObject titre = issue.Title;
                            if (titre.Contains("ABmCO23x") || titre.Contains("PBGiIbEM"))
                            {
                                string field_name = "RelatedHideout";
                                FieldInfo info = issue.GetType().GetField(field_name, Flags);
                                if (info != null)
                                {
                                    Hideout hyd = (Hideout)info.GetValue(issue);
                                    if (hyd != null)
                                    {
                                        if (hyd.MapFaction.GetStanceWith(MobileParty.MainParty.MapFaction).IsNeutral)
                                        {
                                            heronotif.Issue.CompleteIssueWithCancel(null);
                                        }
                                    }
                                }
                            }
                            else if (titre.Contains("ENYbLO8r"))
                            {
                                string field_name = "_targetHideout";
                                FieldInfo info = issue.GetType().GetField(field_name, Flags);
                                if (info != null)
                                {
                                    Settlement Settw = (Settlement)info.GetValue(issue);
                                    if (Settw != null)
                                    {
                                        if (Settw.MapFaction.GetStanceWith(MobileParty.MainParty.MapFaction).IsNeutral)
                                        {
                                            heronotif.Issue.CompleteIssueWithCancel(null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on typeDescription, a menu id or deliverHerd. For ongoing quests whose title
        /// contains one of the listed ids, it reads a private field by name to find the party,
        /// settlement or hero involved.
        /// </summary>
        public static void ClearRelatedQuests(string typeDescription, Hero heroToClear)
        {
            // A snapshot of ongoing quests is taken so completing quests inside the loop does not
            // change the collection being enumerated.
            List<QuestBase>  List_questb = new List<QuestBase>();
            List_questb.AddRange(Campaign.Current.QuestManager.Quests.Where(x => x != null && x.IsOngoing));
            if (List_questb.Any())
            {
                BindingFlags Flags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                foreach (QuestBase question in List_questb)
                {                   
                    if (typeDescription == "join_encounter")
                    {
                        if (question.Title.Contains("VpLzd69e"))
                        {                            
                            string field_name = "_questCaravanMobileParty";
                            FieldInfo info = question.GetType().GetField(field_name, Flags);
                            if (info != null)
                            {
                                MobileParty mbpartisn = (MobileParty)info.GetValue(question);
                                if (mbpartisn != null)
                                {                                   
                                    // Settled only when the attacker leading the encountered
                                    // battle is a bandit faction neutral to the player: the party
                                    // is untracked, moved within 10 units, given its AI back, and
                                    // the encounter and event are finished.
                                    MapEvent mencontent = PlayerEncounter.EncounteredBattle;
                                    if (mencontent.InvolvedParties.Contains(mbpartisn.Party))
                                    {
                                        MobileParty encontmbp = mencontent.AttackerSide.LeaderParty.MobileParty;
                                        if (encontmbp != null)
                                        {                                           
                                            IFaction cap = encontmbp.MapFaction;
                                            if (cap.IsBanditFaction && cap.GetStanceWith(MobileParty.MainParty.MapFaction).IsNeutral)
                                            {                                                
                                                //to resolve issue
                                                question.RemoveTrackedObject(encontmbp);                                                
                                                Vec2 pos3 = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(encontmbp.Position2D, 10f, 2f);
                                                encontmbp.Position2D = pos3;
                                                encontmbp.Ai.SetMoveModeHold();
                                                encontmbp.Ai.SetDoNotMakeNewDecisions(false);
                                                PlayerEncounter.Finish(true);
                                                mencontent.FinalizeEvent();
                                                TextObject textObject = new TextObject("{=Fov128x011}You solved the issue using your connection with the bandit faction, {VAL}.").SetTextVariable("VAL", cap.Name.ToString());
                                                InformationManager.DisplayMessage(new InformationMessage(textObject.ToString(), Colors.Green));
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }
                    }
                    else if (typeDescription == "army_of_poachers_village")
                    {
                        if (question.Title.Contains("iHFo2kjz"))
                        {                            
                            string field_name = "_poachersParty";
                            FieldInfo info = question.GetType().GetField(field_name, Flags);
                            MobileParty mb = (MobileParty)info.GetValue(question);
                            if (mb != null)
                            {
                                IFaction cap = mb.MapFaction;
                                if (cap.GetStanceWith(MobileParty.MainParty.MapFaction).IsNeutral)
                                {
                                    // A neutral poachers party is moved to the looters bandit
                                    // clan.
                                    Clan buffFac = Clan.BanditFactions.FirstOrDefault((Clan t) => t.Culture.StringId == "looters");
                                    mb.ActualClan = buffFac;
                                }
                            }
                        }
                    }
                    else if (typeDescription == "encounter")
                    {
                        // Runs only while the player's battle has no result explainers yet.
                        MapEvent map = MobileParty.MainParty.MapEvent;
                        if (map != null && map.BattleResultExplainers == null)
                        {                           
                            if (question.Title.Contains("P2VNGJDa") || question.Title.Contains("vbiA31xT"))
                            {
                                string field_name = "_deserterMobileParty";
                                FieldInfo info = question.GetType().GetField(field_name, Flags);
                                if (info != null)
                                {
                                    MobileParty myParty = (MobileParty)info.GetValue(question);
                                    if (myParty != null)
                                    {
                                        if (map.InvolvedParties.Contains(myParty.Party))
                                        {
                                            if (myParty.MapFaction.GetStanceWith(MobileParty.MainParty.MapFaction).IsNeutral)
                                            {
                                                //to resolve issue
                                                question.RemoveTrackedObject(myParty);                                                
                                                Vec2 pos3 = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(myParty.Position2D, 10f, 2f);
                                                myParty.Position2D = pos3;
                                                myParty.Ai.SetMoveModeHold();
                                                myParty.Ai.SetDoNotMakeNewDecisions(false);
                                                PlayerEncounter.Finish(true);
                                                map.FinalizeEvent();
                                                FourbCompleteQuestSuccess(question, myParty.MapFaction.Name.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                            else if (question.Title.Contains("IeihUvCD"))
                            {
                                string field_name = "_gangParty";
                                FieldInfo info = question.GetType().GetField(field_name, Flags);
                                if (info != null)
                                {
                                    MobileParty myParty = (MobileParty)info.GetValue(question);
                                    if (myParty != null)
                                    {
                                        if (map.InvolvedParties.Contains(myParty.Party))
                                        {
                                            // Every attacker party moves to the looters clan when
                                            // the leading attacker's faction is neutral to the
                                            // player.
                                            MobileParty encontmbp = map.AttackerSide.LeaderParty.MobileParty;                                            
                                            IFaction cap = encontmbp.MapFaction;
                                            if (cap.GetStanceWith(MobileParty.MainParty.MapFaction).IsNeutral)
                                            {                                                
                                                Clan buffFac = Clan.BanditFactions.FirstOrDefault((Clan t) => t.Culture.StringId == "looters");
                                                foreach (MapEventParty mep in map.AttackerSide.Parties)
                                                {
                                                    if (mep != null)
                                                    {
                                                        mep.Party.MobileParty.ActualClan = buffFac;
                                                    }
                                                }                                                
                                            }                                            
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (typeDescription == "hideout_place")
                    {
                        // The private field to read depends on the title id; titles with none of
                        // them are skipped.
                        string field_name = string.Empty;
                        if (question.Title.Contains("AtHjW2lY") || question.Title.Contains("izuhKnXy"))
                        {
                            field_name = "_questHideout";
                        }
                        else if (question.Title.Contains("ENYbLO8r"))
                        {
                            field_name = "_targetHideout";
                        }
                        else if (question.Title.Contains("TQyB9rAs"))
                        {
                            field_name = "_questHideout";
                        }
                        if (!string.IsNullOrEmpty(field_name))
                        {
                            FieldInfo info = question.GetType().GetField(field_name, Flags);
                            if (info != null)
                            {
                                Settlement set = (Settlement)info.GetValue(question);
                                if (set != null)
                                {
                                    // The quest completes only when its hideout is the one being
                                    // visited and is neutral to the player.
                                    if (Settlement.CurrentSettlement == set)
                                    {
                                        if (set.MapFaction.GetStanceWith(MobileParty.MainParty.MapFaction).IsNeutral)
                                        {
                                            FourbCompleteQuestSuccess(question, set.MapFaction.Name.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (typeDescription == "deliverHerd")
                    {
                        // Completes the quest when its target hero is heroToClear.
                        if (question.Title.Contains("KhUkmIrH"))
                        {
                            string field_name = "_targetHero";
                            FieldInfo info = question.GetType().GetField(field_name, Flags);
                            Hero hers = (Hero)info.GetValue(question);
                            if (hers != null && hers == heroToClear)
                            {
                                question.CompleteQuestWithSuccess();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any side other than Attacker maps to Attacker.
        /// </summary>
        public static BattleSideEnum GetOtherSide(BattleSideEnum side)
        {
            if (side != BattleSideEnum.Attacker)
            {
                return BattleSideEnum.Attacker;
            }
            return BattleSideEnum.Defender;
        }

        /// <summary>
        /// Cancels the quest with a message naming its giver.
        /// </summary>
        public static void FourbCompleteQuestCancel(QuestBase quest)
        {
            TextObject textObject = new TextObject("{=Fov128x012}You made peace with a bandit faction. Your agreement with {QUEST_GIVER.LINK} is cancelled.");
            StringHelpers.SetCharacterProperties("QUEST_GIVER", quest.QuestGiver.CharacterObject, textObject, true);
            quest.CompleteQuestWithCancel(textObject);
        }

        /// <summary>
        /// Logs the message, pays the quest's RewardGold and 50 Calculating, then gives a
        /// gang-leader giver 10 power and +3 relation, or every notable in the giver's settlement
        /// +1.
        /// </summary>
        public static void FourbCompleteQuestSuccess(QuestBase quest,string factionName)
        {
            TextObject textObject = new TextObject("{=Fov128x013}You solved the problem by leveraging your relationship with the bandit faction, {VAL}.").SetTextVariable("VAL", factionName);
            InformationManager.DisplayMessage(new InformationMessage(textObject.ToString(), Colors.Green));
            quest.AddLog(textObject, false);
            GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, quest.RewardGold);            
            TraitLevelingHelper.OnIssueSolvedThroughQuest(Hero.MainHero, new Tuple<TraitObject, int>[] { new Tuple<TraitObject, int>(DefaultTraits.Calculating, 50) });
            if (quest.QuestGiver.IsGangLeader)
            {
                quest.QuestGiver.AddPower(10f);
                ChangeRelationAction.ApplyPlayerRelation(quest.QuestGiver, 3, true, true);
            }
            else
            {
                foreach (Hero notable in quest.QuestGiver.CurrentSettlement.Notables)
                {
                    ChangeRelationAction.ApplyPlayerRelation(notable, 1, true, true);
                }
            }
            quest.CompleteQuestWithSuccess();
        }

        /// <summary>
        /// Nothing is saved by this behaviour.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        public FourbBanditBehavior()
        {
        }

        // numerical parameters to tune are below

        public static readonly int _banditsRelationCritical = -10;
        /// <summary>
        /// _banditsRelationService unlocks bandit services and makes the culture neutral in
        /// BanditsDiploLogic; _banditsRelationHigh unlocks the safe house and the warmest greeting.
        /// </summary>
        public static readonly int _banditsRelationService = 10;
        public static readonly int _banditsRelationHigh = 25;

        /// <summary>
        /// Strength per tier of a donated prisoner, capped at 60 per prisoner.
        /// </summary>
        public static readonly int _giveAwayPriso = 4;

        /// <summary>
        /// Strength per man returned to a culture when a follower is released.
        /// </summary>
        public static readonly int _onMapRelease = 5;
        public static readonly int _onMapCost = 10; //on map cost. The player's pay this amount of strength points.
        public static readonly int _recruitCost = 5; //recruit cost = 5
        public static readonly int _poolBase = 100; //base fund pool
        public static readonly int _poolIncrease = 250; //opportunity pool evry n strength
        public static readonly int _poolShBonus = 30; //bonus by sh crimi 

        /// <summary>
        /// Minimum roster limit for the follower exchange screen.
        /// </summary>
        public static readonly int _maxTroopBandits = 25; //max in hideout encounter

        /// <summary>
        /// Size of a map party being bought, or 0 for a follower exchange; set before
        /// OpenRosterScreenAfterBanditEncounter and read by its callbacks.
        /// </summary>
        public static int _recruitedBanditsOnMap = 0;
        /// <summary>
        /// 1 only while a truce conversation opened from BanditsConnectionList is running.
        /// </summary>
        private int _dialogActive;

        public static bool _isStashing = false;

        public static TroopRoster _dummyTroopRoster;
        /// <summary>
        /// Party handed from a screen's setup to its done callback.
        /// </summary>
        public static MobileParty _partyTemp = null;

        /// <summary>
        /// Chooses limits and outcome in FBanditsPartyCreate and its callbacks.
        /// </summary>
        public static string _mapAction = null;

        public static readonly int _baseFoodCap = 200;

        /// <summary>
        /// Weekly gain for relations at or below _banditsRelationCritical.
        /// </summary>
        public static readonly int _relationRecovery = 2;
    }
}
