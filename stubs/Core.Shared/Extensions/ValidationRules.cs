// Stand-in for the maker's shared library: picking an item that matches, with the empty instance as fallback.
using System;
using System.Collections.Generic;

namespace Core.Shared.Utilities.ValidationRules
{
    public static class MatchExtensions
    {
        /// <summary>
        /// The first match, or the shared empty instance of T when nothing matches.
        /// </summary>
        public static T FirstOrEmpty<T>(this IEnumerable<T> items, Func<T, bool> predicate) where T : new()
        {
            foreach (var item in items)
            {
                if (predicate(item))
                    return item;
            }

            return Empty<T>.Instance;
        }
    }
}
