// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Extensions
{
    public static class Items
    {
        // Every item the object registry holds.
        public static MBList<ItemObject> All => MBObjectManager.Instance.GetObjectTypeList<ItemObject>();
    }
}
