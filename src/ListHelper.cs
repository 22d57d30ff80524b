/*
 * Loads the mod settings and the recruitable-troop list from XML when PopulateTroopList is called.
 * Each file's path is chosen in steps: first the module folder, then a relative workshop folder
 * when the running assembly's location contains a given identifier, and finally a _perso file in
 * the Modules folder when that file exists. The settings go to Settings.Instance, and each troop
 * entry becomes a (culture, troop id) pair in the static _troopList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using TaleWorlds.Library;

namespace Fourberie
{
    public class ListHelper
    {
        
               public static void PopulateTroopList()
        {
            string configFilePath = Path.Combine(new string[]
            {
                BasePath.Name,
                "Modules",
                "Fourberie",
                "FourberieConfig.xml"
            });
            string troopFilePath = Path.Combine(new string[]
            {
                BasePath.Name,
                "Modules",
                "Fourberie",
                "ListRecruitable.xml"
            });
            string loc = Assembly.GetExecutingAssembly().Location.ToString();
            // When the assembly path contains this identifier, both files are read from a workshop
            // content folder through a path relative to the working directory.
            if (loc.Contains("2875710877"))
            {
               configFilePath = "../../../../workshop/content/261550/2875710877/FourberieConfig.xml";
            troopFilePath = "../../../../workshop/content/261550/2875710877/ListRecruitable.xml";
            }
            string configFileCustom = Path.Combine(new string[]
            {
                BasePath.Name,
                "Modules",
                "FourberieConfig_perso.xml"
            });
            string customRecruitFileSteam = Path.Combine(new string[]
            {
                BasePath.Name,
                "Modules",
                "ListRecruitable_perso.xml"
            });
            // The _perso files outrank both earlier locations. Each file is checked on its own, so
            // one can be overridden without the other.
            if (File.Exists(configFileCustom))
            {
                configFilePath = configFileCustom;
            }
            if (File.Exists(customRecruitFileSteam))
            {
                troopFilePath = customRecruitFileSteam;
            }
            Settings.Instance = SettingsLoader.LoadSettings(configFilePath);
            XmlSerializer ser = new XmlSerializer(typeof(TroopList));
            using (XmlReader baseNode = XmlReader.Create(troopFilePath))
            {
                // Moving to the content skips the XML declaration so that the reader starts at the
                // root element for deserialization.
                baseNode.MoveToContent();
                TroopList RecruitList = (TroopList)ser.Deserialize(baseNode);
                foreach (TroopElement troopElem in RecruitList.Troops)
                {
                    // Entries are appended to whatever _troopList already holds, so calling this
                    // again adds every pair a second time.
                    _troopList.Add(new Tuple<string, string>(troopElem.SettlementCulture, troopElem.TroopID));   
                }
            }
        }
        
        /// <summary>
        /// Each pair holds the settlement culture in Item1 and the troop id in Item2.
        /// </summary>
        public static List<Tuple<string, string>> _troopList = new List<Tuple<string, string>>();
        
    }
}
