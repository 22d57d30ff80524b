// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;

namespace Launcher
{
    // The host's part: starts the game stand-in as the game starts, loads the modules, and runs
    // one typed command at a time (Execute returns what the command printed).
    public sealed partial class Host
    {
        // As in the game, a process loads each sub-module once: a later start (tests) reuses it.
        private static readonly Dictionary<string, MBSubModuleBase> LoadedOnce = new Dictionary<string, MBSubModuleBase>();

        private Host()
        {
            _commands = CreateCommands();
        }

        public string Root { get; private set; }

        public List<string> ModuleFolders { get; } = new List<string>();

        public List<Assembly> ModuleAssemblies { get; } = new List<Assembly>();

        public List<MBSubModuleBase> SubModules { get; } = new List<MBSubModuleBase>();

        public Game Game { get; private set; }

        public Campaign Campaign { get; private set; }

        public CampaignGameStarter Starter { get; private set; }

        public bool HasQuit { get; private set; }

        // Loads every module, builds the world and starts a new campaign on the map.
        public static Host Start(bool homesteads = false)
        {
            Host host = new Host();
            host.Root = BasePath.Name;
            ResetHostState();
            host.FindModules(homesteads);
            foreach (string folder in host.ModuleFolders)
            {
                host.LoadModule(folder);
            }
            SaveStore.LoadDefiners(host.ModuleAssemblies);
            host.StartCampaign();
            return host;
        }

        // A second start in one process (tests) begins from an empty host.
        private static void ResetHostState()
        {
            SandBox.SandBoxMissions.DropOpenedMission();
            Mission.Current?.EndMission();
            if (PartyScreenManager.PartyScreenLogic != null)
            {
                PartyScreenManager.Cancel();
            }
            if (InventoryManager.IsOpen)
            {
                InventoryManager.Done();
            }
            if (MobileParty.MainParty != null)
            {
                PlayerEncounter.Finish();
            }
            PlayerEncounter.LocationEncounter = null;
            PlayerCaptivity.EndCaptivity();
            while (ScreenManager.TopScreen != null)
            {
                ScreenManager.PopScreen();
            }
            MBSubModuleBase.LoadedSubModules.Clear();
            Utilities.ModuleFolders.Clear();
            InformationManager.Messages.Clear();
            InformationManager.Inquiries.Clear();
            MobileParty.All.Clear();
            MobileParty.MainParty = null;
            MapEvent.ClearAll();
        }

        private void FindModules(bool homesteads)
        {
            string modules = Path.Combine(Root, "Modules");
            if (Directory.Exists(modules))
            {
                // Every folder under Modules that holds a SubModule.xml is loaded, sorted by
                // ordinal name. The game instead loads only the modules enabled in its launcher,
                // in the launcher's order.
                ModuleFolders.AddRange(Directory.GetDirectories(modules).Where(d => File.Exists(Path.Combine(d, "SubModule.xml"))).OrderBy(d => d, StringComparer.Ordinal));
            }
            if (homesteads)
            {
                ModuleFolders.Add(Path.Combine(Root, "stubs", "Homesteads"));
            }
            Utilities.ModuleFolders.AddRange(ModuleFolders);
        }

        // Reads the module's SubModule.xml: each sub-module's DLL is loaded from the launcher's
        // folder, its class created and OnSubModuleLoad called.
        private void LoadModule(string folder)
        {
            XDocument document = XDocument.Load(Path.Combine(folder, "SubModule.xml"));
            foreach (XElement subModule in document.Descendants("SubModule"))
            {
                string dllName = subModule.Element("DLLName")?.Attribute("value")?.Value;
                string typeName = subModule.Element("SubModuleClassType")?.Attribute("value")?.Value;
                if (dllName == null || typeName == null)
                {
                    continue;
                }
                // The DLL name is joined to the launcher's own folder. The game instead loads a
                // sub-module's DLL from the bin folder inside that module's own folder.
                Assembly assembly = LoadAssembly(Path.Combine(AppContext.BaseDirectory, dllName));
                if (!ModuleAssemblies.Contains(assembly))
                {
                    ModuleAssemblies.Add(assembly);
                }
                if (!LoadedOnce.TryGetValue(typeName, out MBSubModuleBase instance))
                {
                    instance = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(typeName, true), true);
                    LoadedOnce.Add(typeName, instance);
                    CallProtected(instance, "OnSubModuleLoad");
                }
                SubModules.Add(instance);
                MBSubModuleBase.LoadedSubModules.Add(instance);
            }
        }

        // An assembly already in the process (the launcher references the modules) is used as it is.
        private static Assembly LoadAssembly(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            return loaded ?? Assembly.LoadFrom(path);
        }

        private void StartCampaign()
        {
            MBObjectManager.Instance = new MBObjectManager();
            Campaign = new Campaign(CampaignGameMode.Campaign);
            Game = new Game(Campaign, MBObjectManager.Instance);
            WorldLoader.Load(Path.Combine(Root, "stubs", "Game", "World"), ModuleFolders);
            // The game's text variable for the player ({PLAYER.NAME} in texts).
            TaleWorlds.Localization.MBTextManager.SetTextVariable("PLAYER", new TaleWorlds.Localization.TextObject(Hero.MainHero.Name.ToString()).SetTextVariable("NAME", Hero.MainHero.Name));
            Starter = new CampaignGameStarter(Campaign.GameMenuManager, Campaign.ConversationManager, Campaign.Models);
            foreach (GameModel model in DefaultGameModels.Create())
            {
                Starter.AddModel(model);
            }
            foreach (MBSubModuleBase subModule in SubModules)
            {
                CallProtected(subModule, "OnGameStart", Game, Starter);
            }
            foreach (CampaignBehaviorBase behavior in Starter.CampaignBehaviors.ToList())
            {
                behavior.RegisterEvents();
            }
            CampaignEventDispatcher.Instance.OnNewGameCreated(Starter);
            CampaignEventDispatcher.Instance.OnSessionLaunched(Starter);
            CampaignEventDispatcher.Instance.OnAfterSessionLaunched(Starter);
            Game.GameStateManager.PushState(new MapState());
            ScreenManager.PushScreen(new MapScreen());
        }

        // One frame of the application: every sub-module's OnApplicationTick.
        private void ApplicationTick(float dt)
        {
            foreach (MBSubModuleBase subModule in SubModules)
            {
                CallProtected(subModule, "OnApplicationTick", dt);
            }
        }

        private static void CallProtected(MBSubModuleBase subModule, string method, params object[] args)
        {
            MethodInfo info = typeof(MBSubModuleBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                info.Invoke(subModule, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
