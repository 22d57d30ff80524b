// Stand-in for the game host: only what this project calls.
using System;
using TaleWorlds.Library;

namespace TaleWorlds.CampaignSystem
{
    // Something with a place on the campaign map (a settlement or a party).
    public interface IMapPoint
    {
        Vec2 Position2D { get; }
    }
}
