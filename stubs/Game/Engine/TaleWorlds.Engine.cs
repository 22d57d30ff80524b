// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Engine
{
    public class GameEntity
    {
    }

    public class SoundEvent
    {
    }

    public enum BodyFlags
    {
    }

    public static class SoundManager
    {
    }
}
