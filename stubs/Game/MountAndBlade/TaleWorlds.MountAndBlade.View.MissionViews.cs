// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade.View.Screens;

namespace TaleWorlds.MountAndBlade.View.MissionViews
{
    public abstract class MissionView : MissionBehavior
    {
        public MissionScreen MissionScreen { get; set; }

        public InputContext Input => MissionScreen?.Input;

        public virtual void OnMissionScreenInitialize()
        {
        }

        public virtual void OnMissionScreenTick(float dt)
        {
        }

        public virtual void OnMissionScreenFinalize()
        {
        }

        internal override void OnMissionScreenInitializeInternal()
        {
            OnMissionScreenInitialize();
        }

        internal override void OnMissionScreenTickInternal(float dt)
        {
            OnMissionScreenTick(dt);
        }

        internal override void OnMissionScreenFinalizeInternal()
        {
            OnMissionScreenFinalize();
        }
    }
}
