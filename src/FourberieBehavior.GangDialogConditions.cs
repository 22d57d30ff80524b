/*
 * Settles what follows a fight inside a town or village, and supplies the dialog conditions for
 * the gang-leader jobs. Both halves work through two shared static maps: _crimeValue, keyed by
 * integer codes, and _stringHeroDico, keyed by role names such as "jobBrawl" or "highPowerGl".
 * AfterMathsFightInside reads whichever codes are still present when the fight ends. It pays or
 * penalises the player for each one, removes the handled codes and job heroes, writes key 98, ends
 * the mission and picks the next game menu. The condition methods decide whether dialog lines
 * appear and fill their text variables, and two of them write codes 101 and 105, which the
 * aftermath later reads.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Extensions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using SandBox;
using TaleWorlds.MountAndBlade;
using Helpers;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem.CharacterDevelopment;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Resolves a finished fight by checking which job codes are present, so several job
        /// branches can run in one call when several codes are set. On a win, each handled code is
        /// rewarded and removed. On a loss, the handling splits on whether the main agent is gone
        /// or still active. Because the method is static, every map it touches is static as well.
        /// </summary>
        public static void AfterMathsFightInside(bool isPlayerSideWon)
        {
            if (isPlayerSideWon == true)
            {
                Settlement currentSett = Settlement.CurrentSettlement;
                //thieft man at arms
                if (_crimeValue.TryGetValue(99, out int gl))
                {
                    // Both gang leaders must be stored for the code 99 win to pay anything; with
                    // only one stored, nothing happens here.
                    if (_stringHeroDico.TryGetValue("lowPowerGl", out Hero lowpower_gl) && _stringHeroDico.TryGetValue("highPowerGl", out Hero highpower_gl))
                    {
                        AftermathGlBash(lowpower_gl, highpower_gl);
                        int playerGoldBonus = (int)Settlement.CurrentSettlement.Town.Prosperity / 10;
                        int bonus = 2000 + playerGoldBonus;
                        GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, bonus);
                    }
                }
                if (_crimeValue.TryGetValue(100, out _))
                {
                    // Loot stays 0 for a settlement that is neither a town nor a village, so the
                    // gold call below then gives nothing.
                    int loot = 0;
                    if (currentSett.IsTown)
                    {
                        currentSett.Town.Security -= 5;
                        loot = MBRandom.RandomInt(138, 334);
                    }
                    if (currentSett.IsVillage)
                    {
                        loot = MBRandom.RandomInt(38, 134);
                    }
                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, loot);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 75);
                    _crimeValue.Remove(100);
                }
                if (_crimeValue.TryGetValue(101, out _))
                {
                    // Code 101 is handled and removed only in a town; in any other settlement it
                    // stays in the map.
                    if (currentSett.IsTown)
                    {
                        currentSett.Town.Security -= 5;
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 75);
                        // One random non-hero trooper dies only when a garrison exists and counts
                        // more than two men, so this step never brings the garrison below two.
                        if (currentSett.Town.GarrisonParty != null && currentSett.Town.GarrisonParty.MemberRoster.TotalManCount > 2)
                        {
                            currentSett.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly(1);
                        }
                        // The kill-guard job is passed to AfterMathKillGuard with a count of one,
                        // whatever value is stored under code 101.
                        if (_stringHeroDico.TryGetValue("jobKillGuard", out _))
                        {
                            AfterMathKillGuard(1);
                        }
                        _crimeValue.Remove(101);
                    }
                }
                if (_crimeValue.TryGetValue(102, out int grab))
                {
                    if (currentSett.IsTown)
                    {
                        currentSett.Town.Security -= 5;
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 75);
                        if (currentSett.Town.GarrisonParty != null && currentSett.Town.GarrisonParty.MemberRoster.TotalManCount > 2)
                        {
                            currentSett.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly(1);
                        }
                        _crimeValue.Remove(102);
                        // The grabber pays only when alive and in this same settlement. A dead
                        // grabber's entry is dropped with no reward, and a living one who is
                        // elsewhere keeps the entry. The brawl, protector and messenger blocks
                        // below follow the same rule.
                        if (_stringHeroDico.TryGetValue("jobGrabRun", out Hero grabber))
                        {
                            if (grabber.IsAlive)
                            {
                                if (grabber.CurrentSettlement != null && grabber.CurrentSettlement == currentSett)
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(grabber, 2);
                                    int num = MBRandom.RandomInt(100, 300);
                                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, num);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 200);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 100);
                                    _stringHeroDico.Remove("jobGrabRun");
                                }
                            }
                            else
                            {
                                _stringHeroDico.Remove("jobGrabRun");
                            }
                        }
                    }
                }
                // The crime rating of 2 applies only when the player is not disguised, the owner
                // clan is not rebel and the faction leader is not the player; the security loss
                // and XP apply either way.
                if (_crimeValue.TryGetValue(103, out int brawl))
                {
                    if (currentSett.IsTown)
                    {
                        if (!Campaign.Current.IsMainHeroDisguised && !currentSett.OwnerClan.IsRebelClan && currentSett.OwnerClan.MapFaction.Leader != Hero.MainHero)
                        {
                            ChangeCrimeRatingAction.Apply(currentSett.MapFaction, 2f);
                        }
                        currentSett.Town.Security -= 2;
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 75);
                        Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 100);
                        _crimeValue.Remove(103);
                        if (_stringHeroDico.TryGetValue("jobBrawl", out Hero brawler))
                        {
                            if (brawler.IsAlive)
                            {
                                if (brawler.CurrentSettlement != null && brawler.CurrentSettlement == currentSett)
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(brawler, 2);
                                    int num = MBRandom.RandomInt(100, 300);
                                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, num);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 200);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 100);
                                    _stringHeroDico.Remove("jobBrawl");
                                }
                            }
                            else
                            {
                                _stringHeroDico.Remove("jobBrawl");
                            }
                        }
                        // Passing the protector test moves the hero from "pitProtectorTest" to
                        // "pitProtector" and sets key 950 to 1. Removing each key before adding it
                        // keeps Add from meeting a key that is already present.
                        if (_stringHeroDico.TryGetValue("pitProtectorTest", out Hero protector))
                        {
                            if (protector.IsAlive)
                            {
                                if (protector.CurrentSettlement != null && protector.CurrentSettlement == currentSett)
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(protector, 2);
                                    int num = MBRandom.RandomInt(100, 300);
                                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, num);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 200);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 100);
                                    _stringHeroDico.Remove("pitProtectorTest");
                                    _stringHeroDico.Remove("pitProtector");
                                    _stringHeroDico.Add("pitProtector", protector);
                                    _crimeValue.Remove(950);
                                    _crimeValue.Add(950, 1);
                                }
                            }
                            else
                            {
                                _stringHeroDico.Remove("pitProtectorTest");
                            }
                        }
                    }
                }
                // Only values 1 and 3 of code 105 are handled here. Values 0 and 2, which
                // fb_messchall_cond can also draw, leave the code in place.
                if (_crimeValue.TryGetValue(105, out int mess) && (mess == 1 || mess == 3))
                {
                    if (currentSett.IsTown)
                    {
                        currentSett.Town.Security -= 2;
                    }
                    // Unlike the brawl check above, this one also requires an owner clan that
                    // belongs to a kingdom, and it fires only for value 1, so value 3 costs
                    // security but adds no crime rating.
                    if (mess == 1 && !Campaign.Current.IsMainHeroDisguised && currentSett.OwnerClan != null && currentSett.OwnerClan.Kingdom != null && !currentSett.OwnerClan.IsRebelClan && currentSett.OwnerClan.MapFaction.Leader != Hero.MainHero)
                    {
                        ChangeCrimeRatingAction.Apply(currentSett.MapFaction, 2f);
                    }
                    _crimeValue.Remove(105);
                    if (_stringHeroDico.TryGetValue("jobMessenger", out Hero messenger))
                    {
                        if (messenger.IsAlive)
                        {
                            if (messenger.CurrentSettlement != null && messenger.CurrentSettlement == currentSett)
                            {
                                ChangeRelationAction.ApplyPlayerRelation(messenger, 2);
                                int num = MBRandom.RandomInt(100, 300);
                                GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, num);
                                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 200);
                                Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 100);
                                _stringHeroDico.Remove("jobMessenger");
                            }
                        }
                        else
                        {
                            _stringHeroDico.Remove("jobMessenger");
                        }
                    }
                }
                // Code 114 gives a flat 1000 XP in both Roguery and Athletics, with no check on
                // the settlement type.
                if(_crimeValue.TryGetValue(114, out _))
                {
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 1000);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 1000);
                    _crimeValue.Remove(114);
                }


                // Code 512 is simply cleared on a win. On a loss with the main agent gone, it
                // instead decides which town menu opens.
                if(_crimeValue.TryGetValue(512, out int rri))
				{
                    _crimeValue.Remove(512);
				}



                // Key 98 records the outcome: 1 here on a win, and 2 after a loss with the main
                // agent gone. A loss with the agent still standing writes nothing to it.
                _crimeValue.Remove(98);
                _crimeValue.Add(98, 1);
                // After the mission ends, the next menu is chosen. A town with code 113 present
                // goes to "fb_prison_break_success", other towns go to "town" and villages go to
                // "village". A castle gets no menu from this branch.
                Mission.Current.EndMission();
                if (Settlement.CurrentSettlement.IsTown)
                {
                    if (_crimeValue.TryGetValue(113, out int items))
                    {
                        Campaign.Current.GameMenuManager.SetNextMenu("fb_prison_break_success");
                    }
                    else
                    {
                        Campaign.Current.GameMenuManager.SetNextMenu("town");
                    }
                }
                else if (Settlement.CurrentSettlement.IsVillage)
                {
                    Campaign.Current.GameMenuManager.SetNextMenu("village");
                }
            }
            else
            {
                // A missing or inactive main agent means the player went down. Each job code
                // present gets its penalty, then the next menu is set. The else branch below
                // handles a loss while the player's agent is still active.
                if (Agent.Main == null || !Agent.Main.IsActive())
                {
                    
                    //Man at arms
                    if (_crimeValue.TryGetValue(99, out _))
                    {
                        Settlement currentSettlemen = Settlement.CurrentSettlement;

                        // Only the stored lower gang leader is looked up. If none is stored, code
                        // 99 is removed with no crime rating, XP or relation change.
                        if (_stringHeroDico.TryGetValue("lowPowerGl", out Hero gl))
                        {
                            // A crime rating of 10 applies unless the owner clan or its faction is
                            // missing or the clan is rebel.
                            if (currentSettlemen.OwnerClan != null && currentSettlemen.OwnerClan.MapFaction != null && !currentSettlemen.OwnerClan.IsRebelClan)
                            {
                                ChangeCrimeRatingAction.Apply(currentSettlemen.MapFaction, 10f);
                            }

                            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100);

                            ChangeRelationAction.ApplyPlayerRelation(gl, -1);
                        }
                        _crimeValue.Remove(99);
                    }
                    //kill guard
                    if (_crimeValue.TryGetValue(100, out _) || _crimeValue.TryGetValue(101, out _))
                    {
                        Settlement currentSettlement = Settlement.CurrentSettlement;

                        if (currentSettlement.OwnerClan != null && currentSettlement.OwnerClan.MapFaction != null && !currentSettlement.OwnerClan.IsRebelClan)
                        {
                            Clan culprit = currentSettlement.OwnerClan;
                            // ClanGrudgeChange receives the owning clan's id, the amount and the
                            // clan's linked name as text.
                            ClanGrudgeChange(culprit.StringId, 10, culprit.EncyclopediaLinkWithName.ToString());

                            ChangeCrimeRatingAction.Apply(currentSettlement.MapFaction, 40f);
                        }

                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 25);

                        _crimeValue.Remove(100);
                        _crimeValue.Remove(101);
                        _stringHeroDico.Remove("jobKillGuard");
                    }
                    //grab n run
                    if (_crimeValue.TryGetValue(102, out int bush))
                    {
                        Settlement currentSettlement = Settlement.CurrentSettlement;

                        if (currentSettlement.OwnerClan != null && currentSettlement.OwnerClan.MapFaction != null && !currentSettlement.OwnerClan.IsRebelClan)
                        {
                            Clan culprit = currentSettlement.OwnerClan;
                            ClanGrudgeChange(culprit.StringId, 5, culprit.EncyclopediaLinkWithName.ToString());
                            ChangeCrimeRatingAction.Apply(currentSettlement.MapFaction, 10f);
                        }

                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 25);

                        // The value stored under code 102 is the item count taken back. With 3
                        // stored, three of _fortune's item leave the main party's roster.
                        MobileParty.MainParty.ItemRoster.AddToCounts(_fortune.EquipmentElement.Item, -bush);
                        MBInformationManager.AddQuickInformation(new TextObject("Guards took back " + _fortune.EquipmentElement.Item.Name + "!"));
                        _crimeValue.Remove(102);
                        _stringHeroDico.Remove("jobGrabRun");
                    }
                    //brawl
                    if (_crimeValue.TryGetValue(103, out _))
                    {
                        Settlement currentSettlement = Settlement.CurrentSettlement;

                        if (currentSettlement.OwnerClan != null && currentSettlement.OwnerClan.MapFaction != null && !currentSettlement.OwnerClan.IsRebelClan)
                        {
                            ChangeCrimeRatingAction.Apply(currentSettlement.MapFaction, 5f);
                        }
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 25);
                        _crimeValue.Remove(103);
                        _stringHeroDico.Remove("jobBrawl");
                    }
                    //messer
                    if (_crimeValue.TryGetValue(105, out int joy) && (joy == 1 || joy == 3))
                    {
                        Settlement currentSettlement = Settlement.CurrentSettlement;

                        if (joy == 1 && currentSettlement.OwnerClan != null && currentSettlement.OwnerClan.Kingdom != null && !currentSettlement.OwnerClan.IsRebelClan)
                        {
                            ChangeCrimeRatingAction.Apply(currentSettlement.MapFaction, 5f);
                        }

                        // The messenger loses 2 relation only if alive and staying in any
                        // settlement, not just this one. The entry is removed below either way.
                        if (_stringHeroDico.TryGetValue("jobMessenger", out Hero esb))
                        {
                            if (esb.IsAlive && esb.CurrentSettlement != null)
                            {
                                ChangeRelationAction.ApplyPlayerRelation(esb, -2);
                            }
                        }

                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 25);

                        _crimeValue.Remove(105);
                        _stringHeroDico.Remove("jobMessenger");
                    }

                    _crimeValue.Remove(98);
                    _crimeValue.Add(98, 2);
                    // In a town, a remaining code 512 opens "town_asstrapsucc"; otherwise the
                    // captivity menu opens. A castle always goes to captivity, and a village
                    // returns to "village".
                    if (Settlement.CurrentSettlement.IsTown)
                    {
                        
                        if (_crimeValue.TryGetValue(512, out int rri))
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_asstrapsucc");
                        }
                        else
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("menu_captivity_castle_taken_prisoner");
                        }

                        
                    }
                    else if (Settlement.CurrentSettlement.IsVillage)
                    {
                        Campaign.Current.GameMenuManager.SetNextMenu("village");
                    }
                    else if (Settlement.CurrentSettlement.IsCastle)
                    {
                        Campaign.Current.GameMenuManager.SetNextMenu("menu_captivity_castle_taken_prisoner");
                    }
                }
                else
                {
                    //get away
                    if (_crimeValue.TryGetValue(102, out _))
                    {
                        Settlement currentSettlement = Settlement.CurrentSettlement;

                        Mission.Current.EndMission();
                        if (currentSettlement.IsTown)
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town");
                        }

                        MBInformationManager.AddQuickInformation(new TextObject("{=FoDiagm117}What a run! You got " + _fortune.EquipmentElement.Item.Name + "!"));
                        Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 100);
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 75);
                        currentSettlement.Town.Security -= 2;
                        _crimeValue.Remove(102);
                        if (_stringHeroDico.TryGetValue("jobGrabRun", out Hero vendor))
                        {
                            if (vendor.IsAlive)
                            { 
                                if (vendor.CurrentSettlement != null && vendor.CurrentSettlement == currentSettlement)
                                {
                                    ChangeRelationAction.ApplyPlayerRelation(vendor, 2);
                                    int num = MBRandom.RandomInt(100, 300);
                                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, num);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 200);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 100);
                                    _stringHeroDico.Remove("jobGrabRun");
                                }
                            }
                            else
                            {
                                _stringHeroDico.Remove("jobGrabRun");
                            }
                        }

                    }
                    //assas
                    if (_crimeValue.TryGetValue(1150, out _))
                    {
                        Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, 1000);
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 1000);
                        Settlement.CurrentSettlement.Town.Security -= 10;
                        Mission.Current.EndMission();
                        if (Settlement.CurrentSettlement.IsTown)
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_assasuccess");
                        }
                        _crimeValue.Remove(1150);
                    }
                    //brawl
                    if (_crimeValue.TryGetValue(103, out _))
                    {
                        Mission.Current.EndMission();
                        if (Settlement.CurrentSettlement.IsTown)
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town");
                        }

                        MBInformationManager.AddQuickInformation(new TextObject("{=FoDiagm118}You can't wield your weapon against an unarmed opponent!"));
                        _larcenyDailyTiming.Remove(Settlement.CurrentSettlement.StringId);
                        _crimeValue.Remove(103);
                    }
                    // This runs only when code 101 holds exactly 1. The value 4 that
                    // fb_guardchall_cond writes at war skips this branch, and the code stays in
                    // place.
                    if (_crimeValue.TryGetValue(101, out int ch) && ch == 1)
                    {
                        Mission.Current.EndMission();
                        if (Settlement.CurrentSettlement.IsTown)
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town");
                        }
                        _crimeValue.Remove(101);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when no lower gang leader is stored yet and the conversation partner
        /// meets every check on the next line. For example, a gang leader at relation 29 fails, and
        /// so does one who is the hero GangLeaderPowerInSettlement returns for the current
        /// settlement.
        /// </summary>
        private bool fb_gangsupport_cond()
        {
            Hero gang_leader = Hero.OneToOneConversationHero;
            // The partner must be a gang leader staying in a settlement, outside the player's
            // clan, with relation of at least 30. Once "lowPowerGl" is stored, this condition
            // stays false.
            if (!_stringHeroDico.TryGetValue("lowPowerGl", out Hero gl) && gang_leader != null && gang_leader.CurrentSettlement != null && gang_leader.IsGangLeader && gang_leader.GetRelationWithPlayer() >= 30 && gang_leader.Clan != Clan.PlayerClan)
            {
                Settlement currentSett = Settlement.CurrentSettlement;
                Hero lowPowerGl = GangLeaderPowerInSettlement(currentSett);
                if (gang_leader != lowPowerGl)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a lower gang leader is stored, a mission is running with a
        /// conversation agent, and the partner is the stored "highPowerGl" hero. Without the
        /// "highPowerGl" entry, the result is false.
        /// </summary>
        private bool fb_gangbash_cond()
        {
            Hero gang_leader = Hero.OneToOneConversationHero;
            if (_stringHeroDico.TryGetValue("lowPowerGl", out _) && Mission.Current != null && Campaign.Current.ConversationManager.OneToOneConversationAgent != null && gang_leader != null && _stringHeroDico.TryGetValue("highPowerGl", out Hero giallHighPow) && gang_leader == giallHighPow)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true only when the current settlement has an owner and that owner is the
        /// player's character.
        /// </summary>
        private bool fb_gangbashruler_cond()
        {
            Settlement currentSett = Settlement.CurrentSettlement;
            if (currentSett.Owner != null && currentSett.Owner.IsHumanPlayerCharacter)
            {
                return true;
            }
            else
                return false;
        }
        
        /// <summary>
        /// The exact complement of fb_gangbashruler_cond: it returns true when the settlement has
        /// no owner or an owner who is not the player.
        /// </summary>
        private bool fb_gangbashNOruler_cond()
        {
            Settlement currentSett = Settlement.CurrentSettlement;
            if (currentSett.Owner == null)
            {
                return true;
            }
            else if (currentSett.Owner != null && !currentSett.Owner.IsHumanPlayerCharacter)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// A missing key 1170 leaves num2 at 0, which counts as below 1 and selects the cursing
        /// line; a value of 1 or more selects the courteous one. The method always returns true, so
        /// the line always shows and only its text changes.
        /// </summary>
        private bool fb_scand_cond2()
        {
            _crimeValue.TryGetValue(1170, out int num2);
            if (num2 < 1)
            {
                MBTextManager.SetTextVariable("SCAN_REPLAYER", new TextObject("{=FoCom24}Damn it!"));
            }
            else
            {
                MBTextManager.SetTextVariable("SCAN_REPLAYER", new TextObject("{=FoDiaFl23}At your service, {?CONVERSATION_NPC.GENDER}my lady{?} my lord{\\?}."));
            }
            return true;
        }

        /// <summary>
        /// The same threshold on key 1170 picks the reply. The value of key 117, or 0 when missing,
        /// is put into GRADE in the accusing text. The method always returns true.
        /// </summary>
        private bool fb_scand_cond()
        {
            _crimeValue.TryGetValue(117, out int ja);
            _crimeValue.TryGetValue(1170, out int num2);
            if (num2 < 1)
            {
                MBTextManager.SetTextVariable("SCAN_REPLY", new TextObject("{=FoDiaFl24}Oh really? I could swear I saw GRD.{GRADE} engraved on your armor, soldier... You're an impostor! Guards!![ib:agressive][if:convo_furious]").SetTextVariable("GRADE", ja));
            }
            else
            {
                MBTextManager.SetTextVariable("SCAN_REPLY", new TextObject("{=FoDiaFl25}I see... Go on then, I have more important things to do anyway.[if:idle_angry][ib:normal]"));
            }
            return true;
        }

        /// <summary>
        /// SCORE is filled from code 97 and reads 0 when that code is missing. The line always
        /// shows.
        /// </summary>
        private bool fb_pickchall_cond()
        {
            _crimeValue.TryGetValue(97, out int ja);
            MBTextManager.SetTextVariable("PICK_CHALL", new TextObject("{=FoDiagm33}Right then, show me you can hit {SCORE} marks within a day.[rf:trivial_hi][rb:very_positive]").SetTextVariable("SCORE", ja));
            return true;
        }

        /// <summary>
        /// At war, code 101 is replaced with 4, so the loss and standing branches of
        /// AfterMathsFightInside treat it differently from 1. Otherwise the code is left as it is
        /// and only the text differs. Both paths return true.
        /// </summary>
        private bool fb_guardchall_cond()
        {
            if (Hero.MainHero.MapFaction.IsAtWarWith(Settlement.CurrentSettlement.MapFaction))
            {
                MBTextManager.SetTextVariable("GUARD_CHALL", new TextObject("{=FoDiagm70}Actually, I think you can do better than one guard... Considering you're at war with our faction, I'm sure you won't mind taking out at least four.[rf:trivial_hi][rb:very_positive]"));
                _crimeValue.Remove(101);
                _crimeValue.Add(101, 4);
            }
            else
            {
                MBTextManager.SetTextVariable("GUARD_CHALL", new TextObject("{=FoDiagm11}Indeed... Though, don't forget to be discreet and do this after dark."));
            }
            return true;
        }

        /// <summary>
        /// A messenger type is drawn only when code 105 is missing, so repeated calls keep the same
        /// text. The indexer reads below then always find the key. The four texts cover values 0 to
        /// 3, and only 1 and 3 are handled by AfterMathsFightInside.
        /// </summary>
        private bool fb_messchall_cond()
        {
            if (!_crimeValue.TryGetValue(105, out _))
            {
                int messerType = MBRandom.RandomInt(0, 4);
                _crimeValue.Remove(105);
                _crimeValue.Add(105, messerType);
            }

            if (_crimeValue[105] == 0)
            {
                MBTextManager.SetTextVariable("MESS_CHALL", new TextObject("{=Fov90xx11}The horse merchant sold me a lame mount for the price of a good Charger... Get me my money back! I'll give you part of that amount as payment.[ib:agressive][if:convo_furious]"));
            }
            else if (_crimeValue[105] == 1)
            {
                MBTextManager.SetTextVariable("MESS_CHALL", new TextObject("{=Fov90xx12}The local barber is incompetent scum... Just look at what he did to my beautiful face... Go and make sure he knows how useless he is![ib:agressive][if:convo_furious]"));
            }
            else if (_crimeValue[105] == 2)
            {
                MBTextManager.SetTextVariable("MESS_CHALL", new TextObject("{=Fov90xx13}I have a problem with the blacksmith... I paid a hefty sum for a fine blade, but it's already completely dull and rusty. Get me my money back! I'll give you part of that amount as payment.[ib:agressive][if:convo_furious]"));
            }
            else if (_crimeValue[105] == 3)
            {
                MBTextManager.SetTextVariable("MESS_CHALL", new TextObject("{=Fov90xx14}I sent one of my bodyguards to recover some arrears from the tavern keeper, and I'm still waiting... I'm sure that bastard is spending my money in the tavern. Go fetch him now![ib:agressive][if:convo_furious]"));
            }
            return true;
        }

        /// <summary>
        /// Allowed only with the hero GangLeaderPowerInSettlement returns for the current
        /// settlement. Otherwise it returns false with a hint naming that requirement. The hint is
        /// null when the line is allowed.
        /// </summary>
        private bool fb_guardwar_cond(out TextObject hintText)
        {
            Hero gang_leader = Hero.OneToOneConversationHero;

            if (gang_leader != null && gang_leader == GangLeaderPowerInSettlement(Settlement.CurrentSettlement))
            {
                hintText = null;
                return true;
            }
            else
            {
                hintText = new TextObject("{=FoDiagm71}Only available with the most powerful gang leader.");
                return false;
            }
        }
    }
}
