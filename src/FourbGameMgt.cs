/*
 * Checks the loaded game when a save is opened. It warns in red when one of eight campaign models
 * comes from another assembly and derives from a non-abstract class, and asks for a load order
 * change. It also migrates state kept in FourberieBehavior's static dictionaries, guarded by
 * marker keys so each step runs only while its key is absent. The behavior saves no data of its
 * own.
 */
using Fourberie;
using SandBox;
using System;
using System.Collections.Generic;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Siege;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public class FourbGameMgt : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            // Only game loads are handled, so a new campaign gets neither the model checks nor the
            // migration.
            CampaignEvents.OnGameLoadedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(OnGameLoaded));
        }

        private void OnGameLoaded(CampaignGameStarter obj)
        {
            if(Campaign.Current != null)
            {
                // Each model is passed to ValidateGameModel one by one; the order only sets the
                // order of the warnings.
                this.ValidateGameModel(Campaign.Current.Models.ClanFinanceModel);
                this.ValidateGameModel(Campaign.Current.Models.CrimeModel);
                this.ValidateGameModel(Campaign.Current.Models.SettlementLoyaltyModel);
                this.ValidateGameModel(Campaign.Current.Models.SettlementSecurityModel);
                this.ValidateGameModel(Campaign.Current.Models.MobilePartyFoodConsumptionModel);
                this.ValidateGameModel(Campaign.Current.Models.SettlementAccessModel);
                this.ValidateGameModel(Campaign.Current.Models.PartyHealingModel);
                this.ValidateGameModel(Campaign.Current.Models.ItemDiscardModel);
            }

            //blitz fix
            //1.2.8.4 save structure isn't compatible with the previous architecture, a message is triggered to inform it's a new beginning
            if (!FourberieBehavior._crimeValue.ContainsKey(10000))
            {
                // Key 10000 is the marker for this block; it is added at the end, so on later
                // loads of a game that kept the dictionary the block is skipped.
                FourberieBehavior.AbortScheme(7); //mariage only
                FourberieBehavior.AbortScheme(8); //serrebite only
                FourberieBehavior.ContractAborted(false, 0); //all contract aborted
                // Removing an absent key does nothing, so saves without these entries pass through
                // unchanged.
                FourberieBehavior._crimeValue.Remove(97);  //FourbYouthfulRetirementMessageSent
                FourberieBehavior._crimeValue.Remove(101); //FourbRybalkaPitFighterCounter
                FourberieBehavior._crimeValue.Remove(102); //FourbRybalkaStableBonus
                FourberieBehavior._crimeValue.Remove(103); //FourbRybalkaPatronChoice
                FourberieBehavior._crimeValue.Remove(105); //FourbRybalkaPatronStatus
                FourberieBehavior._stringHeroDico.Clear(); //Cleaning HeroDic
                // Add would throw on an existing key, but the guard above ensures the key is
                // absent here.
                FourberieBehavior._crimeValue.Add(10000, 1); //new structure ready message
                // A modal inquiry with a single "Okay" button and no actions, so it only informs
                // the player.
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=noTXT}FOURBERIE update", null).ToString(), new TextObject("{=noTXT}Small change to the saving method has been done with v1.2.8.4{newline}Features that are impacted on any ongoing save:{newline}*All schemes are canceled, no refund possible{newline}*Ongoing contract is canceled, wait for the next offer{newline}*Any ongoing larceny job is canceled{newline}*Pit fights stable and patron are reset{newline}*Paymaster and Enforcer need to be reassigned{newline}Sorry, it is the only way to avoid breaking the save compatibility", null).ToString(), true, false, new TextObject("{=FoCom01}Okay", (Dictionary<string, object>)null).ToString(), "", (Action)null, (Action)null, "", 0f, (Action)null, null, null), false, false);
            }

            //blitz fix
            //1.2.9.0 save structure isn't compatible with the previous architecture, it's been completly reworked
            if (!FourberieBehavior._crimeValue.ContainsKey(10001))
            {
                // This marker is checked on its own. A save that runs the block above in this load
                // also clears the clan dictionary here.
                FourberieBehavior._stringClanDico.Clear(); //Cleaning ClanDic
                FourberieBehavior._crimeValue.Add(10001, 1); //new structure ready message
            }

        }

        /// <summary>
        /// Warns only when the model's type comes from another assembly and its base type is
        /// concrete. A type from this assembly, or one built directly on an abstract base, gives no
        /// message.
        /// </summary>
        private void ValidateGameModel(GameModel model)
        {
            if (model.GetType().Assembly == base.GetType().Assembly)
            {
                return;
            }
            else if (!model.GetType().BaseType.IsAbstract)
            {
                // The text names the model and both assemblies, asking for this behavior's
                // assembly to load below the model's assembly.
                TextObject textObject = new TextObject("{=NoTXT}" + model.ToString() + ": Please move " + base.GetType().Assembly.GetName().Name + " below " + model.GetType().Assembly.GetName().Name + " in your load order to ensure mod compatibility", null);
                InformationManager.DisplayMessage(new InformationMessage(textObject.ToString(), Colors.Red));
            }
        }

        /// <summary>
        /// Empty on purpose in effect: the migrated data lives in FourberieBehavior, not here.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
