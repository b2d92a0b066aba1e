// Stand-in for the maker's shared library: one count shared by several owners, with a limit.
using System.Threading;

namespace Core.Shared.Utilities.Generics
{
    /// <summary>
    /// The entries in memory of all plugins together; Limit caps them.
    /// </summary>
    public sealed class CompositeCounter
    {
        private int count;

        public int Limit { get; set; } = int.MaxValue;

        public int Count => Volatile.Read(ref count);

        /// <summary>
        /// Counts one more unless the limit is reached; false then.
        /// </summary>
        public bool TryIncrement()
        {
            while (true)
            {
                var current = Volatile.Read(ref count);
                if (current >= Limit)
                    return false;
                if (Interlocked.CompareExchange(ref count, current + 1, current) == current)
                    return true;
            }
        }

        public void Decrement(int amount) => Interlocked.Add(ref count, -amount);
    }
}
