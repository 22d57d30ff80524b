// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.Settlements.Workshops;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace Launcher
{
    // Builds the world from XML: every *.xml of the world folder, then each module's ModuleData/*.xml.
    // Each file's root holds one element per object, its fields as attributes (README: world data).
    // Objects are first created and registered (so any reference resolves), then filled in.
    public static class WorldLoader
    {
        private static readonly string[] Kinds = { "Culture", "Item", "NPCCharacter", "PartyTemplate", "Kingdom", "Clan", "Hero", "Settlement", "Instrument", "SettlementMusic", "War", "Party", "Scene", "Relation", "Text" };

        public static void Load(string worldFolder, IEnumerable<string> moduleFolders)
        {
            List<string> files = Directory.GetFiles(worldFolder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToList();
            foreach (string moduleData in moduleFolders.Select(m => Path.Combine(m, "ModuleData")).Where(Directory.Exists))
            {
                files.AddRange(Directory.GetFiles(moduleData, "*.xml").OrderBy(f => f, StringComparer.Ordinal));
            }
            List<XElement> elements = files.SelectMany(f => XDocument.Load(f).Root.Elements()).ToList();
            XElement unknown = elements.FirstOrDefault(e => !Kinds.Contains(e.Name.LocalName));
            if (unknown != null)
            {
                throw new InvalidDataException("Unknown world element <" + unknown.Name.LocalName + ">");
            }
            foreach (string kind in Kinds)
            {
                foreach (XElement e in elements.Where(e => e.Name.LocalName == kind))
                {
                    Create(e);
                }
            }
            foreach (string kind in Kinds)
            {
                foreach (XElement e in elements.Where(e => e.Name.LocalName == kind))
                {
                    Fill(e);
                }
            }
        }

        private static void Create(XElement e)
        {
            MBObjectManager objects = MBObjectManager.Instance;
            string id = Str(e, "id");
            switch (e.Name.LocalName)
            {
                case "Culture":
                    objects.RegisterObject(new CultureObject(id));
                    break;
                case "Item":
                    objects.RegisterObject(new ItemObject(id));
                    break;
                case "NPCCharacter":
                    objects.RegisterObject(new CharacterObject(id));
                    break;
                case "PartyTemplate":
                    objects.RegisterObject(new PartyTemplateObject { StringId = id });
                    break;
                case "Kingdom":
                    objects.RegisterObject(new Kingdom(id));
                    break;
                case "Clan":
                    objects.RegisterObject(new Clan(id));
                    break;
                case "Hero":
                    // A hero and its character share the id.
                    Hero hero = new Hero(id);
                    CharacterObject character = new CharacterObject(id) { HeroObject = hero };
                    hero.CharacterObject = character;
                    objects.RegisterObject(character);
                    objects.RegisterObject(hero);
                    break;
                case "Settlement":
                    SettlementComponent component;
                    switch (Str(e, "type"))
                    {
                        case "Town":
                            component = new Town(false);
                            break;
                        case "Castle":
                            component = new Town(true);
                            break;
                        case "Village":
                            component = new Village();
                            break;
                        case "Hideout":
                            component = new Hideout();
                            break;
                        default:
                            throw new InvalidDataException("Settlement '" + id + "' has an unknown type");
                    }
                    objects.RegisterObject(new Settlement(id, Name(e), component));
                    break;
                case "Instrument":
                    objects.RegisterObject(new InstrumentData { StringId = id });
                    break;
                case "SettlementMusic":
                    objects.RegisterObject(new SettlementMusicData { StringId = id });
                    break;
                case "Scene":
                    TaleWorlds.Engine.Scene.UsablePoints[id] = e.Elements("Points").Select(p => (Str(p, "tag"), (int)p.Attribute("count"), Str(p, "parent"))).ToList();
                    break;
                case "Text":
                    GameTexts.AddText(id, Str(e, "variation"), new TextObject(Str(e, "text")));
                    break;
            }
        }

        private static void Fill(XElement e)
        {
            string id = Str(e, "id");
            switch (e.Name.LocalName)
            {
                case "Culture":
                    FillCulture(Find<CultureObject>(id), e);
                    break;
                case "Item":
                    FillItem(Find<ItemObject>(id), e);
                    break;
                case "NPCCharacter":
                    CharacterObject character = Find<CharacterObject>(id);
                    FillCharacter(character, e, new Equipment(false), new Equipment(true));
                    break;
                case "PartyTemplate":
                    Find<PartyTemplateObject>(id).Stacks.AddRange(e.Elements("Stack").Select(s => new PartyTemplateStack(Ref<CharacterObject>(s, "troop"), (int?)s.Attribute("min") ?? 1, (int?)s.Attribute("max") ?? 1)));
                    break;
                case "Kingdom":
                    Kingdom kingdom = Find<Kingdom>(id);
                    kingdom.Name = Name(e);
                    kingdom.Culture = Ref<CultureObject>(e, "culture");
                    kingdom.RulingClan = Ref<Clan>(e, "ruling_clan");
                    kingdom.Banner = new Banner(Str(e, "banner") ?? id);
                    break;
                case "Clan":
                    FillClan(Find<Clan>(id), e);
                    break;
                case "Hero":
                    FillHero(Find<Hero>(id), e);
                    break;
                case "Settlement":
                    FillSettlement(Find<Settlement>(id), e);
                    break;
                case "Instrument":
                    Find<InstrumentData>(id).Tag = Str(e, "tag") ?? "";
                    break;
                case "SettlementMusic":
                    SettlementMusicData music = Find<SettlementMusicData>(id);
                    music.LocationId = Str(e, "location");
                    music.MusicPath = Str(e, "music_path");
                    music.Tempo = (int?)e.Attribute("tempo") ?? 120;
                    music.Instruments.AddRange(e.Elements("Instrument").Select(i => Ref<InstrumentData>(i, "id")));
                    break;
                case "War":
                    FactionManager.DeclareWar(Faction(Str(e, "faction1")), Faction(Str(e, "faction2")));
                    break;
                case "Party":
                    CreateParty(e);
                    break;
                case "Relation":
                    CharacterRelationManager.SetHeroRelation(Find<Hero>(Str(e, "hero1")), Find<Hero>(Str(e, "hero2")), (int)e.Attribute("value"));
                    break;
            }
        }

        private static void FillCulture(CultureObject culture, XElement e)
        {
            culture.Name = Name(e);
            culture.IsBandit = Bool(e, "bandit");
            culture.CanHaveSettlement = Bool(e, "can_have_settlement");
            culture.BasicTroop = Ref<CharacterObject>(e, "basic_troop");
            culture.EliteBasicTroop = Ref<CharacterObject>(e, "elite_basic_troop");
            culture.MeleeMilitiaTroop = Ref<CharacterObject>(e, "melee_militia_troop");
            culture.MeleeEliteMilitiaTroop = Ref<CharacterObject>(e, "melee_elite_militia_troop");
            culture.CaravanMaster = Ref<CharacterObject>(e, "caravan_master");
            culture.Villager = Ref<CharacterObject>(e, "villager");
            culture.Townsman = Ref<CharacterObject>(e, "townsman");
            culture.Townswoman = Ref<CharacterObject>(e, "townswoman");
            culture.Beggar = Ref<CharacterObject>(e, "beggar");
            culture.FemaleBeggar = Ref<CharacterObject>(e, "female_beggar");
            culture.Barber = Ref<CharacterObject>(e, "barber");
            culture.RuralNotableNotary = Ref<CharacterObject>(e, "rural_notable_notary");
        }

        // Weapons (one-handed, thrown) get one weapon usage, of their class.
        private static void FillItem(ItemObject item, XElement e)
        {
            item.Name = Name(e);
            item.Type = Enum.Parse<ItemObject.ItemTypeEnum>(Str(e, "type") ?? "Goods");
            item.Value = (int?)e.Attribute("value") ?? 0;
            item.IsFood = Bool(e, "food");
            item.IsAnimal = Bool(e, "animal");
            item.NotMerchandise = Bool(e, "not_merchandise");
            if (item.Type == ItemObject.ItemTypeEnum.OneHandedWeapon || item.Type == ItemObject.ItemTypeEnum.Thrown)
            {
                item.Weapons.Add(new WeaponComponentData { WeaponClass = Enum.Parse<WeaponClass>(Str(e, "class")) });
            }
        }

        // Every character has one battle and one civilian set; <Equipment civilian="true"> goes to the latter.
        private static void FillCharacter(CharacterObject character, XElement e, Equipment battle, Equipment civilian)
        {
            character.Name = Name(e);
            character.Culture = Ref<CultureObject>(e, "culture");
            character.Occupation = Enum.Parse<Occupation>(Str(e, "occupation") ?? "NotAssigned");
            character.Level = (int?)e.Attribute("level") ?? 1;
            character.Age = (float?)e.Attribute("age") ?? 30f;
            character.IsFemale = Bool(e, "female");
            character.IsMounted = Bool(e, "mounted");
            character.IsRanged = Bool(e, "ranged");
            string upgrades = Str(e, "upgrade_targets");
            if (upgrades != null)
            {
                character.UpgradeTargets = upgrades.Split(',').Select(u => Find<CharacterObject>(u.Trim())).ToArray();
            }
            character.AllEquipments.Add(battle);
            character.AllEquipments.Add(civilian);
            foreach (XElement slot in e.Elements("Equipment"))
            {
                Equipment target = Bool(slot, "civilian") ? civilian : battle;
                target.AddEquipmentToSlotWithoutAgent(Enum.Parse<EquipmentIndex>(Str(slot, "slot")), new EquipmentElement(Ref<ItemObject>(slot, "item")));
            }
            foreach (XElement skill in e.Elements("Skill"))
            {
                character.SetSkillValue((SkillObject)typeof(DefaultSkills).GetProperty(Str(skill, "id")).GetValue(null), (int)skill.Attribute("value"));
            }
        }

        private static void FillClan(Clan clan, XElement e)
        {
            clan.Name = Name(e);
            clan.Culture = Ref<CultureObject>(e, "culture");
            clan.Kingdom = Ref<Kingdom>(e, "kingdom");
            clan.Leader = Ref<Hero>(e, "leader");
            clan.Tier = (int?)e.Attribute("tier") ?? 0;
            clan.Renown = (float?)e.Attribute("renown") ?? 0f;
            clan.Influence = (float?)e.Attribute("influence") ?? 0f;
            clan.Banner = new Banner(Str(e, "banner") ?? clan.StringId);
            clan.IsBanditFaction = Bool(e, "bandit");
            clan.IsMinorFaction = Bool(e, "minor");
            clan.DefaultPartyTemplate = Ref<PartyTemplateObject>(e, "party_template");
        }

        // The hero's own equipment is its character's equipment, so both see the same sets.
        private static void FillHero(Hero hero, XElement e)
        {
            FillCharacter(hero.CharacterObject, e, hero.BattleEquipment, hero.CivilianEquipment);
            hero.Name = Name(e);
            hero.SetNewOccupation(Enum.Parse<Occupation>(Str(e, "occupation") ?? "NotAssigned"));
            hero.Age = (float?)e.Attribute("age") ?? 30f;
            hero.Gold = (int?)e.Attribute("gold") ?? 0;
            hero.Power = (float?)e.Attribute("power") ?? 0f;
            hero.Clan = Ref<Clan>(e, "clan");
            hero.CompanionOf = Ref<Clan>(e, "companion_of");
            hero.StayingInSettlement = Ref<Settlement>(e, "settlement");
            hero.HomeSettlement = Ref<Settlement>(e, "home") ?? hero.StayingInSettlement;
            if (Bool(e, "main"))
            {
                Campaign.Current.MainHero = hero;
            }
        }

        private static void FillSettlement(Settlement settlement, XElement e)
        {
            settlement.Culture = Ref<CultureObject>(e, "culture");
            settlement.OwnerClan = Ref<Clan>(e, "owner_clan");
            settlement.Position2D = new Vec2((float)e.Attribute("x"), (float)e.Attribute("y"));
            settlement.GatePosition = settlement.Position2D;
            if (e.Attribute("terrain") != null)
            {
                MapScene map = Campaign.Current.MapSceneWrapper;
                map.FaceTerrainTypes[map.GetFaceAt(settlement.Position2D)] = Enum.Parse<TerrainType>(Str(e, "terrain"));
            }
            settlement.Militia = (float?)e.Attribute("militia") ?? 0f;
            if (settlement.Town != null)
            {
                Town town = settlement.Town;
                town.Prosperity = (float?)e.Attribute("prosperity") ?? 0f;
                town.Loyalty = (float?)e.Attribute("loyalty") ?? 50f;
                town.Security = (float?)e.Attribute("security") ?? 50f;
                town.FoodStocks = (float?)e.Attribute("food") ?? 0f;
                town.WallLevel = (int?)e.Attribute("wall_level") ?? 1;
                settlement.MaxWallHitPoints = (float?)e.Attribute("wall_hp") ?? 0f;
                settlement.SettlementWallSectionHitPointsRatioList.AddRange(Enumerable.Repeat(1f, (int?)e.Attribute("wall_sections") ?? 0));
                town.ChangeGold((int?)e.Attribute("gold") ?? 0);
                town.Workshops.AddRange(e.Elements("Workshop").Select(w => new Workshop(settlement, Name(w), Ref<Hero>(w, "owner"))));
            }
            if (settlement.Village != null)
            {
                settlement.Village.Bound = Ref<Settlement>(e, "bound");
                settlement.Village.VillageType = new VillageType(Ref<ItemObject>(e, "production"));
                settlement.Village.Hearth = (float?)e.Attribute("hearth") ?? 0f;
            }
            if (settlement.Hideout != null)
            {
                settlement.Hideout.IsSpotted = Bool(e, "spotted");
            }
            settlement.LocationComplex = new LocationComplex(e.Elements("Location").Select(l => new Location(Str(l, "id"), Name(l), Name(l), 0, false, Bool(l, "inside"), "CanAlways", "CanAlways", "CanAlways", "CanAlways", (Str(l, "scenes") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries), null)).ToList());
            foreach (XElement a in e.Elements("Alley"))
            {
                Alley alley = new Alley(settlement, Name(a));
                alley.SetOwner(Ref<Hero>(a, "owner"));
                settlement.Alleys.Add(alley);
            }
            AddContents(settlement.Party, e);
        }

        private static void CreateParty(XElement e)
        {
            string id = Str(e, "id");
            Hero leader = Ref<Hero>(e, "leader");
            Clan clan = Ref<Clan>(e, "clan") ?? leader?.Clan;
            Settlement settlement = Ref<Settlement>(e, "settlement");
            Settlement home = Ref<Settlement>(e, "home") ?? settlement;
            MobileParty party;
            switch (Str(e, "type"))
            {
                case "Main":
                case "Lord":
                    party = MobileParty.CreateParty(id, new WarPartyComponent(clan, leader));
                    break;
                case "Garrison":
                    party = MobileParty.CreateParty(id);
                    clan = clan ?? settlement.OwnerClan;
                    settlement.Town.GarrisonParty = party;
                    break;
                case "Bandit":
                    party = home.IsHideout ? BanditPartyComponent.CreateBanditParty(id, clan, home.Hideout, Bool(e, "boss")) : BanditPartyComponent.CreateLooterParty(id, clan, home, Bool(e, "boss"));
                    break;
                case "Caravan":
                    party = CaravanPartyComponent.CreateCaravanParty(Ref<Hero>(e, "owner"), home, true);
                    party.StringId = id;
                    clan = clan ?? party.ActualClan;
                    break;
                default:
                    throw new InvalidDataException("Party '" + id + "' has an unknown type");
            }
            if (Str(e, "type") == "Main")
            {
                MobileParty.MainParty = party;
            }
            party.ActualClan = clan;
            if (leader != null)
            {
                party.MemberRoster.AddToCounts(leader.CharacterObject, 1, true);
            }
            if (e.Attribute("x") != null)
            {
                party.Position2D = new Vec2((float)e.Attribute("x"), (float)e.Attribute("y"));
            }
            else if (home != null)
            {
                party.Position2D = home.GatePosition;
            }
            party.CurrentSettlement = settlement;
            if (e.Attribute("engage") != null)
            {
                party.Ai.SetMoveEngageParty(MobileParty.All.First(p => p.StringId == Str(e, "engage")));
            }
            else if (party.IsBandit && settlement == null)
            {
                // A bandit party on the map patrols around its home.
                party.Ai.SetMovePatrolAroundSettlement(home);
            }
            party.PartyTradeGold = (int?)e.Attribute("gold") ?? 0;
            AddContents(party.Party, e);
        }

        // <Troop id count wounded/>, <Prisoner id count/> and <Item id count/> of a party or settlement.
        // A hero held as a prisoner becomes one.
        private static void AddContents(PartyBase party, XElement e)
        {
            foreach (XElement t in e.Elements("Troop"))
            {
                party.MemberRoster.AddToCounts(Ref<CharacterObject>(t, "id"), (int?)t.Attribute("count") ?? 1, false, (int?)t.Attribute("wounded") ?? 0);
            }
            foreach (XElement p in e.Elements("Prisoner"))
            {
                CharacterObject prisoner = Ref<CharacterObject>(p, "id");
                party.PrisonRoster.AddToCounts(prisoner, (int?)p.Attribute("count") ?? 1);
                prisoner.HeroObject?.ChangeState(Hero.CharacterStates.Prisoner);
            }
            foreach (XElement i in e.Elements("Item"))
            {
                party.ItemRoster.AddToCounts(Ref<ItemObject>(i, "id"), (int?)i.Attribute("count") ?? 1);
            }
        }

        private static IFaction Faction(string id)
        {
            return (IFaction)MBObjectManager.Instance.GetObject<Kingdom>(id) ?? Find<Clan>(id);
        }

        private static string Str(XElement e, string name)
        {
            return (string)e.Attribute(name);
        }

        private static bool Bool(XElement e, string name)
        {
            return (bool?)e.Attribute(name) ?? false;
        }

        private static TextObject Name(XElement e)
        {
            return new TextObject(Str(e, "name") ?? Str(e, "id"));
        }

        private static T Ref<T>(XElement e, string name) where T : MBObjectBase
        {
            string id = Str(e, name);
            return id == null ? null : Find<T>(id);
        }

        private static T Find<T>(string id) where T : MBObjectBase
        {
            return MBObjectManager.Instance.GetObject<T>(id) ?? throw new InvalidDataException(typeof(T).Name + " '" + id + "' is not defined");
        }
    }
}
