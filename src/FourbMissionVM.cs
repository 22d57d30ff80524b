/*
 * Holds the data for a duel HUD that shows the player's health, an opponent's health and the
 * opponent's name. The values live in static fields, so every instance shares them and a new
 * instance starts from whatever the last one left. FourbMissionView fills its own static fields
 * first and then calls UpdateHit or UpdateStart. These copy the values in through the property
 * setters, so the bound UI is notified. Visibility follows the mission mode.
 */
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public class FourbMissionVM : ViewModel
    {
        public static int _mainHealthVM;
        public static int _oppoHealthVM;
        public static string _oppoNameVM;
        public FourbMissionVM(Mission mission)
        {
            int num;
			// Without key 550 in _crimeValue the view model is left unfilled, and IsVisible stays
			// false.
			if (FourberieBehavior._crimeValue.TryGetValue(550, out num))
			{
                this._mission = mission;
                // Starts from maximum health limits rather than current health, and later updates
                // replace these with values computed by FourbMissionView.
                this.MainHealth = (int)Agent.Main.BaseHealthLimit;
                bool flag = FourberieBehavior._asstarget != null;
                if (flag)
                {
                    this.OppoHealth = (int)FourberieBehavior._asstarget.BaseHealthLimit;
                }
                else
                {
                    // With no target agent, the opponent's health starts at 100.
                    this.OppoHealth = 100;
                }
                this.OppoName = "Opponent";
                this.OnMissionModeChanged(mission);
            }
        }

        public void OnMissionModeChanged(Mission mission)
        {
            MissionMode mode = mission.Mode;
            // Any mode other than Battle or Stealth hides the HUD.
            this.IsVisible = (mode == MissionMode.Battle || mode == MissionMode.Stealth);
        }

        [DataSourceProperty]
        public int MainHealth
        {
            get
            {
                return FourbMissionVM._mainHealthVM;
            }
            set
            {
                // Notifies only on a real change, and because the field is static, assigning the
                // value a previous instance left behind raises no notification.
                if (value != FourbMissionVM._mainHealthVM)
                {
                    FourbMissionVM._mainHealthVM = value;
                    base.OnPropertyChangedWithValue(value, "MainHealth");
                }
            }
        }

        [DataSourceProperty]
        public int OppoHealth
        {
            get
            {
                return FourbMissionVM._oppoHealthVM;
            }
            set
            {
                if (value != FourbMissionVM._oppoHealthVM)
                {
                    FourbMissionVM._oppoHealthVM = value;
                    base.OnPropertyChangedWithValue(value, "OppoHealth");
                }
            }
        }

        [DataSourceProperty]
        public bool IsVisible
        {
            get
            {
                return this._isVisible;
            }
            set
            {
                if (value != this._isVisible)
                {
                    this._isVisible = value;
                    base.OnPropertyChangedWithValue(value, "IsVisible");
                }
            }
        }

        [DataSourceProperty]
        public string OppoName
        {
            get
            {
                return FourbMissionVM._oppoNameVM;
            }
            set
            {
                if (value != FourbMissionVM._oppoNameVM)
                {
                    FourbMissionVM._oppoNameVM = value;
                    base.OnPropertyChangedWithValue<string>(value, "OppoName");
                }
            }
        }

        [DataSourceProperty]
        public string MainAgentNameStr
        {
            get
            {
                return Agent.Main.Name;
            }
        }

        public void UpdateHit()
        { 
            this.MainHealth = FourbMissionView._mainHealth;
            this.OppoHealth = FourbMissionView._oppoHealth;
        }

        /// <summary>
        /// Unlike UpdateHit, this also refreshes the opponent name, and FourbMissionView calls it
        /// on mode changes rather than on each hit.
        /// </summary>
        public void UpdateStart()
        {
            this.MainHealth = FourbMissionView._mainHealth;
            this.OppoHealth = FourbMissionView._oppoHealth;
            this.OppoName = FourbMissionView._oppoName;
        }


        private Mission _mission;

        private bool _isVisible;
    }
}
