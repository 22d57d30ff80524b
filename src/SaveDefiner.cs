/*
 * Registers types with the save system under the base id passed to its constructor. It registers
 * FourberieBehavior as class 1, plus each generic dictionary and list type that the saved data
 * uses.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;

namespace Fourberie
{
    public class SaveDefiner : SaveableTypeDefiner
    {
        public SaveDefiner()
            : base(46494649)
        {
        }

        protected override void DefineClassTypes()
        {
            // FourberieBehavior is the only class registered here.
            AddClassDefinition(typeof(FourberieBehavior), 1);
        }

        protected override void DefineContainerDefinitions()
        {
            // Each container type listed here can be saved, and a saved field of a dictionary or
            // list type not listed would need its own line.
            ConstructContainerDefinition(typeof(Dictionary<Town, CampaignTime>));
            ConstructContainerDefinition(typeof(Dictionary<int, Hero>));
            ConstructContainerDefinition(typeof(Dictionary<CultureObject, int>));
            ConstructContainerDefinition(typeof(Dictionary<Hero, Settlement>));
            ConstructContainerDefinition(typeof(Dictionary<Settlement, Hero>));
            ConstructContainerDefinition(typeof(Dictionary<int, int>));
            ConstructContainerDefinition(typeof(Dictionary<int, CampaignTime>));
            ConstructContainerDefinition(typeof(Dictionary<string, int>));
            ConstructContainerDefinition(typeof(Dictionary<string, string>));
            ConstructContainerDefinition(typeof(Dictionary<string, Hero>));
            ConstructContainerDefinition(typeof(Dictionary<string, CampaignTime>));
            ConstructContainerDefinition(typeof(List<string>));
            ConstructContainerDefinition(typeof(List<MobileParty>));
		}

	}
}
