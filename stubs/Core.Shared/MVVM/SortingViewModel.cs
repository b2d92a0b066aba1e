// Stand-in for the maker's shared library: sorting state of a list and the scrolling preview.
using System;
using System.ComponentModel;
using System.Linq;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;

namespace Core.Shared.Utilities.MVVM
{
    /// <summary>
    /// One key of a fixed set sorts the list, ascending or descending.
    /// </summary>
    public class SortingViewModel : ViewModelBase
    {
        public SortingViewModel()
        {
            SortingKeys = Array.Empty<string>();
        }

        public SortingViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, string[] sortingKeys)
            : base(disposeStack, uiDispatcher)
        {
            SortingKeys = sortingKeys;
            SortingKey = sortingKeys.FirstOrDefault();
        }

        public string[] SortingKeys { get; }

        public string SortingKey
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }

        public bool Descending
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        /// <summary>
        /// The direction of the key that sorts, null for every other key.
        /// </summary>
        protected ListSortDirection? GetListSortDirection(string key)
            => key == SortingKey ? (Descending ? ListSortDirection.Descending : ListSortDirection.Ascending) : null;

        /// <summary>
        /// A direction makes the key the one that sorts; null and unknown keys change nothing.
        /// </summary>
        protected void ApplyListSortDirection(string key, ListSortDirection? direction)
        {
            if (direction == null || !SortingKeys.Contains(key))
                return;

            Descending = direction == ListSortDirection.Descending;
            SortingKey = key;
            RaiseAllPropertiesChangedEvent();
        }
    }

    /// <summary>
    /// What a deferred scroll would show: the item at the thumb's position.
    /// </summary>
    public class ScrollingPreviewData<T>
    {
        public T Item { get; set; }

        public int Index { get; set; }

        public int Count { get; set; }
    }
}
