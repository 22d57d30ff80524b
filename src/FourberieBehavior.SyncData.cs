/*
 * Hands each lasting field of the behavior to the campaign's data store, one keyed call per field.
 * Bannerlord runs this same method both when saving and when loading. Passing each field by ref
 * lets one line both write the value out and read it back.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Saves and loads the module's lasting state: the static fields that DataDeleteEx resets,
        /// the emissary stash, the scheme targets and the gear kept during a disguise or an escape.
        /// Each field has its own fixed key, so saves find it again. FourbGameMgt's migration
        /// markers, keys 10000 and 10001, travel in _crimeValue.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            // The string key, not the field's name, is what the save holds. Each key here spells
            // its field's name, but a field can be renamed without touching saves only as long as
            // its key string stays as it is. A changed key no longer matches the values written
            // under the old one.
            dataStore.SyncData("_crimeValue", ref _crimeValue);
            dataStore.SyncData("_stringHeroDico", ref _stringHeroDico);
            dataStore.SyncData("_stringIntDico", ref _stringIntDico);
            dataStore.SyncData("_stringClanDico", ref _stringClanDico);
            dataStore.SyncData("_supportedBandits", ref _supportedBandits);
            dataStore.SyncData("_assignedGl", ref _assignedGl);
            dataStore.SyncData("_campaignTimeDictio", ref _campaignTimeDictio);
            // The seven per-town timing entries from here down each need their own line and key. A
            // new per-town timer left out of this list keeps its value only until the game is
            // reloaded.
            dataStore.SyncData("_townScamTiming", ref _townScamTiming);
            dataStore.SyncData("_townTributeTiming", ref _townTributeTiming);
            dataStore.SyncData("_townExtoTiming", ref _townExtoTiming);
            dataStore.SyncData("_townRobTiming", ref _townRobTiming);
            dataStore.SyncData("_townInsuScamTiming", ref _townInsuScamTiming);
            dataStore.SyncData("_townCarambushTiming", ref _townCarambushTiming);
            dataStore.SyncData("_townDomiTiming", ref _townDomiTiming);
            dataStore.SyncData("_lastVisitSetAlley", ref _lastVisitSetAlley);
            dataStore.SyncData("_larcenyDailyTiming", ref _larcenyDailyTiming);
            dataStore.SyncData("_larcenyJobsTiming", ref _larcenyJobsTiming);
            dataStore.SyncData("_InfiltrationAlertTiming", ref _InfiltrationAlertTiming);
            dataStore.SyncData("_partnerRecomList", ref _partnerRecomList);
            dataStore.SyncData("_territoryList", ref _territoryList);
            dataStore.SyncData("_partnershipList", ref _partnershipList);
            dataStore.SyncData("_banditsFollowers", ref _banditsFollowers);
            dataStore.SyncData("_crimebase", ref _crimebase);
            dataStore.SyncData("_crimebprty", ref _crimebprty);
            dataStore.SyncData("_crimebstash", ref _crimebstash);
            dataStore.SyncData("_stash", ref _stash);
            dataStore.SyncData("_FourbParty", ref _FourbParty);
            dataStore.SyncData("_agentsParty", ref _agentsParty);
            dataStore.SyncData("_insucaraF", ref _insucaraF);
            dataStore.SyncData("_insubandF", ref _insubandF);
            dataStore.SyncData("_catchbandF", ref _catchbandF);
            dataStore.SyncData("_gangLeader", ref _gangLeader);
            dataStore.SyncData("_extovillage", ref _extovillage);
            dataStore.SyncData("_robcastle", ref _robcastle);
            dataStore.SyncData("_kingval", ref _kingval);
            dataStore.SyncData("_clanval", ref _clanval);
            dataStore.SyncData("_clanval2", ref _clanval2);
            dataStore.SyncData("_equipbckup", ref _equipbckup);
            dataStore.SyncData("_equipbckup2", ref _equipbckup2);
        }
    }
}
