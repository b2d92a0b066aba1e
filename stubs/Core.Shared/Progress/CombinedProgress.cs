// Stand-in for the maker's shared library: one progress made of the progress of several items.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Shared.Interfaces.Progress;

namespace Core.Shared.Utilities.Progress
{
    /// <summary>
    /// Reports the average percentage of its items each time one of them progresses.
    /// </summary>
    public sealed class CombinedProgress<T>
    {
        private readonly Dictionary<T, int> percentages = new Dictionary<T, int>();
        private readonly Action<ProgressDetails> setProgress;

        public CombinedProgress(Action<ProgressDetails> setProgress)
        {
            this.setProgress = setProgress;
        }

        public void AddItem(T item)
        {
            lock (percentages)
            {
                percentages[item] = 0;
            }
        }

        public void Update(T item, int percentage)
        {
            double average;
            lock (percentages)
            {
                percentages[item] = percentage;
                average = percentages.Values.Average();
            }

            setProgress(new ProgressDetails { Percentage = average });
        }
    }
}
