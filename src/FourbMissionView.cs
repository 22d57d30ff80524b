/*
 * Shows a duel HUD on the mission screen. On initialize it creates a FourbMissionVM, loads the
 * "FourbDuelHUD" movie bound to it on a new Gauntlet layer and adds the layer, and on finalize it
 * removes the layer again. During the mission it reads the current health of the main agent and of
 * FourberieBehavior._asstarget, stores the values in static fields, and then tells the view model
 * to copy them in.
 */
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.MissionViews;

namespace Fourberie
{
    public class FourbMissionView : MissionView
    {
        public static int _mainHealth;
        public static int _oppoHealth;
        public static string _oppoName;

        public override void OnMissionScreenInitialize()
        {
            base.OnMissionScreenInitialize();
            this._dataSource = new FourbMissionVM(base.Mission);
            this._layer = new GauntletLayer(1, "GauntletLayer", false);
            this._movie = this._layer.LoadMovie("FourbDuelHUD", this._dataSource);
            base.MissionScreen.AddLayer(this._layer);
        }

        public override void OnMissionScreenFinalize()
        {
            base.OnMissionScreenFinalize();
            base.MissionScreen.RemoveLayer(this._layer);
            this._movie = null;
            this._layer = null;
            this._dataSource = null;
        }

        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
        {
            int num;
            // Key 551 in _crimeValue marks an active duel; without it hits leave the HUD untouched.
            if (FourberieBehavior._crimeValue.TryGetValue(551, out num))
            {
                base.OnAgentHit(affectedAgent, affectorAgent, affectorWeapon, blow, attackCollisionData);
                // Health is shown 200 below the agent's value, so an agent at 260 health shows 60.
                FourbMissionView._mainHealth = (int)Agent.Main.Health - 200;
                FourbMissionView._oppoHealth = (int)FourberieBehavior._asstarget.Health - 200;
                FourbMissionView._oppoName = FourberieBehavior._asstarget.Name;
                // The static fields must be written before this call, because UpdateHit reads
                // them.
                this._dataSource.UpdateHit();
            }
        }

        public override void OnMissionModeChange(MissionMode oldMissionMode, bool atStart)
        {
            base.OnMissionModeChange(oldMissionMode, atStart);
            FourbMissionVM dataSource = this._dataSource;
            // After finalize clears the data source, mode changes are skipped.
            if (dataSource != null)
            {
                int num;
                if (FourberieBehavior._crimeValue.TryGetValue(551, out num))
                {
                    FourbMissionView._mainHealth = (int)Agent.Main.Health - 200;
                    FourbMissionView._oppoHealth = (int)FourberieBehavior._asstarget.Health - 200;
                    FourbMissionView._oppoName = FourberieBehavior._asstarget.Name;
                    this._dataSource.UpdateStart();
                }
                // Visibility is refreshed on every mode change, whether or not key 551 is present.
                dataSource.OnMissionModeChanged(base.Mission);
            }
        }


        private GauntletLayer _layer;

        private IGauntletMovie _movie;

        private FourbMissionVM _dataSource;
    }
}
