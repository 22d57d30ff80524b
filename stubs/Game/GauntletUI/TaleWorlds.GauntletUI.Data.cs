// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.GauntletUI.Data
{
    public interface IGauntletMovie
    {
        string MovieName { get; }

        ViewModel DataSource { get; }
    }
}
