/*
 * Builds the read-only text and flags that CriminalVM's view binds to. Every getter recomputes its
 * value on each read from static state on FourberieBehavior: the selected kingdom _kingval, two
 * clan slots _clanval and _clanval2, the integer table _crimeValue, the partnership and territory
 * lists, and the base _crimebase with its party _crimebprty. Kingdom and clan rows fall back to
 * their icon and label alone when nothing is selected. Income rows wrap FourberieBehavior's income
 * and cost helpers into signed strings, and CrimeEntProfitStr nets them. The getters assign no
 * fields and do not depend on each other, so they can be read in any order.
 */
using Helpers;
using SandBox.View.Map;
using System;
using System.Linq;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.InputSystem;
using TaleWorlds.ScreenSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Actions;
using SandBox;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using static TaleWorlds.CampaignSystem.Actions.ChangeCrimeRatingAction;
using SandBox.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Overlay;
using static TaleWorlds.ObjectSystem.MBObjectManager;
using TaleWorlds.CampaignSystem.CharacterCreationContent;
using TaleWorlds.CampaignSystem.Encyclopedia;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Party;
using FaceGen = TaleWorlds.Core.FaceGen;
using TaleWorlds.DotNet;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameMenus;
using SandBox.View;
using System.Reflection.Emit;
using Fourberie;
using SandBox.Objects.Usables;
using static TaleWorlds.Core.ImageIdentifier;
using MathF = TaleWorlds.Library.MathF; 

namespace Fourberie {
    public partial class CriminalVM : ViewModel
    {

        /// <summary>
        /// Each kingdom row first checks FourberieBehavior._kingval for null. When it is null, the
        /// row returns only its icon markup and label with no number, so the panel shows an empty
        /// template instead of dereferencing a missing kingdom. The img tags are inline icon markup
        /// read by the bound text widget.
        /// </summary>
        [DataSourceProperty]
        public string KingArmiesStr
        {
            get
            {
                // A TextObject whose text starts with a {=id} prefix is resolved through the
                // localization tables when converted to a string, so this label comes out in the
                // player's language. It is rebuilt on every read.
                string ArmiesStr = (new TextObject("{=FoSchRm97}Armies: ")).ToString();
                if (FourberieBehavior._kingval != null)
                {
                    // Appends the current size of the kingdom's Armies collection, so a kingdom
                    // fielding two armies reads "Armies: 2".
                    return (@"<img src=""General\Icons\Army"" extend=""8""> " + ArmiesStr + FourberieBehavior._kingval.Armies.Count);
                }
                else
                {
                    return (@"<img src=""General\Icons\Army"" extend=""8""> " + ArmiesStr);
                }
            }
        }

        [DataSourceProperty]
        public string KingRulerStr
        {
            get
            {
                string headerIco = "<img src=\"SPGeneral\\SPScoreboard\\leader_crown_icon\" extend=\"8\">";
                if (FourberieBehavior._kingval != null)
                {
                    // Builds the leader's encyclopedia link followed by the leader's clan link in
                    // parentheses. Leader and Leader.Clan are dereferenced without checks, so any
                    // kingdom reaching this line needs a leader who belongs to a clan.
                    return (headerIco + " " + FourberieBehavior._kingval.Leader.EncyclopediaLinkWithName + " (" + FourberieBehavior._kingval.Leader.Clan.EncyclopediaLinkWithName + ")");
                }
                else
                {
                    return (headerIco);
                }
            }
        }

        [DataSourceProperty]
        public string KingFiefsStr
        {
            get
            {
                string CastlesStr = (new TextObject("{=FoSchRm98}Castles: ")).ToString();
                string TownsStr = (new TextObject("{=FoSchRm99}Towns: ")).ToString();
                Kingdom kingdom = FourberieBehavior._kingval;

                if (kingdom != null)
                {
                    // Fiefs is enumerated twice, once for each predicate. A kingdom holding 3
                    // castles and 5 towns reads "Castles: 3     Towns: 5", and a fief matching
                    // neither predicate is left out of both counts.
                    return (@"<img src=""General\Icons\Walls"" extend=""8""> " + CastlesStr + kingdom.Fiefs.Count(s => s.IsCastle) + "     " + TownsStr + kingdom.Fiefs.Count(s => s.IsTown));
                }
                else
                {
                    return (@"<img src=""General\Icons\Walls"" extend=""8""> " + CastlesStr + "      " + TownsStr);
                }
            }
        }

        [DataSourceProperty]
        public string KingStrCrimeStr
        {
            get
            {
                string crimeAndPunishment = "<img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_crime\" extend=\"8\">";
                string ClansStr = (new TextObject("{=FoSchRm100}Clans: ")).ToString();
                Kingdom kingdom = FourberieBehavior._kingval;

                if (kingdom != null)
                {
                    // TotalStrength and MainHeroCrimeRating are floats, and the int casts truncate
                    // toward zero, so a strength of 1234.9 shows as 1234. The crime figure is the
                    // main hero's rating with this kingdom, placed after the crime icon.
                    return (@"<img src=""General\Icons\Level@2x"" extend=""8""> " + "Str: " + (int)kingdom.TotalStrength + "  " + ClansStr + kingdom.Clans.Count + "  " + crimeAndPunishment + (int)kingdom.MainHeroCrimeRating);
                }
                else
                {
                    return (@"<img src=""General\Icons\Level@2x"" extend=""8""> " + "Str:      " + ClansStr + "    " + crimeAndPunishment);
                }
            }
        }

        [DataSourceProperty]
        public string KingNetStr
        {
            get
            {
                Kingdom kingdom = FourberieBehavior._kingval;

                if (kingdom != null)
                {
                    // Wraps SchemeNet's result as "+N%" whatever that value is, so 12 reads
                    // "+12%". With no kingdom selected the row is blank rather than showing a bare
                    // label.
                    return ("+" + FourberieBehavior.SchemeNet(kingdom) + "%");
                }
                else
                {
                    return ("");
                }
            }
        }

        /// <summary>
        /// Clan rows come in pairs. Names without a 2 read the first slot, _clanval, and names with
        /// a 2 read the second slot, _clanval2. Each pair formats its slot the same way, so the two
        /// selections produce matching rows.
        /// </summary>
        [DataSourceProperty]
        public string ClanNameStr
        {
            get
            {
                Clan clan = FourberieBehavior._clanval;

                if (clan != null)
                {
                    return (clan.Name).ToString();
                }
                else
                {
                    // Both name rows show this same localized prompt while their slot is empty.
                    return (new TextObject("{=FoSchRm101}Select a clan")).ToString();
                }
            }
        }

        [DataSourceProperty]
        public string ClanName2Str
        {
            get
            {
                Clan clan = FourberieBehavior._clanval2;

                if (clan != null)
                {
                    return (clan.Name).ToString();
                }
                else
                {
                    return (new TextObject("{=FoSchRm101}Select a clan")).ToString();
                }
            }
        }

        [DataSourceProperty]
        public string ClanleadStr
        {
            get
            {
                string clan_head = "<img src=\"General\\Mission\\hero_icon\" extend=\"8\">";
                Clan clan = FourberieBehavior._clanval;

                if (clan != null)
                {
                    // clan.Leader is dereferenced without a check, so a selected clan needs a
                    // leader for this row to build.
                    return clan_head + " " + clan.Leader.EncyclopediaLinkWithName;
                }
                else
                {
                    return clan_head;
                }
            }
        }

        [DataSourceProperty]
        public string Clanlead2Str
        {
            get
            {
                string clan_head = "<img src=\"General\\Mission\\hero_icon\" extend=\"8\">";
                Clan clan = FourberieBehavior._clanval2;

                if (clan != null)
                {
                    return clan_head + " " + clan.Leader.EncyclopediaLinkWithName;
                }
                else
                {
                    return clan_head;
                }
            }
        }

        [DataSourceProperty]
        public string ClanPartiesStr
        {
            get
            {
                Clan clan = FourberieBehavior._clanval;
                string Strparties = (new TextObject("{=FoSchRm96}War parties: ")).ToString();

                if (clan != null)
                {
                    // Shows the number of war party components the clan owns, next to the
                    // tournament icon.
                    return (@"<img src=""General\Icons\icon_tournament_square"" extend=""6""> " + Strparties + clan.WarPartyComponents.Count);
                }
                else
                {
                    return (@"<img src=""General\Icons\icon_tournament_square"" extend=""6""> " + Strparties);
                }
            }
        }

        [DataSourceProperty]
        public string ClanParties2Str
        {
            get
            {
                Clan clan = FourberieBehavior._clanval2;
                string Strparties = (new TextObject("{=FoSchRm96}War parties: ")).ToString();

                if (clan != null)
                {
                    return (@"<img src=""General\Icons\icon_tournament_square"" extend=""6""> " + Strparties + clan.WarPartyComponents.Count);
                }
                else
                {
                    return (@"<img src=""General\Icons\icon_tournament_square"" extend=""6""> " + Strparties);
                }
            }
        }

        [DataSourceProperty]
        public string ClanInfoStr
        {
            get
            {
                Clan clan = FourberieBehavior._clanval;

                if (clan != null)
                {
                    // Influence is a float truncated by the cast, so 152.8 shows as 152, while
                    // Gold is appended as stored. Four spaces and the coin icon separate the two
                    // values.
                    return (@"<img src=""General\Icons\Influence@2x"" extend=""8""> " + (int)clan.Influence + @"    <img src=""General\Icons\Coin@2x"" extend=""8""> " + clan.Gold);
                }
                else
                {
                    return (@"<img src=""General\Icons\Influence@2x"" extend=""8"">    <img src=""General\Icons\Coin@2x"" extend=""8"">");
                }
            }
        }

        [DataSourceProperty]
        public string Clan2InfoStr
        {
            get
            {
                Clan clan = FourberieBehavior._clanval2;

                if (clan != null)
                {
                    return (@"<img src=""General\Icons\Influence@2x"" extend=""8""> " + (int)clan.Influence + @"    <img src=""General\Icons\Coin@2x"" extend=""8""> " + clan.Gold);
                }
                else
                {
                    return (@"<img src=""General\Icons\Influence@2x"" extend=""8"">    <img src=""General\Icons\Coin@2x"" extend=""8"">");
                }
            }
        }

        [DataSourceProperty]
        public string ClanInfo2Str
        {
            get
            {
                Clan clan = FourberieBehavior._clanval;
                string CastlesStr = (new TextObject("{=FoSchRm98}Castles: ")).ToString();
                string TownsStr = (new TextObject("{=FoSchRm99}Towns: ")).ToString();

                if (clan != null)
                {
                    // Counts the selected clan's castles and towns the same way the kingdom fief
                    // row does, but from this clan's own Fiefs.
                    return (@"<img src=""General\Icons\Walls"" extend=""8""> " + CastlesStr + clan.Fiefs.Count(s => s.IsCastle) + "     " + TownsStr + clan.Fiefs.Count(s => s.IsTown));
                }
                else
                {
                    return (@"<img src=""General\Icons\Walls"" extend=""8""> " + CastlesStr + "     " + TownsStr);
                }
            }
        }

        [DataSourceProperty]
        public string Clan2Info2Str
        {
            get
            {
                Clan clan = FourberieBehavior._clanval2;
                string CastlesStr = (new TextObject("{=FoSchRm98}Castles: ")).ToString();
                string TownsStr = (new TextObject("{=FoSchRm99}Towns: ")).ToString();

                if (clan != null)
                {
                    return (@"<img src=""General\Icons\Walls"" extend=""8""> " + CastlesStr + clan.Fiefs.Count(s => s.IsCastle) + "     " + TownsStr + clan.Fiefs.Count(s => s.IsTown));
                }
                else
                {
                    return (@"<img src=""General\Icons\Walls"" extend=""8""> " + CastlesStr + "     " + TownsStr);
                }
            }
        }

        [DataSourceProperty]
        public string ClanInfo3Str
        {
            get
            {
                Clan clan = FourberieBehavior._clanval;
                string MembersStr = (new TextObject("{=FoSchRm102}Members: ")).ToString();

                if (clan != null)
                {
                    // Members counts only heroes who are alive and not children. A clan listing 6
                    // heroes, one dead and one child, reads "Members: 4". Strength is truncated
                    // the same way as in the kingdom row.
                    return (@"<img src=""General\Icons\Level@2x"" extend=""8""> " + "Str: " + (int)clan.TotalStrength + "     " + MembersStr + clan.Heroes.Count(s => s.IsAlive && !s.IsChild));
                }
                else
                {
                    return (@"<img src=""General\Icons\Level@2x"" extend=""8""> " + "Str:      " + MembersStr);
                }
            }
        }

        [DataSourceProperty]
        public string Clan2Info3Str
        {
            get
            {
                Clan clan = FourberieBehavior._clanval2;
                string MembersStr = (new TextObject("{=FoSchRm102}Members: ")).ToString();

                if (clan != null)
                {
                    return (@"<img src=""General\Icons\Level@2x"" extend=""8""> " + "Str: " + (int)clan.TotalStrength + "     " + MembersStr + clan.Heroes.Count(s => s.IsAlive && !s.IsChild));
                }
                else
                {
                    return (@"<img src=""General\Icons\Level@2x"" extend=""8""> " + "Str:      " + MembersStr);
                }
            }
        }

        [DataSourceProperty]
        public string CorruptStr
        {
            // Maps the value stored under key 5 to a label: 1 gives Moderate, 2 gives Low and 3
            // gives the "Pay nothing" text. Any other value, or a missing key, falls through to
            // High.
            get
            {
                string CorruptStr;
                string High = (new TextObject("{=FoSchRm103}High")).ToString();
                string Moderate = (new TextObject("{=FoSchRm104}Moderate")).ToString();
                string Low = (new TextObject("{=FoSchRm105}Low")).ToString();
                int CorrupMitig;

                if (FourberieBehavior._crimeValue.TryGetValue(5, out CorrupMitig))
                {
                    if (CorrupMitig == 1)
                    {
                        CorruptStr = Moderate;
                    }
                    else if (CorrupMitig == 2)
                    {
                        CorruptStr = Low;
                    }
                    else if (CorrupMitig == 3)
                    {
                        CorruptStr = (new TextObject("{=FoCrimEnt93}Pay nothing")).ToString();
                    }
                    else
                    {
                        CorruptStr = High;
                    }
                }
                else
                {
                    CorruptStr = High;
                }

                return CorruptStr;
            }
        }

        [DataSourceProperty]
        public string TotalOwnAreasStr
        {
            get
            {
                // Counts the alleys owned by the main hero. This row reads only the hero and no
                // FourberieBehavior state.
                return (Hero.MainHero.OwnedAlleys.Count).ToString();
            }
        }

        [DataSourceProperty]
        public string TotalPartnershipStr
        {
            get
            {
                // For each string id, Settlement.FindFirst scans the settlements for a matching
                // StringId and passes the result to GangRelaCheck; that result is null if no
                // settlement matches. Only ids that pass the check are counted, and every read
                // repeats one settlement scan per id.
                return (FourberieBehavior._partnershipList.Count(s => FourberieBehavior.GangRelaCheck(Settlement.FindFirst(x => x.StringId == s)))).ToString();
            }
        }

        [DataSourceProperty]
        public string TotPartnerIncStr
        {
            get
            {
                string indicS = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";

                // Prefixes PartnerIncome's value with the coin icon.
                return (indicS + (FourberieBehavior.PartnerIncome())).ToString();
            }
        }

        [DataSourceProperty]
        public string TotalTributeStr
        {
            get
            {
                // Counts every entry in _territoryList with no filter, unlike the partnership
                // count, which filters through GangRelaCheck.
                return (FourberieBehavior._territoryList.Count()).ToString();
            }
        }

        [DataSourceProperty]
        public string TotalTownNetStr
        {
            get
            {
                int totalT1 = FourberieBehavior._territoryList.Count();
                // Uses the same filtered count as TotalPartnershipStr. For example, 3 territories
                // plus 2 of 4 partnerships passing GangRelaCheck gives "5".
                int totalT2 = FourberieBehavior._partnershipList.Count(s => FourberieBehavior.GangRelaCheck(Settlement.FindFirst(x => x.StringId == s)));

                return ((totalT1 + totalT2).ToString());
            }
        }

        [DataSourceProperty]
        public string TotTribIncStr
        {
            get
            {
                string indicS = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";

                return (indicS + (FourberieBehavior.TributeIncome()).ToString());
            }
        }

        [DataSourceProperty]
        public string SmugIncomePtnStr
        {
            get
            {
                int SmugI = 0;
                int NS;

                // Smuggling income is counted only when PaymasterCond holds and key 11 is present;
                // the value stored under key 11 is ignored. Otherwise the row reads "+  0".
                if (FourberieBehavior.PaymasterCond() && FourberieBehavior._crimeValue.TryGetValue(11, out NS))
                {
                    SmugI = SmugI + FourberieBehavior.Smugincome();
                }

                return ("+  " + SmugI).ToString();
            }
        }

        [DataSourceProperty]
        public string TotalTownsIncStr
        {
            get
            {
                string indicS = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";
                int partnerinc = FourberieBehavior.PartnerIncome();
                int tributeinc = FourberieBehavior.TributeIncome();

                // Adds the two figures that TotPartnerIncStr and TotTribIncStr show separately.
                return (indicS + (partnerinc + tributeinc).ToString());
            }
        }

        [DataSourceProperty]
        public string InvestImpStr
        {
            get
            {
                int investLevStr;
                // The bool that TryGetValue returns is ignored here. A missing key therefore
                // leaves whatever the lookup writes on failure, which is 0 for a standard
                // Dictionary, and that makes the cost 0.
                FourberieBehavior._crimeValue.TryGetValue(61, out investLevStr);
                int investImpact = FourberieBehavior.InvImpact();

                // The displayed cost is the level times InvImpact, so level 2 with an impact of 15
                // reads "-  30". CrimeEntProfitStr subtracts this same product.
                return ("-  " + (investLevStr * investImpact)).ToString();
            }
        }

        [DataSourceProperty]
        public string Invest2ImpStr
        {
            get
            {
                int investLevStr;
                FourberieBehavior._crimeValue.TryGetValue(61, out investLevStr);

                // Shows the raw level from key 61, without the InvImpact factor.
                return ("+ " + investLevStr).ToString();
            }
        }

        [DataSourceProperty]
        public string CorruptImpStr
        {
            get
            {
                // Shows CorrupImpact as a deduction. CrimeEntProfitStr subtracts the same value.
                return ("-  " + FourberieBehavior.CorrupImpact()).ToString();
            }
        }

        [DataSourceProperty]
        public string CapaoverFeeStr
        {
            get
            {
                // Shows CapaoverFee as a deduction. CrimeEntProfitStr subtracts this value as
                // well.
                return ("-  " + FourberieBehavior.CapaoverFee()).ToString();
            }
        }

        [DataSourceProperty]
        public string GamblingIncomeStr
        {
            get
            {
                // Bizincome receives the key triple 2, 21, 22 here and 3, 31, 32 for the house
                // row. Keys 21/22 and 31/32 are the same ones that WorkersStr/ComfortStr and
                // ServantsStr/Comfort2Str display.
                int gambInc = FourberieBehavior.Bizincome(2, 21, 22);

                return ("+  " + gambInc).ToString();
            }
        }

        [DataSourceProperty]
        public string HouseIncomeStr
        {
            get
            {
                int houseInc = FourberieBehavior.Bizincome(3, 31, 32);

                return ("+  " + houseInc).ToString();
            }
        }

        [DataSourceProperty]
        public string CrimeEntProfitStr
        {
            get
            {
                // Profit stays 0 unless PaymasterCond holds. Inside that branch, each income term
                // is counted only when its key (1, 2 or 3) is present, while all three deductions
                // are always taken.
                int profit = 0;

                if (FourberieBehavior.PaymasterCond())
                {
                    int SmugInc = 0;
                    int gambInc = 0;
                    int houseInc = 0;
                    int invImp;
                    int numC;

                    // numC only serves as the out target here; each check tests whether the key is
                    // present.
                    if (FourberieBehavior._crimeValue.TryGetValue(1, out numC))
                    {
                        SmugInc = FourberieBehavior.Smugincome();
                    }
                    if (FourberieBehavior._crimeValue.TryGetValue(2, out numC))
                    {
                        gambInc = FourberieBehavior.Bizincome(2, 21, 22);
                    }
                    if (FourberieBehavior._crimeValue.TryGetValue(3, out numC))
                    {
                        houseInc = FourberieBehavior.Bizincome(3, 31, 32);
                    }
                    FourberieBehavior._crimeValue.TryGetValue(61, out invImp);
                    int investIm = FourberieBehavior.InvImpact() * invImp;

                    // Worked example: smuggling 100, gambling 50, house 0, fee 20, corruption 30,
                    // and an investment impact of 10 at level 2 (20) give 150 - 70 = 80. A
                    // negative result is shown with its minus sign.
                    profit = SmugInc + gambInc + houseInc - FourberieBehavior.CapaoverFee() - FourberieBehavior.CorrupImpact() - investIm;
                }

                return (profit).ToString();
            }
        }

        public string BaseXPStr
        {
            get
            {
                int baseLevl;
                // Shows the value under key 6 as text, or the default the lookup writes when the
                // key is missing.
                FourberieBehavior._crimeValue.TryGetValue(6, out baseLevl);

                return (baseLevl).ToString();
            }
        }

        [DataSourceProperty]
        public string SmugglersStr
        {
            get
            {
                // Every partnership entry counts toward this requirement, not only those passing
                // GangRelaCheck. Two partnerships plus 3 territories require (2 + 3) × 3 = 15.
                int smugRequired = (FourberieBehavior._partnershipList.Count() + FourberieBehavior._territoryList.Count()) * 3;
                int numC;
                FourberieBehavior._crimeValue.TryGetValue(11, out numC);

                return (numC.ToString() + " / " + smugRequired);
            }
        }

        [DataSourceProperty]
        public string LogisticStr
        {
            get
            {
                int currentRMS;
                FourberieBehavior._crimeValue.TryGetValue(12, out currentRMS);

                // The denominator is a fixed 100 and does not depend on any stored value.
                return (currentRMS + " / 100");
            }
        }

        [DataSourceProperty]
        public string WorkersStr
        {
            get
            {
                int currworK;
                FourberieBehavior._crimeValue.TryGetValue(21, out currworK);
                int currcomf;
                FourberieBehavior._crimeValue.TryGetValue(22, out currcomf);
                // Integer division by 5 turns the comfort value into a worker cap, with a floor of
                // 1. Comfort 37 gives 7, and comfort 3 gives 0, which is raised to 1, so the cap
                // is never shown as zero.
                int comfWork = Math.Max((currcomf / 5), 1);

                return (currworK + " / " + comfWork);
            }
        }

        [DataSourceProperty]
        public string ComfortStr
        {
            get
            {
                int currcomf;
                FourberieBehavior._crimeValue.TryGetValue(22, out currcomf);

                return (currcomf + " / 100");
            }
        }

        [DataSourceProperty]
        public string ServantsStr
        {
            get
            {
                int currworK;
                FourberieBehavior._crimeValue.TryGetValue(31, out currworK);
                int currcomf;
                FourberieBehavior._crimeValue.TryGetValue(32, out currcomf);
                // Uses the same cap formula as WorkersStr, applied to keys 31 and 32.
                int comfWork = Math.Max((currcomf / 5), 1);

                return (currworK + " / " + comfWork);
            }
        }

        [DataSourceProperty]
        public string Comfort2Str
        {
            get
            {
                int currcomf;
                FourberieBehavior._crimeValue.TryGetValue(32, out currcomf);

                // This comfort row is shown against 200, while the row for key 22 uses 100.
                return (currcomf + " / 200");
            }
        }

        [DataSourceProperty]
        public string SinceDateStr
        {
            get
            {
                // String concatenation treats a null _crimebase as empty text, so without a base
                // the text reads " in  since " followed by FSinceBase's value.
                return (" in " + FourberieBehavior._crimebase + " since " + FourberieBehavior.FSinceBase());
            }
        }

        [DataSourceProperty]
        public string FrecruitAmStr
        {
            get
            {
                int currcomf;
                FourberieBehavior._crimeValue.TryGetValue(22, out currcomf);
                int currcomf2;
                FourberieBehavior._crimeValue.TryGetValue(32, out currcomf2);
                // The two comfort values are added before the single integer division. Comforts of
                // 40 and 50 allow 50 + 90 / 3 = 80 recruits, compared against the total head count
                // in the base party's roster.
                int recruits = 50 + ((currcomf + currcomf2) / 3);

                return (FourberieBehavior._crimebprty.MemberRoster.TotalManCount + " / " + recruits);
            }
        }

        [DataSourceProperty]
        public string FinventAmStr
        {
            get
            {
                int currcomf;
                FourberieBehavior._crimeValue.TryGetValue(12, out currcomf);
                // Each point under key 12 adds 5 item slots to a base of 100, so a value of 20
                // allows 200. ItemRosterCount measures the base party's roster against that limit.
                int items = 100 + (currcomf * 5);

                return (FourberieBehavior.ItemRosterCount(FourberieBehavior._crimebprty.ItemRoster) + " / " + items);
            }
        }

        [DataSourceProperty]
        public string FoodStashCountStr
        {
            get
            {
                string indicS = "<img src=\"General\\Icons\\Food\" extend=\"8\">";

                // Appends TotalFood as produced by the base party's item roster, after the food
                // icon.
                return (indicS + FourberieBehavior._crimebprty.ItemRoster.TotalFood);
            }
        }

        [DataSourceProperty]
        public string FoodStashCountSHStr
        {
            get
            {
                int BanditLev = 0;
                int MountParties = 0;
                int MountPrisoners = 0;
                float MountMemb = 0f;

                // BandStrength fills all four ref variables, but only BanditLev is used below, for
                // the banditry line.
                FourberieBehavior.BandStrength(ref BanditLev, ref MountParties, ref MountPrisoners, ref MountMemb);
                int homV;
                FourberieBehavior._crimeValue.TryGetValue(560, out homV);

                int servingFood = FourberieBehavior.ServingFood();
                string newLine = FourberieBehavior.newl.ToString();
                // The food capacity is _baseFoodCap times the value under key 560. With a base
                // capacity of 50 and a value of 2, holding 40 food reads "40 / 100"; a missing key
                // makes the capacity 0.
                string foodcont = FourberieBehavior._crimebprty.ItemRoster.TotalFood + " / " + FourbBanditBehavior._baseFoodCap * homV;

                float foodChange = FourberieBehavior._crimebprty.FoodChange;
                string indicS = "<img src=\"General\\Icons\\Food\" extend=\"8\">";

                string s1 = (new TextObject("{=Fov12xx67}Banditry: +{UP}")).SetTextVariable("UP", BanditLev).ToString();
                string s2 = (new TextObject("{=Fov12xx68}Small farm: +{UP}")).SetTextVariable("UP", servingFood).ToString();
                // The "0.0" format keeps one decimal, so -3.27 shows as "-3.3". No sign is added,
                // so a negative change keeps its own minus.
                string s3 = (new TextObject("{=Fov12xx69}Consume: {DWN}")).SetTextVariable("DWN", foodChange.ToString("0.0")).ToString();

                // The lines are joined with FourberieBehavior.newl. The small-farm line is
                // included only when the key 560 value is above 1.
                return (indicS + foodcont + newLine + s1 + newLine + (homV > 1 ? (s2 + newLine) : "") + s3);
            }
        }

        [DataSourceProperty]
        public string FoodConsumeCBStr
        {
            get
            {
                float foodChange = FourberieBehavior._crimebprty.FoodChange;
                string indicS = "<img src=\"General\\Icons\\Food\" extend=\"8\">";

                // Shows the same food change as the last line of FoodStashCountSHStr, without the
                // stock and capacity figures.
                return (indicS + foodChange.ToString("0.0"));
            }
        }

        [DataSourceProperty]
        public string HomeIconStr
        {
            get
            {
                return ("<img src=\"General\\Mission\\house\" extend=\"5\">");
            }
        }
        /// <summary>
        /// Each business flag is true only when PaymasterCond holds and its key (11, 21 or 31) is
        /// present; the stored value is not checked.
        /// </summary>
        [DataSourceProperty]
        public bool blocksmug
        {
            get
            {
                int numC;
                return (FourberieBehavior.PaymasterCond() && FourberieBehavior._crimeValue.TryGetValue(11, out numC));
            }
        }
        [DataSourceProperty]
        public bool blockgamb
        {
            get
            {
                int numC;
                return (FourberieBehavior.PaymasterCond() && FourberieBehavior._crimeValue.TryGetValue(21, out numC));
            }
        }
        [DataSourceProperty]
        public bool blockhouse
        {
            get
            {
                int numC;
                return (FourberieBehavior.PaymasterCond() && FourberieBehavior._crimeValue.TryGetValue(31, out numC));
            }
        }

        public bool BaseChange
        {
            get
            {
                CampaignTime SenseTimeStop;
                // True only when PaymasterCond holds and the time stored under key 500 lies more
                // than 5 days in the past. At 6 days elapsed the flag is true; at exactly 5 it is
                // false.
                return (FourberieBehavior.PaymasterCond() && FourberieBehavior._campaignTimeDictio.TryGetValue(500, out SenseTimeStop) && (SenseTimeStop.ElapsedDaysUntilNow > 5));
            }
        }

        [DataSourceProperty]
        public bool blockPaym
        {
            get
            {
                return (FourberieBehavior.PaymasterCond());
            }
        }

        [DataSourceProperty]
        public bool schemeRoomStance1
        {
            get
            {
                int numC;
                // The two stance flags test the same key 500 for the values 1 and 2. Both are
                // false when the key is missing or holds any other value.
                return (FourberieBehavior._crimeValue.TryGetValue(500, out numC) && numC == 1);
            }
        }

        [DataSourceProperty]
        public bool schemeRoomStance2
        {
            get
            {
                int numC;
                return (FourberieBehavior._crimeValue.TryGetValue(500, out numC) && numC == 2);
            }
        }

        [DataSourceProperty]
        public bool homesteadStance1
        {
            get
            {
                int numC;
                // These variants also need Main._homesteadsInstalled, so both stay false without
                // it even when key 500 matches.
                return (Main._homesteadsInstalled && FourberieBehavior._crimeValue.TryGetValue(500, out numC) && numC == 1);
            }
        }

        [DataSourceProperty]
        public bool homesteadStance2
        {
            get
            {
                int numC;
                return (Main._homesteadsInstalled && FourberieBehavior._crimeValue.TryGetValue(500, out numC) && numC == 2);
            }
        }

        [DataSourceProperty]
        public bool NoBaseSchemeRoom
        {
            get
            {
                // True whenever a base is set, and false when _crimebase is null.
                return (FourberieBehavior._crimebase != null);
            }
        }

        [DataSourceProperty]
        public string IconDead1
        {
            get
            {
                string IconDead1S = "";
                int numLV1;
                int numLV2;

                // The value under key 710 is ignored; only its presence counts. The kill icon
                // appears when, in addition, key 7 holds exactly 3.
                if (FourberieBehavior._crimeValue.TryGetValue(710, out numLV1) && FourberieBehavior._crimeValue.TryGetValue(7, out numLV2) && numLV2 == 3)
                {
                    IconDead1S = @"<img src=""General\Mission\PersonalKillfeed\kill_icon"" extend =""20"">";
                }

                return IconDead1S;
            }
        }

        [DataSourceProperty]
        public string IconDead2
        {
            get
            {
                string IconDead2S = "";
                int numLV1;
                int numLV2;

                // Follows the same rule as IconDead1, with keys 810 and 8.
                if (FourberieBehavior._crimeValue.TryGetValue(810, out numLV1) && FourberieBehavior._crimeValue.TryGetValue(8, out numLV2) && numLV2 == 3)
                {
                    IconDead2S = @"<img src=""General\Mission\PersonalKillfeed\kill_icon"" extend =""20"">";
                }

                return IconDead2S;
            }
        }

        [DataSourceProperty]
        public string IconWare
        {
            get
            {
                return (@"<img src=""SPGeneral\GameMenu\manage_town_icon"" extend =""20"">");
            }
        }

        [DataSourceProperty]
        public string CrimEntTitleStr
        {
            get
            {
                // Chooses the title by the base's kind: a hideout gets the Safe House title, and
                // any other settlement gets Criminal Enterprise. Without a base the title is
                // empty.
                if (FourberieBehavior._crimebase != null)
                {
                    if (FourberieBehavior._crimebase.IsHideout)
                    {
                        return ((new TextObject("{=FoSafHou01}Safe House")).ToString());
                    }
                    else
                    {
                        return ((new TextObject("{=FoCrimEnt39}Criminal Enterprise")).ToString());
                    }
                }
                else return string.Empty;
            }
        }

        [DataSourceProperty]
        public string AssiStr
        {
            get
            {
                // These label rows only resolve fixed localized strings and read no game state.
                return ((new TextObject("{=FoCrimEnt40}Assign")).ToString());
            }
        }

        [DataSourceProperty]
        public string RemStr
        {
            get
            {
                return ((new TextObject("{=FoCrimEnt41}Remove")).ToString());
            }
        }

        [DataSourceProperty]
        public string VilPtsStr
        {
            get
            {
                return ((new TextObject("{=FoCrimEnt42}Villainy points")).ToString());
            }
        }

        [DataSourceProperty]
        public string PayMStr
        {
            get
            {
                return ((new TextObject("{=FoCrimEnt43}The paymaster")).ToString());
            }
        }

        [DataSourceProperty]
        public string AvUpStr
        {
            get
            {
                return ((new TextObject("{=FoCrimEnt44}Available upgrades:")).ToString());
            }
        }
    }
}
