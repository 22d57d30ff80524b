// Stand-in for the game host: only what this project calls.
using System;

namespace TaleWorlds.Library.CommandLineFunctionality
{
    // A console command: the host runs the method as "group.name" with the typed arguments.
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandLineArgumentFunctionAttribute : Attribute
    {
        public CommandLineArgumentFunctionAttribute(string name, string groupName)
        {
            Name = name;
            GroupName = groupName;
        }

        public string Name { get; }

        public string GroupName { get; }
    }
}
