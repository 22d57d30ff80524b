// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaleWorlds.Core
{
    // Collection helpers: random picks (an empty pick gives the default value) and emptiness.
    public static class Extensions
    {
        public static T GetRandomElement<T>(this IReadOnlyList<T> list)
        {
            return list.Count == 0 ? default : list[MBRandom.RandomInt(list.Count)];
        }

        public static T GetRandomElementWithPredicate<T>(this IReadOnlyList<T> list, Func<T, bool> predicate)
        {
            return list.Where(predicate).ToList().GetRandomElement();
        }

        public static T GetRandomElementInefficiently<T>(this IEnumerable<T> enumerable)
        {
            return enumerable.ToList().GetRandomElement();
        }

        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            return !enumerable.Any();
        }
    }
}
