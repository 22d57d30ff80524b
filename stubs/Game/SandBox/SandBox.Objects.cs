// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace SandBox.Objects
{
    public class MusicianGroup
    {
    }
}
