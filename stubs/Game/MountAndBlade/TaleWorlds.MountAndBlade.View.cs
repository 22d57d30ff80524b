// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.MountAndBlade.View
{
    // Marks a mission view that every opened mission gets.
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultViewAttribute : Attribute
    {
    }
}
