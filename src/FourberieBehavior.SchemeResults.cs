/*
 * Resolves a finished scheme against one of two victim slots (schr 7 reads "victim7", any other
 * value reads "victim8") and records the result in _crimeValue. FSchMain reads the pending outcome
 * key, dispatches to one success or failure handler per scheme type, then adds clan grudge on top.
 * Each handler does the game effects, writes a result entry at schr*100+10 (success), +20
 * (failure) or +30 (could not apply), and removes the pending key it consumed. The failure
 * handlers share SchemeFailConse for crime, relation and kingdom penalties, and murder and kidnap
 * failures also call SchemeFailConseRela for clan-wide and faction-wide relation loss. Kidnapping
 * goes through KidnappingRoutine, which checks conditions before moving the victim into the
 * player's party.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using static TaleWorlds.CampaignSystem.Actions.ChangeRelationAction;
using static TaleWorlds.CampaignSystem.CharacterDevelopment.DefaultTraits;
using static TaleWorlds.CampaignSystem.Actions.KillCharacterAction;
using static TaleWorlds.CampaignSystem.Hero;

namespace Fourberie
{

    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        // Resolves the outcome of a running scheme
        private void FSchMain(int schr)
        {
            // Any schr other than 7 falls to the "victim8" slot, so only 7 and 8 are meaningful
            // inputs; every handler below repeats this same choice.
            string schVictimStr = schr == 7 ? "victim7" : "victim8";
            // With no hero stored for the slot, nothing is resolved and the scheme is aborted
            // instead.
            if (_stringHeroDico.TryGetValue(schVictimStr, out var schVictim))
            {
                // Keys are built from schr, e.g. for schr 7 the status keys are 740 and 741, the
                // pending outcomes are 71/72/73, and results go to 710/720/730.
                _crimeValue.Remove(schr * 100 + 40);
                _crimeValue.Remove(schr * 100 + 41);
                // Dictionary.Add throws if the key is already present, so the two Remove calls
                // before it make this write safe whatever state was left before.
                _crimeValue.Add(schr * 100 + 41, 1);
                // Branches are checked in order: a pending success key wins even if failure or
                // cancel keys also exist, and the value stored under it selects the scheme type.
                if (_crimeValue.TryGetValue(schr * 10 + 1, out var schSuSub))     //  --- SUCCESS ---
                {
                    if (schSuSub == 1)              //  scandal
                    {
                        // The handler runs before the grudge change, so the victim clan is read
                        // after effects like murder have been applied.
                        FSchScanSu(schr, schSuSub);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 5, null);
                        }
                    }
                    else if (schSuSub == 2)         //  blackmail
                    {
                        FSchBlackSu(schr, schSuSub);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 5, null);
                        }

                    }
                    else if (schSuSub == 3)         //  murder
                    {
                        FSchMurdSu(schr, schSuSub);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 5, null);
                        }
                    }
                    else if (schSuSub == 4)         //  bribe
                    {
                        // A successful bribe adds no clan grudge, unlike every other success type,
                        // which adds 5.
                        FSchBribeSu(schr, schSuSub);
                    }
                    else if (schSuSub == 5)         //  poison
                    {
                        FSchPoisSu(schr, schSuSub);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 5, null);
                        }
                    }
                    else if (schSuSub == 6)         //  kidnap
                    {
                        FSchKidnapSu(schr, schSuSub);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 5, null);
                        }
                    }


                }
                else if (_crimeValue.TryGetValue(schr * 10 + 2, out var schSuFail))   //  --- FAILURE ---
                {
                    if (schSuFail == 1)             //  scandal
                    {
                        FSchScanFa(schr, schSuFail);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 40, str.EncyclopediaLinkWithName.ToString());
                        }
                    }
                    else if (schSuFail == 2)        //  blackmail
                    {
                        FSchBlackFa(schr, schSuFail);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 60, str.EncyclopediaLinkWithName.ToString());
                        }
                    }
                    else if (schSuFail == 3)        //  murder
                    {
                        FSchMurdFa(schr, schSuFail);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 80, str.EncyclopediaLinkWithName.ToString());
                        }
                        // Murder and kidnap failures additionally set every living member of the
                        // victim's clan to -100 with the player and spread relation loss across
                        // the victim's faction.
                        SchemeFailConseRela(schVictim, -100, true);
                    }
                    else if (schSuFail == 4)        //  bribe
                    {
                        FSchBribeFa(schr, schSuFail);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 5, null);
                        }
                    }
                    else if (schSuFail == 5)        //  poison
                    {
                        FSchPoisFa(schr, schSuFail);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 60, str.EncyclopediaLinkWithName.ToString());
                        }
                    }
                    else if (schSuFail == 6)        //  kidnap
                    {
                        FSchKidnapFa(schr, schSuFail);
                        if (schVictim.Clan != null)
                        {
                            var str = schVictim.Clan;
                            ClanGrudgeChange(str.StringId, 80, str.EncyclopediaLinkWithName.ToString());
                        }
                        SchemeFailConseRela(schVictim, -100, true);
                    }
                }
                else if (_crimeValue.TryGetValue(schr * 10 + 3, out var schSuCancel) && schSuCancel != 4)  //  cancelled
                {
                    if (schVictim.Clan != null)
                    {
                        var str = schVictim.Clan;
                        ClanGrudgeChange(str.StringId, 1, null);
                    }
                    _crimeValue.Remove(schr * 10 + 3);
                    // The cancel value is moved from the pending key (e.g. 73) to the result key
                    // (e.g. 730); as with the handlers, Add needs that result key to be absent.
                    _crimeValue.Add(schr * 100 + 30, schSuCancel);
                }
                else if (_crimeValue.TryGetValue(schr * 10 + 3, out var schSuAwait) && schSuAwait == 4)  //  cancelled bribe
                {
                    _crimeValue.Remove(schr * 10 + 3);
                    _crimeValue.Add(schr * 100 + 30, schSuAwait);
                }
            }
            else
            {
                AbortScheme(schr);
            }
        }

        /// <summary>
        /// Scandal success: wipes the victim clan's influence and lowers loyalty in its towns.
        /// </summary>
        private void FSchScanSu(int schr, int sch)
        {
            // XP is only granted when an enforcer hero is stored; the player's XP is tied to that
            // same check, so without an enforcer the player gets none either.
            if (_stringHeroDico.TryGetValue("enforcer", out var schEnforcer))
            {
                schEnforcer.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 1000));
                schEnforcer.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 1000));
                MainHero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 500));
                MainHero.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 500));
            }
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.Clan != null && !schVictim.Clan.IsEliminated)
            {
                ContractComplete(schVictim.Clan, 1);
                // Subtracting the current value from itself sets influence to exactly zero
                // regardless of how large it was.
                schVictim.Clan.Influence -= schVictim.Clan.Influence;
                _crimeValue.Add(schr * 100 + 10, sch);
                if (schVictim.Clan.Fiefs != null)
                {
                    // Only towns are hit; castles in the clan's fiefs keep their loyalty.
                    foreach (var fiefFou in schVictim.Clan.Fiefs.Where(s => s.IsTown))
                    {
                        fiefFou.Loyalty -= 10;
                    }
                }
            }
            else
            {
                // A missing, clanless or eliminated victim records the attempt as not applied
                // rather than as a success.
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            // The pending success key is always removed, whichever result key was written, so
            // FSchMain will not resolve the same outcome twice.
            _crimeValue.Remove(schr * 10 + 1);
        }
        /// <summary>
        /// Scandal failure: standard failure penalties with a -20 relation change and 50 crime.
        /// </summary>
        private void FSchScanFa(int schr, int sch)
        {
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.MapFaction != null)
            {
                SchemeFailConse(schVictim, -20, 50.0f);
                _crimeValue.Add(schr * 100 + 20, sch);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 2);
        }
        /// <summary>
        /// Blackmail success: moves a tenth of the victim clan's gold to the player and takes a
        /// further share away with no receiving hero.
        /// </summary>
        private void FSchBlackSu(int schr, int sch)
        {
            if (_stringHeroDico.TryGetValue("enforcer", out var schEnforcer))
            {
                schEnforcer.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(500, 1000));
                schEnforcer.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(500, 1000));
                MainHero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 500));
                MainHero.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 500));
            }
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.IsAlive && schVictim.Clan != null)
            {
                // Integer division, e.g. clan gold 10,000 gives 1,000 to the player.
                var schGainFou = schVictim.Clan.Gold / 10;
                GiveGoldAction.ApplyBetweenCharacters(schVictim, MainHero, schGainFou);
                // This share is computed after the first transfer, from the clan gold as it reads
                // at that moment.
                var schGainOxy = schVictim.Clan.Gold / 2;
                GiveGoldAction.ApplyBetweenCharacters(schVictim, null, schGainOxy, true);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSchRm09}Blackmailed {GAIN}{GOLD_ICON} from {VICTIM}.").SetTextVariable("GAIN", schGainFou.ToString()).SetTextVariable("VICTIM", schVictim.Name.ToString()).ToString()));
                ContractComplete(schVictim.Clan, 1);
                // Unlike the other success handlers, the recorded value is the gold taken away,
                // not the scheme type.
                _crimeValue.Add(schr * 100 + 10, schGainOxy);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 1);
        }
        private void FSchBlackFa(int schr, int sch)
        {
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.MapFaction != null)
            {
                SchemeFailConse(schVictim, -30, 50.0f);
                _crimeValue.Add(schr * 100 + 20, sch);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 2);
        }
        /// <summary>
        /// Murder success: kills the victim only if the game allows a murder death for that hero.
        /// </summary>
        private void FSchMurdSu(int schr, int sch)
        {
            if (_stringHeroDico.TryGetValue("enforcer", out var schEnforcer))
            {
                schEnforcer.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(500, 2000));
                schEnforcer.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(500, 2000));
                MainHero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 500));
                MainHero.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 500));
            }
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.CanDie(KillCharacterActionDetail.Murdered))
            {
                // Payment is settled before the kill, so ContractComplete still sees the victim's
                // clan as it was.
                ContractComplete(schVictim.Clan, 0);
                ApplyByMurder(schVictim, null, true);
                _crimeValue.Add(schr * 100 + 10, sch);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 1);
        }
        private void FSchMurdFa(int schr, int sch)
        {
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.MapFaction != null)
            {
                // Murder failure carries the heaviest direct penalty here: -60 relation and 70
                // crime.
                SchemeFailConse(schVictim, -60, 70f);
                _crimeValue.Add(schr * 100 + 20, sch);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 2);
        }
        /// <summary>
        /// Kidnap success: only applies when the victim's faction is at war with the player's
        /// faction; otherwise it is recorded as not applied.
        /// </summary>
        private void FSchKidnapSu(int schr, int sch)
        {
            if (_stringHeroDico.TryGetValue("enforcer", out var schEnforcer))
            {
                schEnforcer.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(500, 2000));
                schEnforcer.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(500, 2000));
                MainHero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 500));
                MainHero.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 500));
            }
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.MapFaction != null && schVictim.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction))
            {   //   target's faction is at war with yours

                // The player is always the capturer, so the prisoner goes into the player's own
                // party.
                Hero schKapper = MainHero;
                if (KidnappingRoutine(schKapper, schVictim, schr, sch))
                {
                    // Even a successful kidnap applies failure-style consequences (-10 relation,
                    // 20 crime) and a 40 grudge, on top of the 5 grudge FSchMain adds afterwards.
                    SchemeFailConse(schVictim, -10, 20f);
                    if (schVictim.Clan != null)
                    {
                        var str = schVictim.Clan;
                        ClanGrudgeChange(str.StringId, 40, null);
                    }
                    _crimeValue.Add(schr * 100 + 10, sch);
                }
                else
                {
                    _crimeValue.Add(schr * 100 + 30, sch);
                }
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 1);
        }
        private void FSchKidnapFa(int schr, int sch)
        {
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.MapFaction != null)
            {
                SchemeFailConse(schVictim, -30, 50.0f);
                _crimeValue.Add(schr * 100 + 20, sch);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 2);
        }
        /// <summary>
        /// Returns true only when every check passes and the victim has been taken prisoner;
        /// failCondition starts true and any failed check sets it false.
        /// </summary>
        public static bool KidnappingRoutine(Hero capturer, Hero victimHero, int schr, int sch)
        {
            bool failCondition = true;
            // The capturer must be active, in a party and free, since the prisoner is handed to
            // that party at the end.
            if (capturer.IsActive && capturer.PartyBelongedTo != null && !capturer.IsPrisoner)
            { }
            else
            {
                failCondition = false;
            }
            // The player's own character can never be kidnapped.
            if (victimHero.IsActive && !victimHero.IsHumanPlayerCharacter)
            { }
            else
            {
                failCondition = false;
            }
            // Dereferences the victim's MapFaction without a null check, so callers must ensure it
            // is set, as FSchKidnapSu does.
            if (victimHero.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction))
            { }
            else
            {
                failCondition = false;
            }
            if (victimHero.PartyBelongedTo != null)
            {
                // A victim whose party is in a battle or other map event cannot be taken.
                if (victimHero.PartyBelongedTo.MapEvent != null)
                {
                    failCondition = false;
                }
                else
                {
                    // The victim is pulled out of their party only once all earlier checks have
                    // passed, so a failed attempt leaves the party untouched.
                    if (failCondition)
                    {
                        // A party led by the victim is destroyed outright; otherwise only the
                        // victim is removed from its roster.
                        if (victimHero.PartyBelongedTo.LeaderHero == victimHero)
                        {
                            DestroyPartyAction.Apply(null, victimHero.PartyBelongedTo);
                        }
                        else
                        {
                            victimHero.PartyBelongedTo.MemberRoster.RemoveTroop(victimHero.CharacterObject);
                        }
                    }
                }
            }
            if (failCondition)
            {
                // A victim already held by someone else is freed first, so the capture does not
                // conflict with an existing captivity.
                if (victimHero.IsPrisoner)
                {
                    EndCaptivityAction.ApplyByEscape(victimHero, null);
                }
                if (victimHero.CurrentSettlement != null)
                {
                    LeaveSettlementAction.ApplyForCharacterOnly(victimHero);
                }
                if (capturer.IsHumanPlayerCharacter)
                {
                    victimHero.SetHasMet();
                }
                TakePrisonerAction.Apply(capturer.PartyBelongedTo.Party, victimHero);
            }
            return failCondition;
        }
        /// <summary>
        /// Bribe success: opens an inquiry asking the player to pay the victim's price, and records
        /// the result only when the player answers.
        /// </summary>
        private void FSchBribeSu(int schr, int sch)
        {
            if (_stringHeroDico.TryGetValue("enforcer", out var schEnforcer))
            {
                schEnforcer.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 500));
                schEnforcer.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 500));
                MainHero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 500));
                MainHero.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 500));
            }
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.IsAlive && schVictim.Clan != null)
            {
                int gold = schVictim.Clan.Gold;
                // Poorer clans ask more: under 15,000 gold adds 25,000, under 30,000 adds 15,000,
                // else nothing.
                int schFouMora = gold < 15000 ? 25000 : gold < 30000 ? 15000 : 0;
                // Exactly 30,000 gold matches neither tier, so only the base and trait amounts
                // apply.
                int schFouCupi = gold > 30000 ? 20000 : 0;
                int schFouFique = schVictim.GetTraitLevel(Generosity) < 0 ? 10000 : 0;
                // e.g. gold 20,000 and negative Generosity: 15,000 + 0 + 10,000 + 10,000 = 35,000;
                // gold 40,000 and Generosity 0: 0 + 20,000 + 0 + 10,000 = 30,000.
                int schamount = schFouMora + schFouCupi + schFouFique + 10000;
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoGaTr10}Only money matters").ToString(), new TextObject("{=FoSchRm10}{VICTIM} accepted the bribe proposal and is requesting {AMOUNT} denars.").SetTextVariable("VICTIM", schVictim.Name.ToString()).SetTextVariable("AMOUNT", schamount.ToString()).ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom30}What a...").ToString(), delegate
                {

                    // The callbacks run later, when the player clicks, after the pending key below
                    // has already been removed; until then neither a pending nor a result entry
                    // exists.
                    if (MainHero.Gold < schamount)
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money.").ToString(), new TextObject("{=FoCom70}You don't have enough denars to finish the deal!").ToString(), true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "", null, null), false, false);
                        ApplyPlayerRelation(schVictim, -2, true, true);
                        // schamount is captured by the lambdas, so zeroing it makes the recorded
                        // value 0 for an unpaid bribe.
                        schamount = 0;
                        _crimeValue.Add(schr * 100 + 10, schamount);
                    }
                    else
                    {
                        GiveGoldAction.ApplyBetweenCharacters(MainHero, schVictim, schamount);
                        var schBaseDelta = 15;
                        var schCha = MainHero.GetSkillValue(DefaultSkills.Charm);
                        // Relation gain shrinks with Charm: Charm 0 gives 15, Charm 100 gives
                        // floor(15 / 1.5) = 10, Charm 300 gives floor(15 / 2.5) = 6.
                        var schRelation = Convert.ToInt32(Math.Floor(schBaseDelta / (1.0 + schCha * .005)));
                        ApplyPlayerRelation(schVictim, schRelation, true, true);
                        _crimeValue.Add(schr * 100 + 10, schamount);
                    }
                }, delegate
                {
                    // Declining the payment costs the same -2 relation as being unable to pay.
                    ApplyPlayerRelation(schVictim, -2, true, true);
                    schamount = 0;
                    _crimeValue.Add(schr * 100 + 10, schamount);
                }), true);

            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 1);
        }
        /// <summary>
        /// Bribe failure only costs 3 relation with the victim; no crime or kingdom penalties
        /// apply.
        /// </summary>
        private void FSchBribeFa(int schr, int sch)
        {
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.IsAlive)
            {
                ApplyPlayerRelation(schVictim, -3);
                _crimeValue.Add(schr * 100 + 20, sch);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 2);
        }
        /// <summary>
        /// Poison success: requires a living victim who leads a party, then wounds troops and
        /// spoils food in every party they lead.
        /// </summary>
        private void FSchPoisSu(int schr, int sch)
        {
            if (_stringHeroDico.TryGetValue("enforcer", out var schEnforcer))
            {
                schEnforcer.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 500));
                schEnforcer.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 500));
                MainHero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(250, 500));
                MainHero.AddSkillXp(DefaultSkills.Tactics, MBRandom.RandomInt(250, 500));
            }
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.IsAlive && schVictim.IsPartyLeader)
            {
                foreach (var schPPar in MobileParty.All.Where(x => x.LeaderHero != null && x.LeaderHero == schVictim))
                {
                    try
                    {
                        // Half of the healthy troops are wounded, rounded down; any exception from
                        // the roster is swallowed so the food step still runs.
                        schPPar.MemberRoster.WoundNumberOfTroopsRandomly(schPPar.MemberRoster.TotalHealthyCount / 2);
                    }
                    catch
                    {

                    }
                    foreach (ItemRosterElement schPNul in schPPar.ItemRoster)
                    {
                        if (schPNul.EquipmentElement.Item != null && !schPNul.EquipmentElement.IsQuestItem && schPNul.EquipmentElement.Item.IsFood)
                        {
                            // Each non-quest food stack loses half its amount rounded down, e.g. a
                            // stack of 5 loses 2 and keeps 3.
                            schPPar.ItemRoster.AddToCounts(schPNul.EquipmentElement, -(schPNul.Amount / 2));
                        }
                    }
                }
                _crimeValue.Add(schr * 100 + 10, sch);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 1);
        }
        private void FSchPoisFa(int schr, int sch)
        {
            string schVictim7 = schr == 7 ? "victim7" : "victim8";
            if (_stringHeroDico.TryGetValue(schVictim7, out var schVictim) && schVictim.MapFaction != null)
            {
                SchemeFailConse(schVictim, -30, 50.0f);
                _crimeValue.Add(schr * 100 + 20, sch);
            }
            else
            {
                _crimeValue.Add(schr * 100 + 30, sch);
            }
            _crimeValue.Remove(schr * 10 + 2);
        }
        /// <summary>
        /// Applies the shared failure penalties; relpenalty is a relation change with the victim
        /// and crime is added to the victim's faction.
        /// </summary>
        private void SchemeFailConse(Hero victim, int relpenalty, float crime)
        {
            // Scheming against your own faction is treason: a ruler pays influence, anyone else is
            // expelled.
            if (victim.MapFaction == MainHero.MapFaction)
            {
                if (victim.MapFaction.Leader == MainHero)
                {
                    float influence = MainHero.Clan.Influence;
                    // Costs half the clan's influence, capped at 5,000, e.g. 3,000 influence costs
                    // 1,500, 20,000 costs 5,000.
                    float influenceCost = Math.Min(influence / 2f, 5000f);
                    MainHero.Clan.Influence -= influenceCost;
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov90xx37}Your scheme was discovered! You had to use part of your influence to limit the consequences of your treason against your fellow kingdom members.").SetTextVariable("VICTIM", victim.Clan.Name.ToString()).ToString(), Colors.Red));
                }
                else
                { 
                    // Mercenary contracts and full vassalage need different leave actions.
                    if (Clan.PlayerClan.IsUnderMercenaryService)
                    {
                        ChangeKingdomAction.ApplyByLeaveKingdomAsMercenary(Clan.PlayerClan, true);
                    }
                    else
                    {
                        ChangeKingdomAction.ApplyByLeaveKingdom(Clan.PlayerClan, true);
                    }

                    // A positive relation with the faction leader is first reset to 0, so the -10
                    // always lands on a neutral or worse footing.
                    if (victim.MapFaction.Leader.GetRelationWithPlayer() > 0f)
                    {
                        CharacterRelationManager.SetHeroRelation(victim.MapFaction.Leader, MainHero, 0);
                    }
                    ApplyPlayerRelation(victim.MapFaction.Leader, -10);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov90xx38}Your clan has been banished for betraying the clan of {VICTIM}!").SetTextVariable("VICTIM", victim.Clan.Name.ToString()).ToString(), Colors.Red));
                }
            }
            else 
            {
                // Outside your own faction the penalty is routed through the service handler with
                // twice the crime value.
                ActionFAilConseUnderService(victim.Clan, crime * 2f);
            }
            // Crime is applied to the victim's faction in every case, including after the player's
            // clan has left it.
            ChangeCrimeRatingAction.Apply(victim.MapFaction, crime, true);
            // Same reset as above: any goodwill with the victim is erased before relpenalty is
            // applied.
            if (victim.GetRelationWithPlayer() > 0f)
            {
                CharacterRelationManager.SetHeroRelation(victim, MainHero, 0);
            }
            ApplyPlayerRelation(victim, relpenalty, true, true);
        }
        /// <summary>
        /// Spreads relation loss after a severe scheme; setRelation is an absolute value, not a
        /// change, for the victim's clan members.
        /// </summary>
        public static void SchemeFailConseRela(Hero heroVictim, int setRelation, bool isMurder)
        {
            // Only counts as executing a lord when the victim actually died and was not
            // dishonourable.
            if (heroVictim.IsDead && heroVictim.GetTraitLevel(Honor) >= 0)
            {
                TraitLevelingHelper.OnLordExecuted();
            }
            if (heroVictim.Clan != null)
            {
                foreach (Hero heroFou in (List<Hero>)heroVictim.Clan.Heroes)
                {
                    if (heroFou != null && heroFou.IsAlive)
                    {
                        // Every living member of the victim's clan is set to exactly setRelation
                        // with the player, overwriting any previous value.
                        CharacterRelationManager.SetHeroRelation(heroFou, Hero.MainHero, setRelation);
                    }
                }
            }
            if (heroVictim.MapFaction != null)
            {
                foreach (Clan clanFou in Clan.NonBanditFactions.Where(x => x.MapFaction == heroVictim.MapFaction))
                {
                    // Skips eliminated, bandit and mercenary clans and the player's own clan.
                    if (!clanFou.IsEliminated && !clanFou.IsBanditFaction && clanFou != Clan.PlayerClan && !clanFou.IsClanTypeMercenary)
                    {
                        int factionVal;
                        bool showquest;
                        // The relation change comes from the game's execution model, the same one
                        // used for executing a hero.
                        factionVal = Campaign.Current.Models.ExecutionRelationModel.GetRelationChangeForExecutingHero(heroVictim, clanFou.Leader, out showquest);
                        if (!isMurder)
                        {
                            // Non-murder cases halve the change with integer division, which
                            // truncates toward zero, e.g. -15 becomes -7; the calls in this file
                            // pass true, so no halving happens there.
                            factionVal /= 2;
                        }
                        if (factionVal != 0)
                        {
                            ApplyPlayerRelation(clanFou.Leader, factionVal, showquest, true);
                            // The grudge moves opposite to the relation, so a relation loss of 10
                            // adds 10 grudge for that clan.
                            ClanGrudgeChange(clanFou.StringId, -factionVal, clanFou.EncyclopediaLinkWithName.ToString());
                        }
                    }
                }
                // A fixed 70 crime is added to the victim's faction once, after all clans are
                // processed.
                ChangeCrimeRatingAction.Apply(heroVictim.MapFaction, 70f);
            }
        }

    }
}
