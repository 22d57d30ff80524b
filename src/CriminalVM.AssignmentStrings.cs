/*
 * Builds two single-pick pop-ups for the clan held in FourberieBehavior._clanval2, one for its war
 * parties and one for its fiefs, plus the bindable display strings of a scheme screen. Picking an
 * entry in either pop-up chooses a hero: the party owner, or the leader of the fief's owner clan.
 * That hero is stored in FourberieBehavior._stringHeroDico under "victim8" unless it is already
 * the "victim7" hero. The current view-model layer is then removed with DeleteVMLayer and
 * SchemeRoomVM is called. Each string getter recomputes its text from shared state on every read:
 * the "paymaster", "enforcer", "victim7" and "victim8" dictionary entries and the kingdom in
 * FourberieBehavior._kingval. When its entry is absent, a getter returns placeholder text or an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.MapNotificationTypes;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Fourberie
{
  
    public partial class CriminalVM : ViewModel
    {     

        /// <summary>
        /// Lists the war parties of the clan in FourberieBehavior._clanval2, largest healthy roster
        /// first. A null clan, or a clan whose WarPartyComponents is null, still opens the pop-up,
        /// just with no elements.
        /// </summary>
        public void ClanPartiesF2()
        {
            Clan parti = FourberieBehavior._clanval2;
            List<InquiryElement> inquiryElements = new List<InquiryElement>();
            if (parti is { WarPartyComponents: not null })
            {

                // sch is the kingdom's value from SchemeNet; for a clan with no kingdom it stays
                // 0.
                int sch = 0;
                if (parti.Kingdom != null)
                {
                    sch = FourberieBehavior.SchemeNet(parti.Kingdom);
                }

                // wl is true below 20. For example, sch 19 gives true and 20 gives false, and a
                // clan without a kingdom always gives true. It is passed unchanged as the last
                // argument of FogOFwarThumb for every owner portrait in the list.
                bool wl = sch < 20;

                


                // Sorting runs before filtering, so the survivors keep their descending
                // healthy-count order. A party is dropped when its clan is null or under mercenary
                // service, or when it has no owner, so the PartyOwner reads below never see null.
                foreach (var issue in parti.WarPartyComponents.OrderByDescending(s => s.Party.MemberRoster.TotalHealthyCount).Where(s => s.Clan is { IsUnderMercenaryService: false } &&
                    s.PartyOwner != null))
                {
                    // Only healthy members are counted; wounded troops are left out of the figure
                    // shown in the title.
                    int mrs = issue.Party.MemberRoster.TotalHealthyCount;
                    // The PartyComponent itself is the element identifier, which the callback
                    // casts back. The title is the party name, a party icon and the healthy count.
                    // The element is enabled only when the owner's clan is not the player clan, so
                    // the player's own parties appear but cannot be picked.
                    inquiryElements.Add(new InquiryElement(issue, issue.Name + "     " + "<img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + mrs,
                        new ImageIdentifier(FogOFwarThumb(issue.PartyOwner.CharacterObject, false, wl)), issue.PartyOwner.Clan != Clan.PlayerClan, null));
                }
            }

            // Both labels are localized through their string keys; the "{=FoSchRm76}" button text
            // is shared with ClanFiefsF2.
            var s1 = new TextObject("{=FoSchRm75}War party list").ToString();
            var s2 = new TextObject("{=FoSchRm76}Owner details").ToString();

            // Minimum and maximum selection are both 1, so a confirmed result holds exactly one
            // element.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(s1, "", inquiryElements, true, 1, 1, s2, null, args =>
            {
                // A null or empty result leaves every stored hero unchanged and keeps the current
                // layer.
                if (args != null && args.Any())
                {
                    InformationManager.HideInquiry();

                    // First cannot fail here because the list was just checked non-empty; a
                    // non-PartyComponent identifier becomes null through the as cast and is
                    // stopped by the next check.
                    var pcomp = args.Select(element => element.Identifier as PartyComponent).First();
                    if (pcomp is { PartyOwner: { } })
                    {
                        Hero victim = pcomp.PartyOwner;

                        // The chosen owner is marked as met, and SetHasMet is called only when
                        // that flag is still false.
                        if (!victim.HasMet)
                        {
                            victim.SetHasMet();
                        }

                        // "victim8" is overwritten only when no "victim7" hero exists or the pick
                        // differs from it. Picking the current "victim7" hero therefore leaves
                        // "victim8" as it was, and one hero never fills both slots through this
                        // path.
                        if (!FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var valh7) || victim != valh7)
                        {
                            // Removing the key first clears any previous "victim8" entry before
                            // Add inserts the new hero.
                            FourberieBehavior._stringHeroDico.Remove("victim8");
                            FourberieBehavior._stringHeroDico.Add("victim8", victim);
                        }

                        // The old layer is deleted before SchemeRoomVM is called, so the scheme
                        // room is built only after the current layer is gone.
                        FourberieBehavior.DeleteVMLayer();

                        FourberieBehavior.SchemeRoomVM();

                    }
                }
            }, null, "", false), false, false);
        }

        /// <summary>
        /// Mirrors ClanPartiesF2 for the clan's fiefs, highest prosperity first. A null clan or one
        /// with zero fiefs opens an empty pop-up.
        /// </summary>
        public void ClanFiefsF2()
        {
            Clan parti = FourberieBehavior._clanval2;
            List<InquiryElement> inquiryElements = new List<InquiryElement>();
            if (parti is { Fiefs.Count: > 0 })
            {
                foreach (var issue in parti.Fiefs.OrderByDescending(s => s.Prosperity))
                {
                    // Prosperity, loyalty and militia are cast to int, which truncates; for
                    // example, 3456.9 prosperity shows as 3456.
                    string psp = " <img src=\"General\\Icons\\Prosperity\" extend=\"6\">" + (int)issue.Prosperity;
                    string ply = " <img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_loyalty\" extend =\"6\">" + (int)issue.Loyalty;
                    // The garrison figure starts at "0" and is replaced only when a garrison party
                    // exists with at least one man. The replacement shows healthy men only, so a
                    // garrison holding only wounded troops still shows 0.
                    string mis = " <img src=\"General\\Icons\\Garrison\" extend=\"6\">" + "0";
                    if (issue.GarrisonParty != null && issue.GarrisonParty.MemberRoster.TotalManCount > 0)
                    {
                        mis = " <img src=\"General\\Icons\\Garrison\" extend=\"6\">" + issue.GarrisonParty.MemberRoster.TotalHealthyCount;
                    }
                    string msi = " <img src=\"General\\Icons\\Militia\" extend=\"6\">" + (int)issue.Militia;
                    string wal = " <img src=\"General\\Icons\\Walls\" extend=\"6\">" + issue.GetWallLevel();
                    // Name, prosperity and loyalty form the title, while garrison, militia and
                    // wall level go into the hint. The Town is the identifier and every fief is
                    // enabled. The banner image is null when the fief has no owner clan.
                    inquiryElements.Add(new InquiryElement(issue, issue.Name + psp + ply,
                        issue.OwnerClan!=null ? new ImageIdentifier(issue.OwnerClan.Banner):null, true, mis + msi + wal));
                }
            }

            var s1 = new TextObject("{=Fov123x250}Fief(s) of this clan").ToString();
            var s2 = new TextObject("{=FoSchRm76}Owner details").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(s1, "", inquiryElements, true, 1, 1, s2, null, args =>
            {
                if (args != null && args.Any())
                {
                    InformationManager.HideInquiry();

                    // The chosen fief's owner clan leader becomes the target, not any hero tied to
                    // the settlement itself.
                    var fi = args.Select(element => element.Identifier as Town).First();

                    // Applies the same "victim7" exclusion as the party list, comparing against
                    // the owner clan leader.
                    if (!FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var valh7) || fi.OwnerClan.Leader != valh7)
                    {
                        FourberieBehavior._stringHeroDico.Remove("victim8");
                        FourberieBehavior._stringHeroDico.Add("victim8", fi.OwnerClan.Leader);
                    }

                    // Layer deletion again comes before SchemeRoomVM, as in ClanPartiesF2.
                    FourberieBehavior.DeleteVMLayer();

                    FourberieBehavior.SchemeRoomVM();
                }
            }, null, "", false), false, false);
        }


        /// <summary>
        /// Bindable image for the scheme screen. The setter stores the value and raises
        /// OnPropertyChangedWithValue only when the new value differs from the stored one, so
        /// assigning the same value again sends no UI update.
        /// </summary>
        [DataSourceProperty]
        public ImageIdentifierVM Assign1
        {
            get => _assign1;
            set
            {
                if (value != _assign1)
                {
                    _assign1 = value;
                    OnPropertyChangedWithValue(value, "Assign1");
                }
            }
        }

        /// <summary>
        /// Same change-only notification as Assign1, published under the name "Assign4".
        /// </summary>
        [DataSourceProperty]
        public ImageIdentifierVM Assign4
        {
            get => _assign4;
            set
            {
                if (value != _assign4)
                {
                    _assign4 = value;
                    OnPropertyChangedWithValue(value, "Assign4");
                }
            }
        }

        /// <summary>
        /// Same change-only notification, published under the name "Assign7".
        /// </summary>
        [DataSourceProperty]
        public ImageIdentifierVM Assign7
        {
            get => _assign7;
            set
            {
                if (value != _assign7)
                {
                    _assign7 = value;
                    OnPropertyChangedWithValue(value, "Assign7");
                }
            }
        }

        /// <summary>
        /// Same change-only notification, published under the name "Assign8".
        /// </summary>
        [DataSourceProperty]
        public ImageIdentifierVM Assign8
        {
            get => _assign8;
            set
            {
                if (value != _assign8)
                {
                    _assign8 = value;
                    OnPropertyChangedWithValue(value, "Assign8");
                }
            }
        }

        /// <summary>
        /// Shows the Roguery skill of the hero stored under "paymaster", for example "Roguery: 75".
        /// With no paymaster it shows 0.
        /// </summary>
        [DataSourceProperty]
        public string Paym1Str
        {
            get
            {
                int cona = 0;


                if (FourberieBehavior._stringHeroDico.TryGetValue("paymaster", out var valh1))
                {
                    cona = valh1.GetSkillValue(DefaultSkills.Roguery);
                }

                var r = new TextObject("{=V0ZMJ0PX}Roguery").ToString();
                string tex = r + ": " + cona;


                return tex;

            }
        }

        /// <summary>
        /// Shows the enforcer's Roguery and Tactics side by side; both read 0 when no "enforcer"
        /// entry exists.
        /// </summary>
        [DataSourceProperty]
        public string Enfo1Str
        {
            get
            {
                int cona = 0;
                int eta = 0;


                if (FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out var valh1))
                {
                    cona = valh1.GetSkillValue(DefaultSkills.Roguery);
                    eta = valh1.GetSkillValue(DefaultSkills.Tactics);
                }

                var r = new TextObject("{=V0ZMJ0PX}Roguery").ToString();
                var t = new TextObject("{=m8o51fc7}Tactics").ToString();
                string tex = r + ": " + cona + "     " + t + ": " + eta;


                return tex;

            }
        }

        [DataSourceProperty]
        public string Enforcer1Str
        { 
            get
            {

                if (FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out var valh1))
                {
                    // Each skill gives one percent per full 10 points, by integer division, capped
                    // at 20. For example, Roguery 137 gives 13 and Tactics 250 gives 25, capped to
                    // 20, so the text reads "Roguery: +13%    Tactics: +20%".
                    int chaAPC = Math.Min(valh1.GetSkillValue(DefaultSkills.Roguery) / 10, 20);
                    var r = new TextObject("{=FoSchRm77}Roguery: +").ToString();
                    int intAPC = Math.Min(valh1.GetSkillValue(DefaultSkills.Tactics) / 10, 20);
                    var t = new TextObject("{=FoSchRm78}%    Tactics: +").ToString();
                    string tex = r + chaAPC + t + intAPC + "%";


                    return tex;
                }
                else
                {
                    // Without an enforcer the whole line is just "0%", not the two labelled
                    // values.
                    return "0%";
                }
            }
        }

        /// <summary>
        /// Builds the enforcer's trait modifiers in a fixed order: honor, calculating, valor,
        /// mercy. A trait at level 0 adds nothing, and Calculating counts only when positive. Both
        /// valor directions show +5%, while positive Honor and positive Mercy show -5%. A hero with
        /// every listed trait at 0 yields an empty string, which differs from the "0%" returned
        /// when there is no enforcer.
        /// </summary>
        [DataSourceProperty]
        public string Enforcer2Str
        {
            get
            {

                if (FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out var valh1))
                {
                    var r1 = new TextObject("{=FoSchRm79}Devious: +5%   ").ToString();
                    var r2 = new TextObject("{=FoSchRm80}Honest: -5%   ").ToString();
                    // Honor below 0 selects Devious, above 0 selects Honest; the level is read
                    // twice, once per comparison.
                    string tex1 = valh1.GetTraitLevel(DefaultTraits.Honor) < 0 ? r1 : (valh1.GetTraitLevel(DefaultTraits.Honor) > 0 ? r2 : "");
           
                    var g1 = new TextObject("{=FoSchRm81}Calculating: +5%   ").ToString();
                    string tex2 = valh1.GetTraitLevel(DefaultTraits.Calculating) > 0 ? g1 : "";

                    var t1 = new TextObject("{=FoSchRm82}Cautious: +5%   ").ToString();
                    var t2 = new TextObject("{=FoSchRm83}Daring: +5%   ").ToString();
                    string tex3 = valh1.GetTraitLevel(DefaultTraits.Valor) < 0 ? t1 : (valh1.GetTraitLevel(DefaultTraits.Valor) > 0 ? t2 : "");

                    var u1 = new TextObject("{=FoSchRm84}Cruel: +5%").ToString();
                    var u2 = new TextObject("{=FoSchRm85}Merciful: -5%").ToString();
                    string tex4 = valh1.GetTraitLevel(DefaultTraits.Mercy) < 0 ? u1 : (valh1.GetTraitLevel(DefaultTraits.Mercy) > 0 ? u2 : "");


                    return tex1+tex2+tex3+tex4;
                }
                else
                {
                    return "0%";
                }
            }
        }

        /// <summary>
        /// Shows SchemeBase as a percent. SchemeBase takes no hero, so the figure does not depend
        /// on which hero is the enforcer, only on one being stored.
        /// </summary>
        [DataSourceProperty]
        public string Enforcer3Str
        {
            get
            {

                if (FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out var valh1))
                {                   
                    return "+"+FourberieBehavior.SchemeBase()+"%";
                }
                else
                {
                    return "+0%";
                }
            }
        }

        /// <summary>
        /// Formats FourberieBehavior.TotNotaFriendNet for the kingdom in _kingval as "+N%". This
        /// and the next four properties each call their own FourberieBehavior total the same way,
        /// and each falls back to "+0%" while no kingdom is chosen.
        /// </summary>
        [DataSourceProperty]
        public string TotKingFriendStr
        {
            get
            {
                if (FourberieBehavior._kingval != null)
                {
                    return "+" + FourberieBehavior.TotNotaFriendNet(FourberieBehavior._kingval)+"%";
                }
                else return "+0%";
            }
        }

        [DataSourceProperty]
        public string TotKingAlleyStr
        {
            get
            {
                if (FourberieBehavior._kingval != null)
                {
                    return "+" + FourberieBehavior.TotKingAlleyowned(FourberieBehavior._kingval)+"%";
                }
                else return "+0%";
            }
        }

        [DataSourceProperty]
        public string TotKingTownStr
        {
            get
            {
                if (FourberieBehavior._kingval != null)
                {
                    return "+" + FourberieBehavior.TotKingTownNet(FourberieBehavior._kingval)+"%";
                }
                else return "+0%";
            }
        }

        [DataSourceProperty]
        public string TotKingEmiStr
        {
            get
            {
                if (FourberieBehavior._kingval != null)
                {
                    return "+" + FourberieBehavior.TotKingEmiNet(FourberieBehavior._kingval)+"%";
                }
                else return "+0%";
            }
        }

        [DataSourceProperty]
        public string TotKingClanFrStr
        {
            get
            {
                if (FourberieBehavior._kingval != null)
                {
                    return "+" + FourberieBehavior.TotClanFriendNet(FourberieBehavior._kingval)+"%";
                }
                else return "+0%";
            }
        }

        /// <summary>
        /// Shows the "victim7" hero's encyclopedia link followed by their relation with the player,
        /// for example "... Rel: -12". With no such hero it shows the localized "Select a victim"
        /// prompt.
        /// </summary>
        [DataSourceProperty]
        public string Assign7NameStr
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var valh1))
                {
                    return valh1.EncyclopediaLinkWithName + "    Rel: " + valh1.GetRelationWithPlayer();
                }
                else
                {
                    return new TextObject("{=FoSchRm01x}Select a victim").ToString();
                }
            }
        }

        /// <summary>
        /// Age is truncated to whole years and followed by a coin icon with the hero's gold. The
        /// result is empty without a "victim7" hero.
        /// </summary>
        [DataSourceProperty]
        public string Assign7Info1Str
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var valh1))
                {
                    var r = new TextObject("{=FoSchRm86} years old      ").ToString();
                    return (int)valh1.Age + r + "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\"> " + valh1.Gold;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Filled only when the hero has a clan with a leader, so Clan.Leader can be read without a
        /// null check. "Ruler" is Yes when the hero leads their faction; "Leader" is Yes when the
        /// hero is their clan's leader.
        /// </summary>
        [DataSourceProperty]
        public string Assign7Info2Str
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var valh1) && valh1.Clan is { Leader: { } })
                {
                    var yes = new TextObject("{=FoCom81}Yes").ToString();
                    var no = new TextObject("{=FoCom82}No ").ToString();
                    var r1 = new TextObject("{=FoSchRm87}Ruler:        ").ToString();
                    var r2 = new TextObject("{=FoSchRm88}    Leader:     ").ToString();
                    string tex1 = valh1.IsFactionLeader ? yes : no;
                    string tex2 = valh1.Clan.Leader == valh1 ? yes : no;


                    return r1 + tex1 + r2 + tex2;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// "Married" is Yes when a spouse exists, and "Children" is Yes when the hero has at least
        /// one child.
        /// </summary>
        [DataSourceProperty]
        public string Assign7Info3Str
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var valh1))
                {
                    var yes = new TextObject("{=FoCom81}Yes").ToString();
                    var no = new TextObject("{=FoCom82}No ").ToString();
                    var r1 = new TextObject("{=FoSchRm89}Married:    ").ToString();
                    var r2 = new TextObject("{=FoSchRm90}    Children:    ").ToString();
                    string tex1 = valh1.Spouse != null ? yes : no;
                    string tex2 = valh1.Children.Count() > 0 ? yes : no;


                    return r1 + tex1 + r2 + tex2;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Only some trait directions are listed. Calculating shows both ways (Calculating or
        /// Impulsive). Generosity shows only when negative (Closefisted), Honor only when positive
        /// (Honest), and Valor only when negative (Cautious). A hero matching none of these gives
        /// an empty string, the same as having no victim.
        /// </summary>
        [DataSourceProperty]
        public string Assign7Info4Str
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var valh1))
                {
                    var c = new TextObject("{=FoSchRm91}Calculating   ").ToString();
                    var d = new TextObject("{=FoSchRm92}Impulsive   ").ToString();
                    var r1 = new TextObject("{=FoSchRm93}Closefisted   ").ToString();
                    var r2 = new TextObject("{=FoSchRm94}Honest   ").ToString();
                    var t = new TextObject("{=FoSchRm95}Cautious").ToString();
                    string tex1 = valh1.GetTraitLevel(DefaultTraits.Calculating) > 0 ? c : (valh1.GetTraitLevel(DefaultTraits.Calculating) < 0 ? d : "");
                    string tex2 = valh1.GetTraitLevel(DefaultTraits.Generosity) < 0 ? r1 : "";
                    string tex3 = valh1.GetTraitLevel(DefaultTraits.Honor) > 0 ? r2 : "";
                    string tex4 = valh1.GetTraitLevel(DefaultTraits.Valor) < 0 ? t : "";

                    return tex1+tex2+tex3+tex4;
                }
                else
                {
                    return "";
                }
            }
        }



        /// <summary>
        /// The Assign8 properties mirror the Assign7 ones but read "victim8", the slot that
        /// ClanPartiesF2 and ClanFiefsF2 write.
        /// </summary>
        [DataSourceProperty]
        public string Assign8NameStr
        {
            get
            {
                if (FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var valh1))
                {
                    return valh1.EncyclopediaLinkWithName + "    Rel: " + valh1.GetRelationWithPlayer();
                }
                else
                {
                    return new TextObject("{=FoSchRm01x}Select a victim").ToString();
                }
            }
        }

        /// <summary>
        /// Same age and gold line as Assign7Info1Str, for the "victim8" hero.
        /// </summary>
        [DataSourceProperty]
        public string Assign8Info1Str
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var valh1))
                {
                    var r = new TextObject("{=FoSchRm86} years old      ").ToString();
                    return (int)valh1.Age + r + "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\"> " + valh1.Gold;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same Ruler and Leader test as Assign7Info2Str, requiring a clan with a leader.
        /// </summary>
        [DataSourceProperty]
        public string Assign8Info2Str
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var valh1) && valh1.Clan is { Leader: { } })
                {
                    var yes = new TextObject("{=FoCom81}Yes").ToString();
                    var no = new TextObject("{=FoCom82}No ").ToString();
                    var r1 = new TextObject("{=FoSchRm87}Ruler:        ").ToString();
                    var r2 = new TextObject("{=FoSchRm88}    Leader:     ").ToString();
                    string tex1 = valh1.IsFactionLeader ? yes : no;
                    string tex2 = valh1.Clan.Leader == valh1 ? yes : no;


                    return r1 + tex1 + r2 + tex2;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same spouse and children test as Assign7Info3Str, for the "victim8" hero.
        /// </summary>
        [DataSourceProperty]
        public string Assign8Info3Str
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var valh1))
                {
                    var yes = new TextObject("{=FoCom81}Yes").ToString();
                    var no = new TextObject("{=FoCom82}No ").ToString();
                    var r1 = new TextObject("{=FoSchRm89}Married:    ").ToString();
                    var r2 = new TextObject("{=FoSchRm90}    Children:    ").ToString();
                    string tex1 = valh1.Spouse != null ? yes : no;
                    string tex2 = valh1.Children.Count() > 0 ? yes : no;


                    return r1 + tex1 + r2 + tex2;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same selective trait listing as Assign7Info4Str, applied to the "victim8" hero.
        /// </summary>
        [DataSourceProperty]
        public string Assign8Info4Str
        {
            get
            {


                if (FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var valh1))
                {
                    var c = new TextObject("{=FoSchRm91}Calculating   ").ToString();
                    var d = new TextObject("{=FoSchRm92}Impulsive   ").ToString();
                    var r1 = new TextObject("{=FoSchRm93}Closefisted   ").ToString();
                    var r2 = new TextObject("{=FoSchRm94}Honest   ").ToString();
                    var t = new TextObject("{=FoSchRm95}Cautious").ToString();
                    string tex1 = valh1.GetTraitLevel(DefaultTraits.Calculating) > 0 ? c : (valh1.GetTraitLevel(DefaultTraits.Calculating) < 0 ? d : "");
                    string tex2 = valh1.GetTraitLevel(DefaultTraits.Generosity) < 0 ? r1 : "";
                    string tex3 = valh1.GetTraitLevel(DefaultTraits.Honor) > 0 ? r2 : "";
                    string tex4 = valh1.GetTraitLevel(DefaultTraits.Valor) < 0 ? t : "";

                    return tex1+tex2+tex3+tex4;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Shows the chosen kingdom's name and appends a war icon only when it is at war with the
        /// main hero's map faction. Otherwise it shows the localized "Choose a kingdom" prompt.
        /// </summary>
        [DataSourceProperty]
        public string KingNameStr
        {
            get
            {
                if (FourberieBehavior._kingval is { } kingd)
                {
                    var he = "<img src=\"SPGeneral\\MapOverlay\\Encounter\\WarIcon\" extend=\"5\">";
                    return kingd.Name + "   " + (kingd.IsAtWarWith(Hero.MainHero.MapFaction) ? he : "");
                }
                else return new TextObject("{=FoSchRm67}Choose a kingdom").ToString();
            }
        }

        /// <summary>
        /// The icon and "War parties:" label are always shown. The count of the kingdom's war party
        /// components is appended only once a kingdom is chosen.
        /// </summary>
        [DataSourceProperty]
        public string KingPartiesStr
        {
            get
            {
                var he = new TextObject("{=FoSchRm96}War parties: ").ToString();
                if (FourberieBehavior._kingval is { } kingd)
                {
                    return "<img src=\"General\\Icons\\icon_tournament_square\" extend=\"6\"> " + he + kingd.WarPartyComponents.Count;
                }
                else
                {
                    return "<img src=\"General\\Icons\\icon_tournament_square\" extend=\"6\"> " + he;
                }
            }
        }
    }
}
