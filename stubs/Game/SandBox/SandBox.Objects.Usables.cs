// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace SandBox.Objects.Usables
{
    // A stand where a musician plays an instrument at a playback rate.
    public class PlayMusicPoint : StandingPoint
    {
        public InstrumentData Instrument { get; private set; }

        public float PlaybackRate { get; private set; } = 1f;

        public bool IsPlaying { get; private set; }

        public void ChangeInstrument(Tuple<InstrumentData, float> instrument)
        {
            Instrument = instrument.Item1;
            PlaybackRate = instrument.Item2;
            IsPlaying = HasUser;
        }

        public void EndLoop()
        {
            IsPlaying = false;
        }
    }
}
