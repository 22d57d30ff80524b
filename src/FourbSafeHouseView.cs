/*
 * Shows a score HUD for a bout that counts damage instead of kills. The mission view adds a
 * "FourbDuelHUD" Gauntlet layer only in a campaign (or when no game is current), outside a
 * banditry mission, and only when crime value key 550 holds 0. While key 551 exists, each hit adds
 * its damage to the player's or the opponent's static tally, restores both fighters to full health
 * and pushes the tallies to the view model. A mission mode change resets the tallies, takes the
 * target score from key 551 and the opponent's name from the target agent. Scores live in static
 * fields, so they are shared between view and view model and carry over between instances.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.ScreenSystem;

namespace Fourberie;

[DefaultView]
public class FourbSafeHouseMissionView : MissionView
{
    public override void OnBehaviorInitialize()
    {
        if (Game.Current == null || Game.Current.GameType is Campaign)
        {
            // Key 550 must exist and hold 0, so a missing key or any other value leaves the HUD
            // off and _dataSource null.
            if (FourberieBehavior._isBanditryMission == false)
            {
                if (FourberieBehavior._crimeValue.TryGetValue(550, out int run) && run == 0)
                {
                    base.OnBehaviorInitialize();
                    _dataSource = new FourbSafeHouseDataSourceVM(base.Mission);
                    // The layer is added at order 68.
                    _layer = new GauntletLayer(68, "GauntletLayer");
                    this._movie = this._layer.LoadMovie("FourbDuelHUD", _dataSource);
                    base.MissionScreen.AddLayer(_layer);
                }
            }
        }
    }

    public override void OnMissionScreenFinalize()
    {
        // Teardown runs only if initialization built the HUD, and the base call is inside this
        // check too.
        if (_dataSource != null)
        {
            base.OnMissionScreenFinalize();
            base.MissionScreen.RemoveLayer(_layer);
            _movie = null;
            _layer = null;
            _dataSource = null;
        }
    }

    public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
    {
        if (_dataSource != null)
        {
            if (FourberieBehavior._crimeValue.TryGetValue(551, out int run))
            {
                base.OnAgentHit(affectedAgent, affectorAgent, in affectorWeapon, in blow, in attackCollisionData);
                // Hits count only if the attacker is active; any attacker that is not the player
                // counts for the opponent, so player hits of 30 and 12 against one of 20 give 42
                // to 20.
                if (affectorAgent != null && affectorAgent.IsActive())
                {
                    if (affectorAgent.IsMainAgent)
                    {
                        _playerScore = _playerScore + blow.InflictedDamage;
                    }
                    else
                    {
                        _oppoScore = _oppoScore + blow.InflictedDamage;
                    }
                    // Both fighters are set back to their base health limit after each counted
                    // hit, so the bout is decided by the tallies rather than by health.
                    FourberieBehavior._asstarget.Health = FourberieBehavior._asstarget.BaseHealthLimit;
                    Agent.Main.Health = Agent.Main.BaseHealthLimit;
                }
                // The view model refresh runs for every hit while key 551 exists, including hits
                // with no active attacker.
                _dataSource.UpdateHit();
            }
        }
    }

    public override void OnMissionModeChange(MissionMode oldMissionMode, bool atStart)
    {
        if (_dataSource != null)
        {
            base.OnMissionModeChange(oldMissionMode, atStart);
            if (FourberieBehavior._crimeValue.TryGetValue(551, out int run))
            {
                // With key 551 present, a mode change starts a new count against the current
                // target.
                _oppoName = FourberieBehavior._asstarget.Name;
                _dataSource.UpdateStart();
            }
            // Visibility is refreshed on every mode change, whether or not key 551 exists.
            _dataSource.OnMissionModeChanged(Mission);
        }
    }
    private GauntletLayer? _layer;

    private IGauntletMovie? _movie;

    private FourbSafeHouseDataSourceVM? _dataSource;

    /// <summary>
    /// Static fields, shared with FourbSafeHouseDataSourceVM, which copies them in UpdateHit and
    /// resets them in UpdateStart.
    /// </summary>
    public static string _oppoName;

    public static int _playerScore = 0;

    public static int _oppoScore = 0;
}

public class FourbSafeHouseDataSourceVM : ViewModel
{
    public FourbSafeHouseDataSourceVM(Mission mission)
    {
        // Without key 550 the constructor sets nothing, and the properties keep whatever the
        // static backing fields hold.
        if (FourberieBehavior._crimeValue.TryGetValue(550, out int run))
        {
            this._mission = mission;
            this.MainScore = 0;
            this.OppoScore = 0;
            this.MaxScore = 0;
            // Shows a placeholder name until UpdateStart sets the real one.
            this.OppoName = ("Opponent");
            this.OnMissionModeChanged(mission);
        }
    }

    public void OnMissionModeChanged(Mission mission)
    {
        MissionMode missionMode = mission.Mode;
        // The HUD shows only in Battle or Stealth mode.
        this.IsVisible = (missionMode == MissionMode.Battle || missionMode == MissionMode.Stealth);
    }

    [DataSourceProperty]
    public int MainScore
    {
        // Like the other setters here, this one raises a change notification only when the value
        // differs.
        get
        {
            return _mainScoreVM;
        }
        set
        {
            if (value != _mainScoreVM)
            {
                _mainScoreVM = value;
                base.OnPropertyChangedWithValue(value, "MainScore");
            }
        }
    }

    [DataSourceProperty]
    public int OppoScore
    {
        get
        {
            return _oppoScoreVM;
        }
        set
        {
            if (value != _oppoScoreVM)
            {
                _oppoScoreVM = value;
                base.OnPropertyChangedWithValue(value, "OppoScore");
            }
        }
    }

    [DataSourceProperty]
    public int MaxScore
    {
        get
        {
            return _maxScoreVM;
        }
        set
        {
            if (value != _maxScoreVM)
            {
                _maxScoreVM = value;
                base.OnPropertyChangedWithValue(value, "MaxScore");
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
            return _oppoNameVM;
        }
        set
        {
            if (value != _oppoNameVM)
            {
                _oppoNameVM = value;
                base.OnPropertyChangedWithValue(value, "OppoName");
            }
        }
    }

    [DataSourceProperty]
    public string MainAgentNameStr
    {
        get
        {
            // Read each time from the main hero, with no change notification.
            return TaleWorlds.CampaignSystem.Hero.MainHero.Name.ToString();
        }
    }

    public void UpdateHit()
    {
        this.MainScore = FourbSafeHouseMissionView._playerScore;
        this.OppoScore = FourbSafeHouseMissionView._oppoScore;
    }

    public void UpdateStart()
    {
        FourbSafeHouseMissionView._playerScore = 0;
        FourbSafeHouseMissionView._oppoScore = 0;
        // UpdateStart is called from the view only after key 551 was found, so this lookup has a
        // value; for example, a key value of 100 shows 100 as the score to reach.
        this.MaxScore = FourberieBehavior._crimeValue[551];
        this.MainScore = 0;
        this.OppoScore = 0;
        this.OppoName = FourbSafeHouseMissionView._oppoName;
    }

    private Mission _mission;

    /// <summary>
    /// The backing fields are static, so a new view model starts with the previous values, and
    /// setting 0 raises a change only if the old value was not 0.
    /// </summary>
    public static int _mainScoreVM = 0;

    public static int _oppoScoreVM = 0;

    public static string _oppoNameVM;

    public static int _maxScoreVM = 0;

    private bool _isVisible;
}
