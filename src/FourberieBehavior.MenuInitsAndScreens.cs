/*
 * Builds the intro texts for the fourberie game menus and opens, closes and rebuilds the Gauntlet
 * screens used for the criminal enterprise, scheme room and safe house. All three screens share
 * one static layer, movie and CriminalVM. Each open method does nothing while a layer already
 * exists, so DeleteVMLayer must run before another screen can be shown; RemoveCompa and the
 * role-selection callback in Comparole do exactly this before reopening the screen that matches
 * _crimebase. Comparole and CompaToGlCheck read the role-to-hero map _stringHeroDico, which holds
 * the "enforcer" and "paymaster" assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ScreenSystem;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Menu init that fills the INTRO text variable, checking partnership towns first, then
        /// player territory, then all other towns. A partnership in a town whose strongest gang
        /// leader has relation under 40 shows only the inactive notice. With no gang leader at all,
        /// the relation check is skipped. Also stores the strongest gang leader in the shared
        /// _gangLeader field as a side effect.
        /// </summary>
        private static void fb_menu_main_on_init(MenuCallbackArgs args)
        {
            Settlement currentSettlement = Settlement.CurrentSettlement;
            _gangLeader = GangLeaderPowerInSettlement(currentSettlement);

            // The background mesh name is the culture's string id plus "_alley", so a culture id
            // "empire" gives "empire_alley".
            args.MenuContext.SetBackgroundMeshName(currentSettlement.Culture.StringId + "_alley");

            var sp1 = new TextObject("{=FoMa02}Choose a fourberie.");
            // Default intro, kept whenever no branch below replaces it. This includes a territory
            // whose assigned hero id matches no living hero.
            var txt = new TextObject("{=NoTxt}{VAL}").SetTextVariable("VAL", sp1.ToString());

            if (_partnershipList.Contains(currentSettlement.StringId))
            {
                var sp10 = new TextObject("{=Fov128x017}You have an active partnership in this town.");

                // A relation of exactly 40 passes, because the test is strictly below 40.
                if (_gangLeader != null && _gangLeader.GetRelationWithPlayer() < 40 )
                {
                    var txt1 = new TextObject("{=Fov128x001}Partnership is inactive. You need a relation of {VAL} or higher with the most powerful gang leader of this town.").SetTextVariable("VAL", 40);
                    txt = new TextObject("{=NoTxt}{VAL}").SetTextVariable("VAL", txt1.ToString());
                }
                else if (currentSettlement.Owner != null && currentSettlement.Owner.IsHumanPlayerCharacter)
                {
                    var txt2 = new TextObject("{=Fov128x018}The gang leader has no criminal jobs for the ruler of this town.");
                    txt = new TextObject("{=NoTxt}{VAL}{newline}{VAL1}").SetTextVariable("VAL", sp10.ToString()).SetTextVariable("VAL1", txt2.ToString());
                }
                else txt = new TextObject("{=NoTxt}{VAL}{newline}{VAL1}").SetTextVariable("VAL", sp10.ToString()).SetTextVariable("VAL1", sp1.ToString());
            }
            else if (FourberieBehavior._territoryList.Contains(currentSettlement.StringId))
            {
                var sp2 = new TextObject("{=FoCrimEnt95}This town is part of your territory.");

                // _assignedGl maps a settlement id to the string id of the hero running it. The
                // name shown is looked up among living heroes only.
                if (_assignedGl.TryGetValue(currentSettlement.StringId, out string goodfellaString))
                {
                    var goodfella = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == goodfellaString);
                    if (goodfella != null)
                    {
                        var ter = new TextObject("{=Fov12xx64}Managed by ");
                        txt = new TextObject("{=NoTxt}{VAL}{newline}{VAL1}{VAL2}").SetTextVariable("VAL", sp2.ToString()).SetTextVariable("VAL1", ter.ToString())
                            .SetTextVariable("VAL2", goodfella.Name.ToString());
                    }
                }
                else
                {
                    var sp12 = new TextObject("{=Fov12xx65}You need to promote a companion to gang leader to manage this territory.");
                    txt = new TextObject("{=NoTxt}{VAL}{newline}{VAL1}").SetTextVariable("VAL", sp2.ToString()).SetTextVariable("VAL1", sp12.ToString());
                }
            }
            else 
            {
                // Outside partnerships and territory, a town the player owns gets the no-jobs
                // notice. Any other town keeps the default prompt.
                if (currentSettlement.Owner != null && currentSettlement.Owner.IsHumanPlayerCharacter)
                {
                    var txt3 = new TextObject("{=Fov128x018}The gang leader has no criminal jobs for the ruler of this town.");
                    txt = new TextObject("{=NoTxt}{VAL}").SetTextVariable("VAL", txt3.ToString());
                }
            }

            // INTRO and NWL are global text variables, so whichever menu text reads them sees the
            // values from this latest init.
            MBTextManager.SetTextVariable("INTRO", txt);
            MBTextManager.SetTextVariable("NWL", FourberieBehavior.newl);
        }

        /// <summary>
        /// A town that has an assigned manager in _assignedGl gets the shorter text, without the
        /// hand-over to the gang leader.
        /// </summary>
        private static void fb_menu_tributesuccess_on_init(MenuCallbackArgs args)
        {
            var soun = new TextObject("{=FoTri07}You looted the mercenaries' bodies and recover the promised funds... You bring everything to the gang leader and receive your denars.");

            if (_assignedGl.TryGetValue(Settlement.CurrentSettlement.StringId, out _))
            {
                soun = new TextObject("{=Fov12xx21}You looted the mercenaries and found the promised funds.");
            }

            MBTextManager.SetTextVariable("TRIBUTE_SUCCESS", soun);
        }

        /// <summary>
        /// Shows how many days remain of a 10-day watch period counted from the alert time stored
        /// for this town. Example: alert at day 100.0 and now day 103.46 gives an elapsed 3.46,
        /// rounded to 3.5, so "6.5" is shown. The value is not clamped, so after more than 10 days
        /// it is negative.
        /// </summary>
        private static void fb_menu_disguisealert_on_init(MenuCallbackArgs args)
        {
            // When the town has no stored entry, lastTime keeps the default CampaignTime.
            _InfiltrationAlertTiming.TryGetValue(Settlement.CurrentSettlement.StringId, out CampaignTime lastTime);

            int delay = Convert.ToInt32(10); // int
            double roundVal = Math.Round(CampaignTime.Now.ToDays - lastTime.ToDays, 1); //double
            double alert = delay - roundVal;

            string lastTimeTxt = new TextObject("{=FoDiagm85}The local authorities have intensified the town's watch level, and they are not allowing normal citizens in or out. Things should go back to normal in {WAITCHCK} day(s).").SetTextVariable("WAITCHCK", alert.ToString("0.0"))
            ?.ToString();
            MBTextManager.SetTextVariable("DISGUISE_ALERT", lastTimeTxt);
        }

        /// <summary>
        /// Only the character matters here; type, side and leftOwnerParty are ignored. A troop
        /// qualifies when it is in the main party's prison roster and is not a bandit.
        /// </summary>
        public static bool IsTroopTransferable(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase leftOwnerParty)
        {
            return MobileParty.MainParty.PrisonRoster.Contains(character) && character.Occupation != Occupation.Bandit;
        }


        /// <summary>
        /// Opens the "CriminalEnt" movie on a new layer pushed onto the top screen. Nothing happens
        /// if a layer is already open.
        /// </summary>
        public static void CriminalEntVM()
        {
            try
            {
                if (FourberieBehavior.layer == null)
                {
                    FourberieBehavior.layer = new GauntletLayer(1000, "GauntletLayer", false);

                    if (FourberieBehavior._criminalVM == null)
                    {
                        // A view model that already exists is reused and refreshed rather than
                        // recreated. DeleteVMLayer nulls it, so after a close a fresh one is built
                        // here.
                        FourberieBehavior._criminalVM = new CriminalVM();
                    }
                    _criminalVM.RefreshValues();

                    FourberieBehavior.gauntletMovie = (GauntletMovie)FourberieBehavior.layer.LoadMovie("CriminalEnt", (ViewModel)FourberieBehavior._criminalVM);
                    // Restricting all input to this layer and giving it focus keeps the screen
                    // underneath from reacting while the movie is open.
                    FourberieBehavior.layer.InputRestrictions.SetInputRestrictions(true, TaleWorlds.Library.InputUsageMask.All);
                    
                    ScreenManager.TopScreen.AddLayer(FourberieBehavior.layer);
                    FourberieBehavior.layer.IsFocusLayer = true;
                    ScreenManager.TrySetFocus(FourberieBehavior.layer);
                }              
            }
            catch (Exception ex)
            {
                // Any failure while building the layer is shown in full as an in-game message
                // instead of being rethrown.
                InformationManager.DisplayMessage(new TaleWorlds.Library.InformationMessage(ex.ToString()));
            }
        }

        /// <summary>
        /// Same opening sequence as CriminalEntVM, but for the "SchemeRoom" movie. It first runs
        /// SchemeNet on the stored _kingval.
        /// </summary>
        public static void SchemeRoomVM()
        {
            try
            {
                // Any exception from SchemeNet resets _kingval to null, and the screen still
                // opens.
                try
                {
                    FourberieBehavior.SchemeNet(_kingval);
                }
                catch
                {
                    FourberieBehavior._kingval = null;
                }

                if (FourberieBehavior.layer == null)
                {
                    FourberieBehavior.layer = new GauntletLayer(1000, "GauntletLayer", false);

                    if (FourberieBehavior._criminalVM == null)
                    {
                        FourberieBehavior._criminalVM = new CriminalVM();
                    }
                    _criminalVM.RefreshValues();

                    FourberieBehavior.gauntletMovie = (GauntletMovie)FourberieBehavior.layer.LoadMovie("SchemeRoom", (ViewModel)FourberieBehavior._criminalVM);
                    FourberieBehavior.layer.InputRestrictions.SetInputRestrictions(true, TaleWorlds.Library.InputUsageMask.All);

                    ScreenManager.TopScreen.AddLayer(FourberieBehavior.layer);
                    FourberieBehavior.layer.IsFocusLayer = true;
                    ScreenManager.TrySetFocus(FourberieBehavior.layer);
                }
            }
            catch (Exception ex)
            {
                InformationManager.DisplayMessage(new TaleWorlds.Library.InformationMessage(ex.ToString()));
            }
        }

        /// <summary>
        /// Same opening sequence for the "SafeHouse" movie. It first makes sure _crimeValue holds
        /// entries for keys 560, 1000 and 1001.
        /// </summary>
        public static void SafeHouseVM()
        {
            try
            {
                
                // Missing keys are added with defaults (1 for 560, 0 for the others). Entries that
                // already exist are never overwritten, so calling this again keeps saved progress.
                if (!_crimeValue.TryGetValue(560, out int unlockLevel))
                {
                    _crimeValue.Add(560, 1);
                    unlockLevel = 1;
                }

                if (!_crimeValue.TryGetValue(1000, out _))
                {
                    _crimeValue.Add(1000, 0);
                }

                if (!_crimeValue.TryGetValue(1001, out _))
                {
                    _crimeValue.Add(1001, 0);
                }

                if (FourberieBehavior.layer == null)
                {
                    FourberieBehavior.layer = new GauntletLayer(1000, "GauntletLayer", false);

                    if (FourberieBehavior._criminalVM == null)
                    {
                        FourberieBehavior._criminalVM = new CriminalVM();
                    }
                    _criminalVM.RefreshValues();

                    FourberieBehavior.gauntletMovie = (GauntletMovie)FourberieBehavior.layer.LoadMovie("SafeHouse", (ViewModel)FourberieBehavior._criminalVM);
                    FourberieBehavior.layer.InputRestrictions.SetInputRestrictions(true, TaleWorlds.Library.InputUsageMask.All);

                    ScreenManager.TopScreen.AddLayer(FourberieBehavior.layer);
                    FourberieBehavior.layer.IsFocusLayer = true;
                    ScreenManager.TrySetFocus(FourberieBehavior.layer);
                }
            }
            catch (Exception ex)
            {
                InformationManager.DisplayMessage(new TaleWorlds.Library.InformationMessage(ex.ToString()));
            }
        }

        /// <summary>
        /// Closing counterpart of the three open methods. It also clears
        /// FourbBanditBehavior._isStashing on every call.
        /// </summary>
        public static void DeleteVMLayer()
        {
            FourbBanditBehavior._isStashing = false;

            ScreenBase topScreen = ScreenManager.TopScreen;
            if (topScreen != null && FourberieBehavior.layer != null)
            {
                // Restrictions and focus are dropped before the movie is released and the layer
                // removed, so input returns to the screen below.
                FourberieBehavior.layer.InputRestrictions.ResetInputRestrictions();
                FourberieBehavior.layer.IsFocusLayer = false;
                if (FourberieBehavior.gauntletMovie != null)
                {
                    FourberieBehavior.layer.ReleaseMovie((IGauntletMovie)FourberieBehavior.gauntletMovie);
                }
                topScreen.RemoveLayer(FourberieBehavior.layer);
            }
            // The statics are nulled even when there was no top screen or no layer. This lets the
            // next open call build a fresh layer and view model.
            FourberieBehavior.layer = null;
            FourberieBehavior.gauntletMovie = null;
            FourberieBehavior._criminalVM = null;
        }

        /// <summary>
        /// Clears the assignment for the given role, then closes and reopens the current screen so
        /// it reflects the change.
        /// </summary>
        public static void RemoveCompa(string role)
        {
            if (_stringHeroDico.TryGetValue(role, out _))
            {
                _stringHeroDico.Remove(role);
            }

            // Closing first is required, because the open methods skip their work while a layer
            // exists.
            FourberieBehavior.DeleteVMLayer();


            // A hideout base reopens the safe house, any other base reopens the criminal
            // enterprise, and no base reopens the scheme room.
            if (_crimebase != null)
            {
                if (_crimebase.IsHideout)
                {
                    FourberieBehavior.SafeHouseVM();
                }
                else FourberieBehavior.CriminalEntVM();
            }
            else
                FourberieBehavior.SchemeRoomVM();

        }

        /// <summary>
        /// Shows a one-hero selection for the given role and stores the choice in _stringHeroDico.
        /// The heroes currently holding either role, and the player, are never offered.
        /// </summary>
        public static void Comparole(string role)
        {

            List<InquiryElement> inquiryElementList = new List<InquiryElement>();
            var _settlement1 = Settlement.CurrentSettlement;

            _stringHeroDico.TryGetValue("enforcer", out Hero enforcer);
            _stringHeroDico.TryGetValue("paymaster", out Hero paymaster);

            // Party heroes must be able to move to a settlement, and they are always selectable.
            // Only the "enforcer" role shows their Tactics next to Roguery.
            foreach (TroopRosterElement item in MobileParty.MainParty.MemberRoster.GetTroopRoster().Where(m => m.Character.IsHero && m.Character.HeroObject.CanMoveToSettlement()))
            {
                var character1 = item.Character;
                var hero = character1.HeroObject;
                if (!hero.IsHumanPlayerCharacter && hero != enforcer && hero != paymaster)
                {
                    string text1 = new TextObject("{=FoCrimEnt82}Roguery: {ROG}  ")
            .SetTextVariable("ROG", character1.GetSkillValue(DefaultSkills.Roguery).ToString())
            .SetTextVariable("TAC", character1.GetSkillValue(DefaultSkills.Tactics).ToString())?.ToString();
                    string minValue1 = new TextObject("{=FoCrimEnt83}Tactics: {TAC}").SetTextVariable("ROG", character1.GetSkillValue(DefaultSkills.Roguery).ToString()).SetTextVariable("TAC", character1.GetSkillValue(DefaultSkills.Tactics).ToString())?.ToString();

                    inquiryElementList.Add(new InquiryElement(character1.HeroObject, character1.Name.ToString(), new ImageIdentifier(CampaignUIHelper.GetCharacterCode(character1, true)), true, role == "enforcer" ? (text1 + minValue1) : text1));
                }
            }

            // Clan members staying in the current town without a party are listed only outside
            // hideouts. They are selectable only when the role is "paymaster"; for other roles
            // they appear greyed with a "Not in your party" note.
            if (_settlement1 != null && !_settlement1.IsHideout)
            {
                foreach (Hero sethero in (List<Hero>)_settlement1.HeroesWithoutParty)
                {
                    if (IsPlayerClanMember(sethero) && sethero != enforcer && sethero != paymaster)
                    {
                        string text1 = new TextObject("{=FoCrimEnt82}Roguery: {ROG}  ")
                .SetTextVariable("ROG", sethero.GetSkillValue(DefaultSkills.Roguery).ToString())
                .SetTextVariable("TAC", sethero.GetSkillValue(DefaultSkills.Tactics).ToString())?.ToString();
                        string minValue1 = new TextObject("{=FoCrimEnt83}Tactics: {TAC}").SetTextVariable("ROG", sethero.GetSkillValue(DefaultSkills.Roguery).ToString())
                            .SetTextVariable("TAC", sethero.GetSkillValue(DefaultSkills.Tactics).ToString())?.ToString();
                        string minValue2 = new TextObject("{=FoAgeOp03}Staying in this settlement")?.ToString();
                        string minValue3 = new TextObject("{=Fov12xx22}Not in your party.")?.ToString();
                        inquiryElementList.Add(new InquiryElement(sethero, sethero.Name.ToString(), new ImageIdentifier(CampaignUIHelper.GetCharacterCode(sethero.CharacterObject, true)), role == "paymaster", role == "paymaster" ? (text1 + minValue1 + (FourberieBehavior.newl)?.ToString() + minValue2) : (text1 + (FourberieBehavior.newl)?.ToString() + minValue3)));
                    }
                }
            }

            string titleText = new TextObject("{=FoCom57}Choose a member")?.ToString();
            string doneLabel = new TextObject("{=FoCom58}Continue")?.ToString();
            string descriptionText = new TextObject("{=Fov12xx23}Assign a clan member to a new role.")?.ToString();

            if (role == "paymaster")
            {
                string minValue1 = new TextObject("{=FoCrimEnt43}The paymaster")?.ToString();
                string minValue2 = new TextObject("{=FoCrimEnt39}Criminal Enterprise")?.ToString();
                string minValue3 = new TextObject("{=Fov12xx24}Must stay in your main base to manage the business.")?.ToString();
                descriptionText = new TextObject("{=Fov12xx25}{ROLE} is the key role for your {OPT}.{newline}{COND}").SetTextVariable("ROLE", minValue1).SetTextVariable("OPT", minValue2).SetTextVariable("COND", minValue3)?.ToString();
            }

            if (role == "enforcer")
            {
                string minValue1 = new TextObject("{=FoCrimEnt54}The enforcer")?.ToString();
                string minValue2 = new TextObject("{=FoCrimEnt71}Scheme Room")?.ToString();
                // When _crimeValue holds 2 under key 500, the enforcer role is titled spymaster
                // instead.
                if (_crimeValue.TryGetValue(500, out int lvlroom) && lvlroom == 2)
                {
                    minValue1 = new TextObject("{=FoAgeOp27}The spymaster")?.ToString();
                }
                string minValue3 = new TextObject("{=Fov12xx26}Must stay in your party to coordinate your schemes.")?.ToString();
                descriptionText = new TextObject("{=Fov12xx25}{ROLE} is the key role for your {OPT}.{newline}{COND}").SetTextVariable("ROLE", minValue1).SetTextVariable("OPT", minValue2).SetTextVariable("COND", minValue3)?.ToString();
            }

            // Exactly one hero must be chosen; minimum and maximum selection are both 1.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText, descriptionText, inquiryElementList, true, 1, 1, doneLabel, null, (Action<List<InquiryElement>>)(args =>
            {
                if (args != null && args.Any<InquiryElement>())
                {
                    InformationManager.HideInquiry();

                    // Every entry above uses the Hero as its identifier, so the cast recovers the
                    // chosen hero.
                    var hero1 = args.Select(element => element.Identifier as Hero).First<Hero>();

                    // A paymaster who is not already staying in the current non-hideout town is
                    // taken out of the main party and placed into that town.
                    if (role == "paymaster" && _settlement1 != null && !_settlement1.IsHideout)
                    {
                        if (!((List<Hero>)_settlement1.HeroesWithoutParty).Contains(hero1))
                        {
                            PartyBase.MainParty.MemberRoster.RemoveTroop(hero1.CharacterObject, 1, new UniqueTroopDescriptor(), 0);
                            EnterSettlementAction.ApplyForCharacterOnly(hero1, _settlement1);
                        }
                    }
                    InformationManager.DisplayMessage(new TaleWorlds.Library.InformationMessage(new TextObject("{=FoCom56}You have assigned {COMPA} to a new role.").SetTextVariable("COMPA", hero1.ToString()).ToString()));

                    // Removing before adding replaces any previous holder of the role without a
                    // duplicate-key exception from Add.
                    _stringHeroDico.Remove(role);
                    _stringHeroDico.Add(role, hero1);


                    // Same close-then-reopen step as RemoveCompa, so the open screen shows the new
                    // assignment.
                    FourberieBehavior.DeleteVMLayer();

                    if (_crimebase != null)
                    {
                        if (_crimebase.IsHideout)
                        {
                            FourberieBehavior.SafeHouseVM();
                        }
                        else FourberieBehavior.CriminalEntVM();
                    }
                    else
                        FourberieBehavior.SchemeRoomVM();

                }
            }), null, "", false), false, false);
        }

        /// <summary>
        /// Returns an empty string when the hero may be promoted, and otherwise a reason text. An
        /// existing paymaster or enforcer role, or being wounded, each return a single reason
        /// before any requirement is checked.
        /// </summary>
        public static string CompaToGlCheck(Hero hero)
        {
            
            if (_stringHeroDico.TryGetValue("paymaster", out Hero paymaster) && paymaster == hero)
            {
                var cond2 = new TextObject("{=FoCrimEnt43}The paymaster")?.ToString();
                return new TextObject("{=Fov12xx27}Already assigned to the role of {VAL}.").SetTextVariable("VAL", cond2)?.ToString();
               
            }
            else if (_stringHeroDico.TryGetValue("enforcer", out Hero enforcer) && enforcer == hero)
            {
                var cond2 = new TextObject("{=FoAgeOp32}The Enforcer/Spymaster")?.ToString();
                return new TextObject("{=Fov12xx27}Already assigned to the role of {VAL}.").SetTextVariable("VAL", cond2)?.ToString();
            }
            else if (hero.IsWounded)
            {
                return new TextObject("{=Fov12xx28}Companion is wounded.")?.ToString();
            }
            else
            {
                // Rich-text image tags that mark each requirement line as met (checkmark) or
                // failed (red mark).
                string img = "<img src=\"General\\Icons\\icon_quest_done_checkmark\" extend=\"8\">";
                string imgred = "<img src=\"General\\Icons\\icon_quest_failed_mark\" extend=\"5\">";

                int minVal1 = 10;
                int minVal2 = 30;
                
                bool confirmval = true;

                // All four requirements are listed together. Each starts as met and is switched to
                // the red mark when it fails.
                TextObject cond = new TextObject("{=Fov12xx29}Relation {REL} or higher {RELCK}.{newline}Roguery skill {ROG} or higher {ROGCK}.{newline}{MERCY} trait 0 or lower {MERCYCK}.{newline}{HONOR} trait 0 or lower {HONORCK}.");

                cond.SetTextVariable("REL", minVal1);
                cond.SetTextVariable("RELCK", img);
                cond.SetTextVariable("ROG", minVal2);
                cond.SetTextVariable("ROGCK", img);
                cond.SetTextVariable("MERCY", DefaultTraits.Mercy.Name);
                cond.SetTextVariable("MERCYCK", img);
                cond.SetTextVariable("HONOR", DefaultTraits.Honor.Name);
                cond.SetTextVariable("HONORCK", img);

                // Example: relation 15, Roguery 25, Mercy 0, Honor 1. Relation passes, while
                // Roguery (below 30) and Honor (above 0) get red marks, so the whole list is
                // returned.
                if (hero.GetRelationWithPlayer() < minVal1)
                {
                    cond.SetTextVariable("RELCK", imgred);
                    confirmval = false;
                }
                if (hero.GetSkillValue(DefaultSkills.Roguery) < minVal2)
                {
                    cond.SetTextVariable("ROGCK", imgred);
                    confirmval = false;
                }
                if (hero.GetTraitLevel(DefaultTraits.Mercy) > 0)
                {
                    cond.SetTextVariable("MERCYCK", imgred);
                    confirmval = false;
                }
                if (hero.GetTraitLevel(DefaultTraits.Honor) > 0)
                {
                    cond.SetTextVariable("HONORCK", imgred);
                    confirmval = false;
                }

                // An empty result means every requirement passed. Callers can treat any non-empty
                // string as the refusal text to show.
                if (confirmval == true)
                {
                    return string.Empty;
                }
                else return cond?.ToString();

            }
        }
    }
}
