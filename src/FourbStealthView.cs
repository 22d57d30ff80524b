/*
 * Adds a stealth HUD to campaign missions in settlement locations. It stays off for battles, the
 * arena, banditry missions and missions with key 910 or 900. It needs key 400 or 110 in
 * FourberieBehavior._crimeValue, and only the presence of the key matters. A non-null _dataSource
 * marks the HUD as active, and tick and finalize do nothing without it. Each active tick, pressing
 * Left Alt refreshes the shared _aggroStatusRefresh text, holding it sets _isVisibleAlt, and the
 * view model's hit state is updated.
 */
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.ScreenSystem;

namespace Fourberie
{
    [DefaultView]
    public class FourbStealthView : MissionView
    {
        /// <summary>
        /// Static text that FourbStealthVM.InfoText fills when Left Alt is pressed; it keeps the
        /// last value between presses.
        /// </summary>
        public static string _aggroStatusRefresh;
        /// <summary>
        /// True only while Left Alt is held, and set on every active tick.
        /// </summary>
        public static bool _isVisibleAlt;
        public override void OnBehaviorInitialize()
        {
            if (Game.Current != null && !(Game.Current.GameType is TaleWorlds.CampaignSystem.Campaign))
            {
                return;
            }
            else if (!FourberieBehavior._isBanditryMission && !FourberieBehavior._crimeValue.ContainsKey(910) && !FourberieBehavior._crimeValue.ContainsKey(900))
            {
                if (!(Mission.Current.IsFieldBattle || Mission.Current.IsSiegeBattle || Settlement.CurrentSettlement == null || CampaignMission.Current.Location == null || CampaignMission.Current.Location.StringId == "arena"))
                {
                    // The value read into missionton is not used; either key being present is
                    // enough.
                    if (FourberieBehavior._crimeValue.TryGetValue(400, out int missionton) || FourberieBehavior._crimeValue.TryGetValue(110, out missionton))
                    {
                        base.OnBehaviorInitialize();
                        _dataSource = new FourbStealthVM(base.Mission);
                        // The HUD gets its own Gauntlet layer at order 67, bound to the view model
                        // through the "FourbStealthHUD" movie.
                        _layer = new GauntletLayer(67, "GauntletLayer");
                        _movie = _layer.LoadMovie("FourbStealthHUD", _dataSource);
                        base.MissionScreen.AddLayer(_layer);
                    }
                }
            }
        }
        public override void OnMissionScreenFinalize()
        {
            if (_dataSource != null)
            {
                // The base finalize and layer removal run only when the HUD was created, matching
                // the guard in OnMissionScreenTick.
                base.OnMissionScreenFinalize();
                base.MissionScreen.RemoveLayer(_layer);
                _movie = null;
                _layer = null;
                _dataSource = null;
            }
        }
        public override void OnMissionScreenTick(float dt)
        {
            if (_dataSource != null)
            {
                base.OnMissionScreenTick(dt);
                // IsKeyPressed fires only on the tick the key goes down, so the info text is
                // rebuilt once per press rather than every frame.
                if (base.Input.IsKeyPressed(InputKey.LeftAlt))
                {
                    _aggroStatusRefresh = FourbStealthVM.InfoText();
                }
                _isVisibleAlt = base.Input.IsKeyDown(InputKey.LeftAlt);
                _dataSource.UpdateHit();
            }
        }
        private GauntletLayer _layer;
        private IGauntletMovie _movie;
        private FourbStealthVM _dataSource;
    }
}
