/*
 * Supplies the criminal-empire screen with its bindable labels, counts and slider values, mostly
 * for the safe-house, lad and slave panels. Nearly every property is a getter that is recomputed
 * on each read. It builds a localized TextObject and, where numbers appear, reads the shared
 * static dictionary FourberieBehavior._crimeValue, the crime party roster or FourberieBehavior's
 * calculation methods, so nothing is cached here. The two slider properties are the only setters;
 * they write back into that dictionary, which the split counts and percentage labels then read.
 * The main base in FourberieBehavior._crimebase picks the hideout art and gates the enslave
 * command.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;
using static Fourberie.FourberieBehavior;

namespace Fourberie
{
    public partial class CriminalVM : ViewModel
    {
        /// <summary>
        /// Each plain label builds a new TextObject on every read; the braced id is the
        /// localization key and the text after it is the fallback, so the label follows the active
        /// language.
        /// </summary>
        [DataSourceProperty]
        public string SmuTitStr => new TextObject("{=FoCrimEnt45}Smuggling").ToString();

        [DataSourceProperty]
        public string SmuTit2Str => new TextObject("{=FoCrimEnt46}+ Smugglers").ToString();

        [DataSourceProperty]
        public string SmuLogStr => new TextObject("{=FoCrimEnt47}+ Logistics").ToString();

        [DataSourceProperty]
        public string GamTitStr => new TextObject("{=FoCrimEnt48}Gambling Den").ToString();

        [DataSourceProperty]
        public string GamTit2Str => new TextObject("{=FoCrimEnt49}+ Workers").ToString();

        [DataSourceProperty]
        public string ComfUpStr => new TextObject("{=FoCrimEnt50}Comfort +").ToString();

        [DataSourceProperty]

        public string BawTitStr => new TextObject("{=FoCrimEnt51}Bawdy House").ToString();

        [DataSourceProperty]
        public string BawTit2Str => new TextObject("{=FoCrimEnt52}+ Servants").ToString();

        [DataSourceProperty]
        public string MainBStr => new TextObject("{=FoCrimEnt53}Main base").ToString();

        [DataSourceProperty]
        public string EnfoStr
        {
            get
            {
                // TryGetValue is used so a missing key 500 leaves enforval at 0 instead of
                // throwing.
                int enforval;
                FourberieBehavior._crimeValue.TryGetValue(500, out enforval);

                // Only an exact value of 1 selects the enforcer wording; 0, a missing key or any
                // other number falls through to the spymaster wording.
                if (enforval == 1)
                {
                    return new TextObject("{=FoCrimEnt54}The enforcer").ToString();
                }
                else
                {
                    return new TextObject("{=FoAgeOp27}The spymaster").ToString();
                }
            }
        }

        [DataSourceProperty]
        public string PartnStr => new TextObject("{=FoCrimEnt55}Partnerships").ToString();

        [DataSourceProperty]
        public string OwnAreStr => new TextObject("{=FoCrimEnt56}Owned areas").ToString();

        [DataSourceProperty]
        public string TkBkStr => new TextObject("{=FoCrimEnt57}Take back").ToString();

        [DataSourceProperty]
        public string InfAuthStr
        {
            get
            {
                // The translated text is indented by five spaces and given a trailing colon here,
                // so the translation itself holds only the bare phrase.
                string corrrupt = new TextObject("{=FoCrimEnt59x}Corruption level").ToString();
                return "     " + corrrupt + ":";
            }
        }

        [DataSourceProperty]
        public string HangStr => new TextObject("{=FoCrimEnt60}Hangout").ToString();

        [DataSourceProperty]
        public string WareStr => new TextObject("{=FoCrimEnt61}Warehouse").ToString();

        [DataSourceProperty]
        public string ManCompaStr => new TextObject("{=FoCrimEnt62}Manage your companions").ToString();

        [DataSourceProperty]
        public string TerrStr => new TextObject("{=FoCrimEnt63}Territories").ToString();

        [DataSourceProperty]
        public string TerrPartnStr => new TextObject("{=FoSchRm121}Town network").ToString();

        [DataSourceProperty]
        public string AlleysStr => new TextObject("{=Fov12xx70}Alleys").ToString();

        [DataSourceProperty]
        public string NotablesStr => new TextObject("{=FoCrimEnt81}Notables").ToString();

        [DataSourceProperty]
        public string SeeStr => new TextObject("{=FoCrimEnt64}See").ToString();

        [DataSourceProperty]
        public string EstincStr => new TextObject("{=FoCrimEnt65}Estimated income").ToString();

        [DataSourceProperty]
        public string WeekUpStr => new TextObject("{=Fov123x09}Upgrades").ToString();

        [DataSourceProperty]
        public string CorrImpStr => new TextObject("{=FoCrimEnt67}Corruption Impact").ToString();

        [DataSourceProperty]
        public string WagHangStr => new TextObject("{=FoCrimEnt68}Wages (above capacity)").ToString();

        [DataSourceProperty]
        public string EstiProfStr => new TextObject("{=FoCrimEnt69}Estimated profit").ToString();

        [DataSourceProperty]
        public string WeekMenStr => new TextObject("{=FoCrimEnt70}(Weekly)").ToString();

        [DataSourceProperty]
        public string SchemRoomStr => new TextObject("{=FoCrimEnt71}Scheme Room").ToString();

        [DataSourceProperty]
        public string GanLeadStr => new TextObject("{=FoCrimEnt72}Gang leaders").ToString();

        [DataSourceProperty]
        public string EmissStr => new TextObject("{=FoCrimEnt73}Emissaries").ToString();

        [DataSourceProperty]
        public string FrClansStr => new TextObject("{=FoAgeOp26}Friendly clans").ToString();

        [DataSourceProperty]
        public string TotNetStr => new TextObject("{=FoCrimEnt74}Total network").ToString();

        [DataSourceProperty]
        public string TotEnfStr
        {
            get
            {
                // Same key-500 switch as EnfoStr, so the bonus label always names the same role as
                // the header above it.
                int enforval;
                FourberieBehavior._crimeValue.TryGetValue(500, out enforval);

                if (enforval == 1)
                {
                    return new TextObject("{=FoAgeOp28}Enforcer bonus").ToString();
                }
                else
                {
                    return new TextObject("{=FoAgeOp29}Spymaster bonus").ToString();
                }
            }
        }

        [DataSourceProperty]
        public string GruLedStr => new TextObject("{=FoCrimEnt76}Grudge ledger").ToString();

        [DataSourceProperty]
        public string PrisonerStr => new TextObject("{=Fov90xx46}Prisoners").ToString();

        [DataSourceProperty]
        public string ContrStr => new TextObject("{=FoSafHou63}Contract").ToString();

        [DataSourceProperty]
        public string StanceStr => new TextObject("{=Fov123x10}Scheme Room Stance").ToString();

        [DataSourceProperty]
        public string LadsDutyLeft
        {
            get
            {
                // Only healthy members of the crime party are split; wounded regulars are left out
                // of both sides of the slider.
                int partyval = FourberieBehavior._crimebprty.MemberRoster.TotalHealthyCount;
                // The value under key 1000 is read with the indexer, so that key must exist or the
                // getter throws. The left share is the complement of that percentage with integer
                // division: 37 healthy at 30 gives 37*70/100 = 25.
                int partyvaln = partyval * (100 - FourberieBehavior._crimeValue[1000]) / 100;
                return "<img src=\"General\\Icons\\Party@2x\" extend=\"8\">" + partyvaln;
            }
        }

        [DataSourceProperty]
        public string LadsDutyRight
        {
            get
            {
                int partyval = FourberieBehavior._crimebprty.MemberRoster.TotalHealthyCount;
                // The right share uses the percentage directly: 37 healthy at 30 gives 37*30/100 =
                // 11. Each side rounds down on its own, so 25 + 11 can come to one less than the
                // 37 in the roster.
                int partyvaln = partyval * FourberieBehavior._crimeValue[1000] / 100;
                return "<img src=\"General\\Icons\\Party@2x\" extend=\"8\">" + partyvaln;
            }
        }

        [DataSourceProperty]
        public string SlaveryProdLeft
        {
            get
            {
                int slaveqt;
                // A missing key 1500 yields a count of 0, so both slave sides then show 0. Key
                // 1001 below is still read with the indexer and must exist.
                FourberieBehavior._crimeValue.TryGetValue(1500, out slaveqt);
                // Left slave share is the complement of the key-1001 percentage: 15 slaves at 40
                // gives 15*60/100 = 9.
                int slaveqtt = slaveqt * (100 - FourberieBehavior._crimeValue[1001]) / 100;
                return "<img src=\"General\\Icons\\Party@2x\" extend=\"8\">" + slaveqtt;
            }
        }

        [DataSourceProperty]
        public string SlaveryProdRight
        {
            get
            {
                int slaveqt;
                FourberieBehavior._crimeValue.TryGetValue(1500, out slaveqt);
                // Right slave share: 15 slaves at 40 gives 15*40/100 = 6.
                int slaveqtt = slaveqt * FourberieBehavior._crimeValue[1001] / 100;
                return "<img src=\"General\\Icons\\Party@2x\" extend=\"8\">" + slaveqtt;
            }
        }

        [DataSourceProperty]

        public int LadsDutySlideBar
        {
            // The slider binds directly to the stored percentage, which the split getters above
            // read as a value between 0 and 100.
            get => FourberieBehavior._crimeValue[1000];

            set
            {
                // Writing only on change avoids a redundant notification and layout pass each time
                // the widget re-reports an unchanged value.
                if (value != FourberieBehavior._crimeValue[1000])
                {
                    FourberieBehavior._crimeValue[1000] = value;
                    // Only this property is announced. The count and percentage strings are plain
                    // getters over the same dictionary entry, so they show the new split once they
                    // are read again.
                    OnPropertyChangedWithValue(value, "LadsDutySlideBar");
                    // Asks the screen layer held in FourberieBehavior.layer to lay itself out
                    // again after the value changes.
                    FourberieBehavior.layer.UpdateLayout();
                }
            }
        }

        [DataSourceProperty]

        public int SlavesDutySlideBar
        {
            get => FourberieBehavior._crimeValue[1001];

            set
            {
                // Same change-only write and refresh as the lads slider, but for the percentage
                // stored under key 1001.
                if (value != FourberieBehavior._crimeValue[1001])
                {
                    FourberieBehavior._crimeValue[1001] = value;
                    OnPropertyChangedWithValue(value, "SlavesDutySlideBar");
                    FourberieBehavior.layer.UpdateLayout();
                }
            }
        }

        [DataSourceProperty]
        public string LadsDutyLeftP => (100 - FourberieBehavior._crimeValue[1000]).ToString() + "%";

        [DataSourceProperty]
        public string LadsDutyRightP => FourberieBehavior._crimeValue[1000].ToString() + "%";

        [DataSourceProperty]
        public string SlaveryProdLeftP => (100 - FourberieBehavior._crimeValue[1001]).ToString() + "%";

        [DataSourceProperty]
        public string SlaveryProdRightP => FourberieBehavior._crimeValue[1001].ToString() + "%";

        [DataSourceProperty]
        public string SlaveEscapeStr
        {
            get
            {
                // The upper bound is the value from SlavesEscape and the lower bound is half of
                // it, rounded down: a result of 7 reads "Escapes per day: 3 to 7".
                int slaveescape = FourberieBehavior.SlavesEscape();
                int slaveescapen = FourberieBehavior.SlavesEscape() / 2;
                string slaveescapes = new TextObject("{=FoSafHou08}Escapes per day: {VAL} to ").SetTextVariable("VAL", slaveescapen.ToString()).ToString();
                return slaveescapes + slaveescape.ToString();
            }
        }

        [DataSourceProperty]

        public string SlaveEscapeIco
        {
            get
            {
                var vizxxx = "";
                int slaveescape = FourberieBehavior.SlavesEscape();
                // The icon markup is returned only for a positive escape figure; zero or less
                // gives an empty string, so no icon is drawn.
                if (slaveescape > 0) { vizxxx = "<img src=\"SPGeneral\\GameMenu\\escape_icon\" extend =\"8\">"; }
                else { vizxxx = ""; }
                return vizxxx;
            }

        }

        [DataSourceProperty]

        public string SlaveDeathStr
        {
            get
            {

                int slavedeath = FourberieBehavior.SlaveDeath();
                // Here the lower bound is a quarter of the value from SlaveDeath, rounded down: a
                // result of 9 reads "Deaths per day: 2 to 9".
                int slavedeathn = slavedeath / 4;
                string slavedeaths = new TextObject("{=FoSafHou09}Deaths per day: {VAL} to ").SetTextVariable("VAL", slavedeathn.ToString()).ToString();
                return slavedeaths + slavedeath.ToString();
            }
        }

        [DataSourceProperty]

        public string SlaveDeathIco
        {
            get
            {
                var vizxxx = "";
                int slavedeath = FourberieBehavior.SlaveDeath();
                // The kill icon is returned only when the death figure is positive, otherwise an
                // empty string.
                if (slavedeath > 0) { vizxxx = "<img src=\"General\\Mission\\PersonalKillfeed\\kill_icon\" extend =\"8\">"; }
                else { vizxxx = ""; }
                return vizxxx;
            }
        }

        [DataSourceProperty]
        public string LadsWoundStr
        {
            get
            {
                int ladswound = FourberieBehavior.LadsWound();
                // Unlike escapes and deaths, the lower bound of the wound range is fixed text "0
                // to", and the number from LadsWound is only appended as the upper bound.
                string ladswoundn = new TextObject("{=FoSafHou10}Wounded per day: 0 to ").ToString();
                return ladswoundn + ladswound.ToString();
            }
        }

        [DataSourceProperty]
        public string LadsWoundIco
        {
            get
            {
                var vizxxx = "";
                int ladswound = FourberieBehavior.LadsWound();
                // The assist icon appears only when LadsWound returns a positive value.
                if (ladswound > 0) { vizxxx = "<img src=\"General\\Mission\\PersonalKillfeed\\assist_icon\" extend =\"8\">"; }
                else { vizxxx = ""; }
                return vizxxx;
            }
        }

        [DataSourceProperty]
        public string LadsHealStr
        {
            get
            {
                int ladsheal = FourberieBehavior.LadsHeal();
                // The heal range also starts at a fixed 0, with the number from LadsHeal as its
                // upper bound.
                string ladshealen = new TextObject("{=FoSafHou11}Healed per day: 0 to ").ToString();
                return ladshealen + ladsheal.ToString();
            }
        }

        [DataSourceProperty]
        public string LadsHealIco
        {
            get
            {
                var vizxxx = "";
                int ladsheal = FourberieBehavior.LadsHeal();
                // The health icon appears only when LadsHeal returns a positive value.
                if (ladsheal > 0) { vizxxx = "<img src=\"General\\Icons\\Health@2x\" extend =\"8\">"; }
                else { vizxxx = ""; }
                return vizxxx;
            }
        }

        [DataSourceProperty]

        public string LadsCount
        {
            get
            {
                string cur = new TextObject("{=FoSafHou12}Current: ").ToString();
                // Shows the same healthy count that the lads slider splits, so the current figure
                // matches the sum of the two sides before rounding.
                return cur + FourberieBehavior._crimebprty.MemberRoster.TotalHealthyCount;
            }
        }

        [DataSourceProperty]

        public string LadsWoundCount
        {
            get
            {
                string cur = new TextObject("{=FoSafHou13}Wounded: ").ToString();
                // Shows wounded regulars only, the part of the roster that the duty split leaves
                // out.
                return cur + FourberieBehavior._crimebprty.MemberRoster.TotalWoundedRegulars;
            }
        }

        [DataSourceProperty]

        public string SlavesCount
        {
            get
            {
                int slaveqt;
                // Missing key 1500 is shown as "Current: 0", because TryGetValue sets the out
                // value to the default of 0.
                FourberieBehavior._crimeValue.TryGetValue(1500, out slaveqt);

                string cur = new TextObject("{=FoSafHou12}Current: ").ToString();
                return cur + slaveqt;
            }
        }

        [DataSourceProperty]

        public string BanditryIncome
        {
            get
            {
                // The coin image markup sits between the label and the number returned by
                // LadsProfit.
                var coin = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";
                string banincome = new TextObject("{=Fov123x11}Income:").ToString();
                return banincome + coin + FourberieBehavior.LadsProfit();
            }
        }

        [DataSourceProperty]

        public string LadsWageSh
        {
            get
            {
                var coin = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";
                string ladswage = new TextObject("{=FoSafHou16}Wage -").ToString();
                // The label text ends in a minus sign, so the amount from Ladswage is shown as an
                // outgoing cost after the coin icon.
                return ladswage + coin + FourberieBehavior.Ladswage();
            }
        }

        [DataSourceProperty]

        public string MineProfit
        {
            get
            {
                var coin = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";
                string mineIncome = new TextObject("{=FoSafHou14}Profit: ").ToString();
                // The number from MineProfit is appended after the label and coin image without
                // any formatting.
                int output = FourberieBehavior.MineProfit();
                string mineIncome2 = mineIncome + coin + output;
                return mineIncome2;
            }
        }

        [DataSourceProperty]
        public string RegionWealth
        {
            get
            {
                string wealthIncome = new TextObject("{=FoSafHou15}Region wealth: ").ToString();
                // The value from RegionWealth is shown through its default ToString, with no coin
                // icon.
                string output = FourberieBehavior.RegionWealth().ToString();
                string wealthIncome2 = wealthIncome + output;
                return wealthIncome2;
            }
        }

        [DataSourceProperty]

        public string LadsWage
        {
            get
            {
                string ladsexpense = new TextObject("{=FoSafHou16}Wage: ").ToString();
                // Shares the localization key of LadsWageSh but shows its own fallback text and no
                // coin icon, so a translation of that key drives both.
                return ladsexpense + FourberieBehavior.Ladswage();
            }
        }

        [DataSourceProperty]

        public string BanditryBonus
        {
            get
            {
                int crimeval = 0;
                int capval = 0;
                int slaveval = 0;
                float bandijus = 0;
                // BandStrength returns the strength bonus and fills the ref locals. Of those, only
                // capval and bandijus reach the text below, as the prisoner upper bound and the
                // criminal rating.
                int bandistr = FourberieBehavior.BandStrength(ref crimeval, ref capval, ref slaveval, ref bandijus);
                var critfis = "<img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_crime\" extend=\"8\">";
                string banstrig = new TextObject("{=FoSafHou28}Strength: +").ToString() + bandistr;
                string ladscapig = new TextObject("{=Fov123x12}Prisoners: +0 to ").ToString() + capval;
                // The rating is formatted with one decimal, so 1.26 shows as "+1.3", placed after
                // the crime icon inside the translated sentence.
                string bancrigg = new TextObject("{=Fov90xx27}criminal rating: {CRIMERATE}").SetTextVariable("CRIMERATE", critfis + "+" + bandijus.ToString("0.0")).ToString();
                // The three parts are joined through a TextObject template with {newline} tokens
                // so the result spans three lines in one bound string.
                string vizx = new TextObject("{=NoTXT}{VAL}{newline}{VAL1}{newline}{VAL2}")
                .SetTextVariable("VAL", banstrig)
                .SetTextVariable("VAL1", ladscapig)
                .SetTextVariable("VAL2", bancrigg).ToString();
                return vizx;
            }
        }

        [DataSourceProperty]

        public string TotalBanditHideoutStr
        {
            get
            {
                // The count returned by BanditScore fills the {HID} slot of the translated
                // sentence.
                return new TextObject("{=FoSafHou19}{HID} hideout(s) spotted")
                .SetTextVariable("HID", FourberieBehavior.BanditScore()).ToString();
            }
        }

        [DataSourceProperty]

        public string TotKingHidStr
        {
            get
            {
                // Without a value in _kingval the network bonus reads "+0%" and TotKingHideoutNet
                // is not called.
                if (FourberieBehavior._kingval != null)
                {
                    var Tkhn = "+" + FourberieBehavior.TotKingHideoutNet(FourberieBehavior._kingval).ToString() + "%";
                    return Tkhn;
                }
                else return "+0%";
            }
        }

        [DataSourceProperty]
        public string SafeHousStr => new TextObject("{=FoSafHou01}Safe House").ToString();

        [DataSourceProperty]
        public string GuardingStr => new TextObject("{=FoSafHou21}Guarding").ToString();

        [DataSourceProperty]
        public string BanditryStr => new TextObject("{=FoSafHou22}Banditry").ToString();

        [DataSourceProperty]
        public string YourLadsStr => new TextObject("{=FoSafHou23}Your lads").ToString();

        [DataSourceProperty]
        public string EnslaveStr => new TextObject("{=FoSafHou24}Enslave").ToString();

        [DataSourceProperty]
        public string ServingStr => new TextObject("{=FoSafHou25}Serving").ToString();

        [DataSourceProperty]
        public string MiningStr => new TextObject("{=FoSafHou26}Mining").ToString();

        [DataSourceProperty]
        public string BandiFactStr => new TextObject("{=FoSafHou20}Bandit Factions").ToString();

        [DataSourceProperty]
        public string StashStr => new TextObject("{=FoSafHou27}Stash").ToString();

        [DataSourceProperty]
        public string AbandonStr => new TextObject("{=FoSafHou17}Abandon this place").ToString();

        [DataSourceProperty]
        public string TrackItStr => new TextObject("{=Fov90xx41}Track this place").ToString();

        [DataSourceProperty]

        public string SHlvlStr
        {
            get
            {
                int SHlvl;
                // A missing key 560 is shown as level 0.
                FourberieBehavior._crimeValue.TryGetValue(560, out SHlvl);
                return new TextObject("{=Fov12xx71}Current level: {VAL}").SetTextVariable("VAL", SHlvl).ToString();
            }
        }

        [DataSourceProperty]
        public string SafeBackImg
        {
            get
            {
                // _crimebase is dereferenced directly, so this getter needs the main base to be
                // set.
                Settlement setl = FourberieBehavior._crimebase;
                var backgr = "wait_hideout_mountain";
                // Chooses the hideout background by the base culture's StringId. The mountain art
                // is the default for any other culture, and steppe bandits reuse the desert art.
                if (setl.Culture.StringId == "sea_raiders")
                {
                    backgr = "wait_hideout_seaside";
                }
                else if (setl.Culture.StringId == "forest_bandits")
                {
                    backgr = "wait_hideout_forest";
                }
                else if (setl.Culture.StringId == "desert_bandits")
                {
                    backgr = "wait_hideout_desert";
                }
                else if (setl.Culture.StringId == "steppe_bandits")
                {
                    backgr = "wait_hideout_desert";
                }
                return backgr;
            }
        }
        [DataSourceProperty]
        public string SafeLadsImg
        {
            get
            {
                Settlement setl = FourberieBehavior._crimebase;
                // Same culture mapping as SafeBackImg but for the encounter picture. Mountain is
                // again the default and steppe shares the desert image.
                var ladsimg = "encounter_mountain_bandit";
                if (setl.Culture.StringId == "sea_raiders")
                {
                    ladsimg = "encounter_shore_bandit";
                }
                else if (setl.Culture.StringId == "forest_bandits")
                {
                    ladsimg = "encounter_forest_bandit";
                }
                else if (setl.Culture.StringId == "desert_bandits")
                {
                    ladsimg = "encounter_desert_bandits";
                }
                else if (setl.Culture.StringId == "steppe_bandits")
                {
                    ladsimg = "encounter_desert_bandits";
                }
                return ladsimg;
            }
        }

        public void EnslavedClick()
        {
            // The command runs only while the player is inside the main base settlement; being in
            // any other settlement or none at all leads to the notice below.
            if ((Settlement.CurrentSettlement != null) && (Settlement.CurrentSettlement == FourberieBehavior._crimebase))
            {
                FourberieBehavior.EnslaveCommand();
            }
            else
            {
                // Shows a notice with only a confirm button. The text names the main base through
                // _crimebase.ToString(), so that field must be set even on this branch.
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(),
                    new TextObject("{=FoCrimEnt07}Only available in your main base at {BASE}.").SetTextVariable("BASE", FourberieBehavior._crimebase.ToString()).ToString(),
                    true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
            }
        }
    }
}
