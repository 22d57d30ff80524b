/*
 * Registers the module's campaign behaviours and replacement game models, attaches mission
 * controllers, and turns map-screen hotkeys into pop-up menus. Almost all state lives in static
 * members of FourberieBehavior and FourbBanditBehavior. Flags in the _crimeValue dictionary are
 * read here to pick a mission controller, and written here to mark that the player is hiding.
 * OnGameStart must set _homesteadsInstalled before InitializeCampaignBehaviors runs, because that
 * flag decides whether the add-on behaviour is registered. OnApplicationTick runs every frame and
 * only acts while the campaign map screen is on top, handling at most one hotkey branch per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;
using SandBox.View.Map;
using TaleWorlds.InputSystem;

namespace Fourberie
{
    public partial class Main : MBSubModuleBase
    {
        /// <summary>
        /// Set to true in OnGameStart when a loaded module has the matching name. It gates both the
        /// add-on behaviour registration and the base-menu requirement check. Nothing in this class
        /// sets it back to false.
        /// </summary>
        public static bool _homesteadsInstalled = false;
        
       
        /// <summary>
        /// Fills the troop list through ListHelper once, when the module loads, before any game or
        /// campaign exists.
        /// </summary>
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            ListHelper.PopulateTroopList();
        }

        /// <summary>
        /// Casts the starter to CampaignGameStarter, so it must only be called for campaign games,
        /// as OnGameStart does. It registers the behaviours first and then the models.
        /// </summary>
        public void InitializeCampaignBehaviors(IGameStarter gameStarterObject)
        {
            CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
            campaignGameStarter.AddBehavior(new FourberieBehavior());
            campaignGameStarter.AddBehavior(new FourbGameMgt());
            campaignGameStarter.AddBehavior(new FourbSafeHouseBehavior());
            campaignGameStarter.AddBehavior(new FourbEscapeBehavior());
            campaignGameStarter.AddBehavior(new FourbFightClubBehavior());
            campaignGameStarter.AddBehavior(new FourbBanditBehavior());
            campaignGameStarter.AddBehavior(new FourbRecruitableBehavior());
            // Reads the flag OnGameStart has just set, so the add-on behaviour only joins
            // campaigns started after the module name was found.
            if (_homesteadsInstalled)
            {
                campaignGameStarter.AddBehavior(new HomesSteadsAddOn());
            }
            // Except for the damage model, each model is given the result of GetGameModel for the
            // base model type it stands in for. This happens while the starter is being
            // configured, before the new models are added.
            campaignGameStarter.AddModel(new FModelDamage());
            campaignGameStarter.AddModel(new FModelDeath(GetGameModel<PartyHealingModel>(campaignGameStarter)));
            campaignGameStarter.AddModel(new FModelClanFinance(GetGameModel<ClanFinanceModel>(campaignGameStarter)));
            campaignGameStarter.AddModel(new FModelCrime(GetGameModel<CrimeModel>(campaignGameStarter)));
            campaignGameStarter.AddModel(new FModelLoyalty(GetGameModel<SettlementLoyaltyModel>(campaignGameStarter)));
            campaignGameStarter.AddModel(new FModelSecurity(GetGameModel<SettlementSecurityModel>(campaignGameStarter)));
            campaignGameStarter.AddModel(new FModelMobileFood(GetGameModel<MobilePartyFoodConsumptionModel>(campaignGameStarter)));
            campaignGameStarter.AddModel(new FModelAccess(GetGameModel<SettlementAccessModel>(campaignGameStarter)));
            campaignGameStarter.AddModel(new FModelDonation(GetGameModel<ItemDiscardModel>(campaignGameStarter)));
        }

        /// <summary>
        /// Scans the loaded module names for an exact, case-sensitive match, then wires up campaign
        /// behaviours only when the game type is Campaign.
        /// </summary>
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            // An exception while reading module names is swallowed, so the flag just keeps its
            // earlier value and game start continues.
            try
            {
                string[] array = Utilities.GetModulesNames();
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] == "Homesteads")
                    {
                        _homesteadsInstalled = true;
                    }
                }
            }
            catch { }
            // Non-campaign game types get no behaviours or models from this module.
            if (game.GameType is Campaign)
            {
                InitializeCampaignBehaviors(gameStarterObject);
            } 
        }

        /// <summary>
        /// Runs for every mission. For campaign games it always adds the general controller, and
        /// then at most one specialised controller chosen from _crimeValue keys.
        /// </summary>
        public override void OnMissionBehaviorInitialize(Mission mission)
        {
            if (Game.Current != null && Game.Current.GameType is Campaign)
            {
                // The base call sits inside the campaign check, so for non-campaign games this
                // override does nothing at all.
                base.OnMissionBehaviorInitialize(mission);
                mission.AddMissionBehavior(new FourbMissionController());
                // While a banditry mission is flagged, only the general controller is added.
                if (!FourberieBehavior._isBanditryMission)
                {
                    int num;
                    // The first matching key wins, in a fixed order: key 550 only counts when its
                    // value is 0, while keys 900, 910, 400 and 110 count if merely present. For
                    // example, with keys 900 and 400 both present, only the fight club controller
                    // is added.
                    if (FourberieBehavior._crimeValue.TryGetValue(550, out num) && num == 0)
                    {
                        mission.AddMissionBehavior(new FourbSafeHouseController());
                    }
                    else if (FourberieBehavior._crimeValue.ContainsKey(900))
                    {
                        mission.AddMissionBehavior(new FourbFightClubController());
                    }
                    else if (FourberieBehavior._crimeValue.ContainsKey(910))
                    {
                        mission.AddMissionBehavior(new FourbPitCivilcontroller());
                    }
                    else if (FourberieBehavior._crimeValue.TryGetValue(400, out _))
                    {
                        mission.AddMissionBehavior(new FourbEscapeController());
                    }
                    else if (FourberieBehavior._crimeValue.TryGetValue(110, out _))
                    {
                        mission.AddMissionBehavior(new FourbInfiltrationController());
                    }
                }
            }
        }

        /// <summary>
        /// Polled every frame, so each branch reacts to a key press edge rather than a held key.
        /// The branches form one else-if chain, so a frame handles the base menu, horde menu,
        /// tactics menu, hide cancel or reset, but never two of them.
        /// </summary>
        protected override void OnApplicationTick(float dt)
        {
            // Hotkeys are ignored on every screen except the campaign map.
            if (ScreenManager.TopScreen is MapScreen)
            {
                // When the one-button setting is on, a single press opens the menu. Otherwise the
                // hold key must be down while the menu key is pressed. The horde and tactics
                // branches below follow the same pattern.
                if (Settings.Instance.BaseMenuOneButton ? Input.IsKeyPressed(Settings.Instance.BaseMenuButton) : (Input.IsKeyDown(Settings.Instance.BaseMenuHoldButton) && Input.IsKeyPressed(Settings.Instance.BaseMenuButton)) )
                {
                    // The same hotkey acts as a toggle: it opens a menu when no layer exists and
                    // closes the existing layer otherwise.
                    if (FourberieBehavior.layer == null)
                    {
                        // Without the add-on, the player needs a criminal base or a fief. With it,
                        // a homestead also satisfies the requirement.
                        if (!_homesteadsInstalled)
                        {
                            if (FourberieBehavior._crimebase == null && Clan.PlayerClan.Fiefs.Count == 0)
                            {
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=Fov90xx47}You need an operation base (to be activated from the keep menu of any of your fiefs), or a criminal base.").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                                return;
                            }
                        }
                        else if (FourberieBehavior._crimebase == null && Clan.PlayerClan.Fiefs.Count == 0 && HomesSteadsAddOn.getHomeSteadsCount() == 0)
                        {
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=Fov123x20}You need an operation base (to be activated from the keep menu of any of your fiefs), a criminal base, or a homestead.").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                            return;
                        }
                        // Key 500 is seeded with 2 only when it is absent, so a value set earlier
                        // is kept.
                        if (!FourberieBehavior._crimeValue.ContainsKey(500))
                        {
                            FourberieBehavior._crimeValue.Remove(500);
                            FourberieBehavior._crimeValue.Add(500, 2);
                        }
                        // Clears any leftover layer before one of the menus below builds a new
                        // one.
                        FourberieBehavior.DeleteVMLayer();
                        // A criminal base takes priority over the scheme room. A town base opens
                        // the criminal enterprise view and a hideout opens the safe house view. A
                        // base that is neither shows nothing but still returns.
                        if (FourberieBehavior._crimebase != null)
                        {
                            if (FourberieBehavior._crimebase.IsTown)
                            {
                                if (!FourberieBehavior.PaymasterCond())
                                {
                                    FourberieBehavior._stringHeroDico.Remove("paymaster");
                                }
                                FourberieBehavior.CriminalEntVM();
                            }
                            if (FourberieBehavior._crimebase.IsHideout)
                            {
                                FourberieBehavior.SafeHouseVM();
                            }
                            return;
                        }
                        // Only the scheme room path checks clan tier, so a criminal base opens its
                        // menus at any tier.
                        if (Hero.MainHero.Clan.Tier < 2)
                        {
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoCom78}You must be a tier 2 clan or higher to set up a scheme room.").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                            return;
                        }
                        // Fills _clanval from the hero stored under victim7, but only while it is
                        // empty and that hero belongs to a clan inside a kingdom. _kingval takes
                        // that kingdom only if it is still unset.
                        if (FourberieBehavior._clanval == null && FourberieBehavior._stringHeroDico.TryGetValue("victim7", out Hero hero) && hero.Clan != null && hero.Clan.Kingdom != null)
                        {
                            FourberieBehavior._clanval = hero.Clan;
                            if (FourberieBehavior._kingval == null)
                            {
                                FourberieBehavior._kingval = hero.Clan.Kingdom;
                            }
                        }
                        // Does the same for _clanval2 from victim8. If victim7 already set
                        // _kingval, the victim8 kingdom is ignored, so the first valid victim
                        // decides the kingdom.
                        if (FourberieBehavior._clanval2 == null && FourberieBehavior._stringHeroDico.TryGetValue("victim8", out Hero hero2) && hero2.Clan != null && hero2.Clan.Kingdom != null)
                        {
                            FourberieBehavior._clanval2 = hero2.Clan;
                            if (FourberieBehavior._kingval == null)
                            {
                                FourberieBehavior._kingval = hero2.Clan.Kingdom;
                            }
                        }
                        // The scheme room opens even when neither victim entry was found, leaving
                        // the clan fields null.
                        FourberieBehavior.SchemeRoomVM();
                        return;
                    }
                    else
                    {
                        // A second press while a layer is open closes it without running any of
                        // the checks above.
                        FourberieBehavior.DeleteVMLayer();
                        return;
                    }
                }
                else if (Settings.Instance.HordeMenuOneButton ? Input.IsKeyPressed(Settings.Instance.HordeMenuButton) : (Input.IsKeyDown(Settings.Instance.HordeMenuHoldButton) && Input.IsKeyPressed(Settings.Instance.HordeMenuButton)) )
                {
                    // The horde menu only opens on the open map, outside settlements and armies,
                    // when the player is not a prisoner and not engaging. When these fail the key
                    // press is silently ignored.
                    if (!Hero.MainHero.IsPrisoner && Hero.MainHero.PartyBelongedTo.Army == null && Settlement.CurrentSettlement == null && !MobileParty.MainParty.IsEngaging)
                    {
                        string BreakTextLine = FourberieBehavior.newl.ToString();
                        List<InquiryElement> SelectionList = new List<InquiryElement>();
                        int bandit = 0;
                        int outlaw = 0;
                        int prisoner = 0;
                        // Adds up healthy members, prisoners and hero prisoners across all
                        // followers. This includes followers in a battle, which are left out of
                        // the per-party list further down.
                        if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                        {
                            foreach (MobileParty follower in FourberieBehavior._banditsFollowers)
                            {
                                bandit += follower.MemberRoster.TotalHealthyCount;
                                prisoner += follower.PrisonRoster.TotalManCount;
                                outlaw += follower.PrisonRoster.TotalHeroes;
                            }
                        }

                        bool raiderFound = false;
                        // Enables the new bandit party entry only when at least one troop in the
                        // main party has the Bandit occupation.
                        if (MobileParty.MainParty.MemberRoster.ToFlattenedRoster().Any((FlattenedTroopRosterElement x) => x.Troop.Occupation == Occupation.Bandit))
                        {
                            raiderFound = true;
                        }
                        SelectionList.Add(new InquiryElement("newBanditParty", new TextObject("{=FoSafHou65}New bandit party").ToString(), null, raiderFound, new TextObject("{=FoSafHou74}Use your bandit type troops to create a new party that will follow you.").ToString()));
                        SelectionList.Add(new InquiryElement("callTheHorde", new TextObject("{=Fov123x278}Call the horde").ToString(), null, true, new TextObject("{=FoOutlaw21}Request nearby bandits follow you").ToString()));

                        // The saboteur rows appear only when an agents party exists. Their counts
                        // come from that party's roster.
                        if (FourberieBehavior._agentsParty != null)
                        {
                            CharacterObject agent = Game.Current.ObjectManager.GetObject<CharacterObject>("fb_saboteur_tier_1");
                            int saboTask = FourberieBehavior._agentsParty.MemberRoster.GetTroopCount(agent);
                            int maxAgent = FourberieBehavior._agentsParty.MemberRoster.TotalManCount;
                            // Every agent who is not a tier-1 saboteur counts as in training. For
                            // example, 5 agents with 2 saboteurs shows "2 / 20 (Training: 3)".
                            int agentToTrain = maxAgent - saboTask;
                            string agentExplain = new TextObject("{=FoAgeOp18}Agent used for tactic type schemes.").ToString();
                            // With trainees but no saboteur, the tooltip explains that training is
                            // blocked.
                            if (agentToTrain > 0 && saboTask == 0)
                            {
                                agentExplain = new TextObject("{=Fov123x21}You need at least one saboteur to allow other units to be trained.").ToString();
                            }
                            string trainin = new TextObject("{=Fov123x107}Training").ToString();
                            SelectionList.Add(new InquiryElement("saboteursExplain", new TextObject("{=FoAgeOp17}Saboteurs").ToString() + ": " + saboTask + " / 20 (" + trainin + ": " + agentToTrain + ")", new ImageIdentifier(CampaignUIHelper.GetCharacterCode(agent)), false, agentExplain));
                            string trainExplain = new TextObject("{=Fov123x22}Train saboteurs on the go (+1 per day). You need at least one saboteur to allow other units to be trained.").ToString();
                            // Training can be chosen only with at least one saboteur and fewer
                            // than 20 agents in total.
                            SelectionList.Add(new InquiryElement("trainSaboteurs", new TextObject("{=FoAgeOp31}Train some saboteurs").ToString(), new ImageIdentifier(CampaignUIHelper.GetCharacterCode(agent)), saboTask > 0 && maxAgent < 20, trainExplain));
                        }
                        // sum collects the wages of listed followers, and far counts listed
                        // followers beyond the interaction distance.
                        float sum = 0f;
                        int far = 0;
                        string disapear = "<img src=\"General\\Icons\\icon_quest_failed_mark\" extend=\"5\">";
                        string mkIcon = "<img src=\"General\\Icons\\Party@2x\" extend=\"8\"> ";
                        string mkIcon2 = "<img src=\"General\\Icons\\Speed@2x\" extend=\"8\"> ";
                        string mkgovicon = "<img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_crime\" extend=\"8\">";
                        string mkIcon3 = "<img src=\"General\\Icons\\icon_story_quest_active_square\" extend=\"8\">";
                        // The follower section adds the claim-prisoners entry, one row per
                        // follower and the release entry.
                        if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                        {
                            string select = new TextObject("{=Fov128x024}Select and click continue to manage this bandit party.").ToString();
                            string dismiss = new TextObject("{=Fov128x025}Too far for any interaction.").ToString();
                            string hero = new TextObject("{=0mDkVTWn}Heroes").ToString();
                            SelectionList.Add(new InquiryElement("claimAllPrisoners", new TextObject("{=FoSafHou75}Claim all the prisoners: " + prisoner + " (" + hero + ": " + outlaw + ")").ToString(), null, prisoner > 0, new TextObject("{=FoSafHou76}Request that all your followers give you their prisoners.").ToString()));
                            // Rows are ordered by healthy member count, largest first.
                            foreach (var banditFactionMember in FourberieBehavior._banditsFollowers.OrderByDescending(x => x.Party.MemberRoster.TotalHealthyCount))
                            {
                                // Followers in a map event get no row and add nothing to the wage
                                // sum or the far count.
                                if (banditFactionMember.MapEvent == null)
                                {
                                    sum += banditFactionMember.TotalWage;
                                    bool btrask = true;
                                    // A follower more than 15 track-distance units from the main
                                    // party still gets a row, but it is disabled, prefixed with
                                    // the failed-mark icon, and its tooltip says it is too far.
                                    if (banditFactionMember.GetTrackDistanceToMainAgent() > 15f)
                                    {
                                        far++;
                                        btrask = false;
                                    }
                                    // The item roster routine runs for each listed follower before
                                    // its counts are read for the row.
                                    FourbBanditBehavior.BanditsItemRosterRoutine(banditFactionMember, true);
                                    int oultaw = banditFactionMember.PrisonRoster.TotalHeroes;
                                    int banditCount = banditFactionMember.Party.MemberRoster.TotalHealthyCount;
                                    int prison = banditFactionMember.Party.PrisonRoster.TotalManCount;
                                    string text5 = new TextObject("{=Fov90xx46}Prisoners").ToString();
                                    // The row identifier is the party's StringId. The selection
                                    // callback matches it back to a follower after all fixed
                                    // identifiers have been checked.
                                    SelectionList.Add(new InquiryElement(banditFactionMember.StringId, (btrask ? string.Empty : disapear) + mkIcon + banditCount + mkIcon2 + (int)banditFactionMember.Speed + "    " + text5 + ": " + prison + (oultaw > 0 ? mkIcon3 : string.Empty), new ImageIdentifier(banditFactionMember.MapFaction.Banner), btrask, select + (btrask ? string.Empty : BreakTextLine + dismiss)));
                                }
                            }
                            SelectionList.Add(new InquiryElement("releaseFollowers", new TextObject("{=FoOutlaw22}Release your followers").ToString(), null, true, string.Empty));
                        }
                        // The nearest settlement whose map faction is a kingdom supplies the
                        // faction name and crime rating shown in the header.
                        Settlement closetSettlement = SettlementHelper.FindNearestSettlement((Settlement x) => x.MapFaction != null && x.MapFaction.IsKingdomFaction, null);
                        // The hourly crime increase shown is the wage sum divided by 5000. For
                        // example, wages of 2500 display as +0.50.
                        float cost = sum / 5000f;
                        string mkgover = "";
                        string mkgover2 = "";
                        if (closetSettlement != null)
                        {
                            int criminalRating = (int)closetSettlement.MapFaction.MainHeroCrimeRating;
                            mkgover = new TextObject("{=Fov123x257}Criminal rating increase per hour: +{VAL}").SetTextVariable("VAL", cost.ToString("0.00")).SetTextVariable("VAL2", closetSettlement.MapFaction.EncyclopediaLinkWithName).SetTextVariable("VAL3", criminalRating).ToString();
                            mkgover2 = new TextObject("{=Fov123x258}Closest faction is {VAL} (criminal rating: {VAL2}{VAL3}).").SetTextVariable("VAL", closetSettlement.MapFaction.EncyclopediaLinkWithName).SetTextVariable("VAL2", criminalRating).SetTextVariable("VAL3", mkgovicon).ToString();
                        }
                        string send = new TextObject("{=FoSafHou71}Choose an action").ToString();
                        string send2 = new TextObject("{=DM6luo3c}Continue").ToString();
                        // The header with follower, upkeep and crime lines is only used when the
                        // wage sum is positive. Otherwise the inquiry has no description.
                        string mkIcom10 = new TextObject("{=Fov90xx49}Current followers: ").ToString() + FourberieBehavior._banditsFollowers.Count + mkIcon + bandit;
                        string mkincome = new TextObject("{=Fov90xx50}Upkeep of your followers: {COST}{GOLD_ICON}").SetTextVariable("COST", sum).ToString();
                        string mkfar = new TextObject("{=Fov90xx51}Too far to join any battle: {FAR} party(ies)").SetTextVariable("FAR", far).ToString();
                        // The inquiry allows exactly one choice. The callback acts on the
                        // identifier of that single selected element.
                        MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(send, sum > 0f ? mkIcom10 + BreakTextLine + mkincome + BreakTextLine + mkgover + BreakTextLine + mkgover2 + (far > 0 ? BreakTextLine + disapear + mkfar : string.Empty) : string.Empty, SelectionList, true, 1, 1, send2, string.Empty, delegate (List<InquiryElement> args)
                        {
                            if (args != null && args.Any())
                            {
                                string text = args.Select((InquiryElement element) => element.Identifier as string).First<string>();
                                if (text != null)
                                {
                                    // _mapAction is set to the chosen identifier before any
                                    // handling, including follower StringIds, so
                                    // FourbBanditBehavior can read which action started the work
                                    // it does.
                                    FourbBanditBehavior._mapAction = text;
                                    if (text == "releaseFollowers")
                                    {
                                        if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                                        {
                                            foreach (MobileParty party in FourberieBehavior._banditsFollowers)
                                            {
                                                // Each released party is ignored by other parties
                                                // for one hour and gets its AI decisions back. A
                                                // value equal to its man count times _onMapRelease
                                                // is passed with its faction culture to
                                                // BanditsDiploLogic.
                                                party.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1f));
                                                party.Ai.SetDoNotMakeNewDecisions(false);
                                                int dis = party.MemberRoster.TotalManCount * FourbBanditBehavior._onMapRelease;
                                                CultureObject factionCulture = party.MapFaction.Culture;
                                                FourbBanditBehavior.BanditsDiploLogic(factionCulture.StringId, factionCulture.Name.ToString(), dis, false, 0, false, false);
                                            }
                                            // The follower list is emptied only after every party
                                            // has been processed.
                                            FourberieBehavior._banditsFollowers.Clear();
                                        }
                                        return;
                                    }
                                    if (text == "claimAllPrisoners")
                                    {
                                        if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                                        {
                                            // Non-hero prisoners from all followers are gathered
                                            // in one temporary roster, so the main party receives
                                            // them in a single add.
                                            TroopRoster troopRoster = TroopRoster.CreateDummyTroopRoster();
                                            foreach (MobileParty party in FourberieBehavior._banditsFollowers)
                                            {
                                                if (party.PrisonRoster.TotalManCount > 0)
                                                {
                                                    // A roster with no heroes is copied whole. Otherwise
                                                    // each element is checked, so heroes go through
                                                    // DoHeroPrisoAfterMath instead of being transferred
                                                    // directly.
                                                    if (party.PrisonRoster.TotalHeroes == 0)
                                                    {
                                                        troopRoster.Add(party.PrisonRoster);
                                                    }
                                                    else
                                                    {
                                                        // The loop reads from the prison roster by index,
                                                        // and the roster is only reset after the loop, so
                                                        // the indices stay valid.
                                                        for (int index = 0; index < party.PrisonRoster.Count; index++)
                                                        {
                                                            if (party.PrisonRoster.GetCharacterAtIndex(index).IsHero)
                                                            {
                                                                CharacterObject character = party.PrisonRoster.GetCharacterAtIndex(index);
                                                                FourbBanditBehavior.DoHeroPrisoAfterMath(party, character);
                                                            }
                                                            else
                                                            {
                                                                troopRoster.AddToCounts(party.PrisonRoster.GetCharacterAtIndex(index), party.PrisonRoster.GetElementNumber(index), false, 0, 0, true, -1);
                                                            }
                                                        }
                                                    }
                                                    // Every follower that held prisoners ends with an
                                                    // empty prison roster, whichever path it took.
                                                    party.PrisonRoster.Reset();
                                                }
                                            }
                                            // The message is shown only when at least one prisoner
                                            // was moved into the main party.
                                            if (troopRoster.TotalManCount > 0)
                                            {
                                                MobileParty.MainParty.PrisonRoster.Add(troopRoster);
                                                int her = troopRoster.TotalHeroes;
                                                string text2 = new TextObject("{=0mDkVTWn}Heroes").ToString();
                                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSafHou72}Added {VAL} prisoners{HER}.").SetTextVariable("VAL", troopRoster.TotalManCount).SetTextVariable("HER", her > 0 ? " (" + text2 + ": " + her + ")" : "").ToString(), Colors.Green));
                                            }
                                        }
                                        return;
                                    }
                                    else if (text == "newBanditParty")
                                    {
                                        // The main party is passed in, so the new bandit party is
                                        // formed from the player's own troops, matching the
                                        // entry's tooltip.
                                        FourbBanditBehavior.FBanditsPartyCreate(MobileParty.MainParty);
                                        return;
                                    }
                                    else if (text == "trainSaboteurs")
                                    {
                                        // Uses the same creation routine on the agents party.
                                        // _mapAction, set above, is what tells the two calls
                                        // apart.
                                        FourbBanditBehavior.FBanditsPartyCreate(FourberieBehavior._agentsParty);
                                        return;
                                    }
                                    else if (text == "callTheHorde")
                                    {
                                        FourbBanditBehavior.FollowBanditsRequest();
                                        return;
                                    }
                                    else
                                    {
                                        // Any other identifier is treated as a follower StringId.
                                        // An encounter with that party opens if it is still in the
                                        // list, and otherwise nothing happens.
                                        MobileParty banditFactionMember = FourberieBehavior._banditsFollowers.FirstOrDefault((MobileParty x) => x.StringId == text);
                                        if (banditFactionMember != null)
                                        {
                                            EncounterManager.StartPartyEncounter(PartyBase.MainParty, banditFactionMember.Party);
                                        }
                                        return;
                                    }
                                }
                            }
                        }, null, "", false), true, false);
                        return;
                    }
                }
                else if (Settings.Instance.TacticsMenuOneButton ? Input.IsKeyPressed(Settings.Instance.TacticsMenuButton) : (Input.IsKeyDown(Settings.Instance.TacticsMenuHoldButton) && Input.IsKeyPressed(Settings.Instance.TacticsMenuButton)))
                {
                    // Unlike the horde menu, this branch does not check IsEngaging.
                    if (!Hero.MainHero.IsPrisoner && Hero.MainHero.PartyBelongedTo.Army == null && Settlement.CurrentSettlement == null)
                    {
                        MobileParty main = MobileParty.MainParty;
                        List<InquiryElement> SelectionList = new List<InquiryElement>();
                        // Only lord parties within 15 track-distance units are checked.
                        foreach (MobileParty mobileParty2 in MobileParty.AllLordParties.Where<MobileParty>((MobileParty x) => x.GetTrackDistanceToMainAgent() <= 15f))
                        {
                            // A party counts as a chaser when it is not in an army, its default
                            // behaviour is to go around or engage a party, and its target is the
                            // main party.
                            if (mobileParty2 != null && mobileParty2.Army == null && (mobileParty2.DefaultBehavior == AiBehavior.GoAroundParty || mobileParty2.DefaultBehavior == AiBehavior.EngageParty) && mobileParty2.TargetParty != null && mobileParty2.TargetParty == MobileParty.MainParty)
                            {
                                int troop = mobileParty2.Party.MemberRoster.TotalHealthyCount;
                                // The chaser itself is the element identifier. Parties of the
                                // player's own clan are listed but disabled. A spotted message is
                                // shown for each chaser found.
                                SelectionList.Add(new InquiryElement(mobileParty2, mobileParty2.Name.ToString() + "     <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + troop, new ImageIdentifier(CampaignUIHelper.GetCharacterCode(mobileParty2.LeaderHero.CharacterObject, false)), !(mobileParty2.ActualClan == Clan.PlayerClan), new TextObject("{=FoSafHou78}Sacrifice some bandits to distract and try to slow down ").ToString() + mobileParty2.Name.ToString()));
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm58}Not really, you are spotted and chased by {VAL}.").SetTextVariable("VAL", mobileParty2.Name.ToString()).ToString()));
                            }
                        }
                        // When anyone is chasing, the diversion menu replaces hiding and the
                        // branch returns without offering to hide.
                        if (SelectionList.Any<InquiryElement>())
                        {
                            string send = new TextObject("{=FoSafHou73}You are being chased!").ToString();
                            string send2 = new TextObject("{=DM6luo3c}Continue").ToString();
                            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(send, "", SelectionList, true, 1, 1, send2, null, delegate (List<InquiryElement> args)
                            {
                                if (args != null && args.Any())
                                {
                                    InformationManager.HideInquiry();
                                    // The selected chaser is passed to the creation routine with
                                    // _mapAction set to "sendDiversion", so the new party is aimed
                                    // at that chaser.
                                    MobileParty mobileParty = args.Select((InquiryElement element) => element.Identifier as MobileParty).First<MobileParty>();
                                    FourbBanditBehavior._mapAction = "sendDiversion";
                                    FourbBanditBehavior.FBanditsPartyCreate(mobileParty);
                                }
                            }, null, "", false), true, false);
                            return;
                        }
                        // Hiding depends on the terrain type of the navigation face under the main
                        // party. Only mountain, forest, canyon and dune allow it.
                        TerrainType faceTerrainType = Campaign.Current.MapSceneWrapper.GetFaceTerrainType(main.CurrentNavigationFace);
                        bool canHide = faceTerrainType == TerrainType.Mountain || faceTerrainType == TerrainType.Forest || faceTerrainType == TerrainType.Canyon || faceTerrainType == TerrainType.Dune;
                        if (!canHide)
                        {
                            // The enum's integer value is the variation key used to look up the
                            // terrain name text.
                            int index = (int)faceTerrainType;
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm56}Current terrain type ({VAL}) is not appropriate for hiding.").SetTextVariable("VAL", GameTexts.FindText("str_terrain_types", index.ToString())).ToString()));
                        }
                        else
                        {
                            // Hiding needs morale of at least 10 and no bandit followers. Each
                            // failure shows a message and returns.
                            float moraleLimit = 10f;
                            if (MobileParty.MainParty.Morale < moraleLimit)
                            {
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoDiagm106}Morale is too low.").ToString(), new TextObject("{=FoDiagm107}Morale must be above 10 to be able to hide.").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                                return;
                            }
                            if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                            {
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm57}Not possible when you have followers.").ToString()));
                                return;
                            }
                            float moraleDivis = 10f;
                            // The morale cost per hour is 4 minus a tenth of the seeing range,
                            // with a floor of 1. For example, a range of 20 gives 2.0, and a range
                            // of 35 gives 0.5, which is raised to 1.0. The value is only shown in
                            // the prompt.
                            float moraleLost = MobileParty.MainParty.SeeingRange / moraleDivis;
                            float moraleCost = Math.Max(4 - moraleLost, 1f);
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoDiagm59}Discretion").ToString(), new TextObject("{=FoDiagm108}Do you want to hide here? it will cost you {VAL} morale per hour.").SetTextVariable("VAL", moraleCost.ToString("0.0")).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate ()
                            {
                                int index = (int)faceTerrainType;
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm61}Current terrain type is {VAL}.").SetTextVariable("VAL", GameTexts.FindText("str_terrain_types", index.ToString())).ToString()));
                                // On confirmation the party holds position, key 1100 is set to 1
                                // to mark hiding, the party is made invisible, and other parties
                                // ignore it for three hours.
                                main.Ai.SetMoveModeHold();
                                FourberieBehavior._crimeValue.Remove(1100);
                                FourberieBehavior._crimeValue.Add(1100, 1);
                                MobileParty.MainParty.IsVisible = false;
                                main.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(3f));
                            }, delegate ()
                            {
                            }, "", 0f, null, null, null), true, false);
                            return;
                        }
                    }
                }
                else if (FourberieBehavior._crimeValue.TryGetValue(1100, out _) && MobileParty.MainParty.IsMoving)
                {
                    // Hiding ends on the first frame the main party moves while key 1100 exists
                    // and no menu hotkey fired in that frame. The flag is removed and the party
                    // becomes visible again.
                    FourberieBehavior._crimeValue.Remove(1100);
                    MobileParty.MainParty.IsVisible = true;
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm54}You are no longer hiding.").SetTextVariable("VAL", CampaignTime.Now.ToString()).ToString()));

                }
                else if (Input.IsKeyDown(InputKey.RightControl) && Input.IsKeyPressed(InputKey.K))
                {
                    // Right Control plus K is fixed and not read from settings. It only wipes data
                    // after the confirmation button is pressed, and cancelling does nothing.
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=NoTXT}RESET").ToString(), new TextObject("{=NoTXT}This command will RESET key data linked with Fourberie mod only, are you sure?").ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate ()
                    {
                        // The wipe is delegated entirely to FourberieBehavior.DataDeleteEx.
                        FourberieBehavior.DataDeleteEx();
                        return;
                    }, delegate ()
                    {
                        return;
                    }, "", 0f, null, null, null), true, false);
                }
            }
        }

    }
}
