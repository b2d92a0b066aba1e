/*
 * Keeps a list of favorite strings loaded from FavoritesConfigurationModel, adds the current value
 * of a shared property, and removes or selects entries. Selecting writes the entry back to that
 * property and closes the list. Command states are re-evaluated when the selection or the shared
 * value changes. Bound views show the list sorted, and it is copied back into the configuration
 * when the dispose stack runs.
 */
#nullable enable

using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Data;

using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Utilities.MVVM;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Process;

using Core.Tools.LogViewer.Configuration;

namespace Core.Tools.LogViewer.ViewModels
{
    public sealed class FavoritesViewModel : ViewModelBase
    {
        public ObservableCollectionEx<String> Items { get; } = new ();

        public String? SelectedItem
        {
            get => GetProperty<String?>();
            set => SetProperty(value, null, 
                               args =>
                               {
                                   InvalidateCommands();
                               });
        }

        public Boolean Show
        {
            get => GetProperty<Boolean>();
            set
            {
                if (value == false)
                {
                    UIDispatcher.Post(() => SetProperty(false), DispatcherPriority.Send);
                    return;
                }

                SetProperty(true);
            }
        }

        public ICommandEx CloseCommand { get; }
        public ICommandEx AddCommand { get; }
        public ICommandEx RemoveCommand { get; }
        public ICommandEx SelectCommand { get; }

        public FavoritesViewModel()
        {
            // Sample entries are added only in the designer; at runtime this constructor leaves
            // the list empty.
            if (HostingEnvironment.RunningInDesigner() == false) return;

            Items.Add(@"EPU");
            Items.Add(@"DMP | CameraOffloadService");
        }

        public FavoritesViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher,
            IViewModelProperty<String> favoritePropertyAccessor, FavoritesConfigurationModel configuration)
            : base(disposeStack, uiDispatcher)
        {
            Items.AddRange(configuration.Items);

            // A SortDescription with no property name sorts the strings themselves in ascending
            // order in bound views, while Items keeps insertion order.
            CollectionViewSource.GetDefaultView(Items).SortDescriptions.Add(new SortDescription());

            CloseCommand = CreateCommand(() => Show = false);
            AddCommand = CreateCommand(() =>
                                       {
                                           // Duplicates are skipped, and the can-execute check
                                           // keeps null or empty values from being added.
                                           if (Items.Contains(favoritePropertyAccessor.Value) == false) Items.Add(favoritePropertyAccessor.Value);
                                       }, () => String.IsNullOrEmpty(favoritePropertyAccessor.Value) == false);
            RemoveCommand = CreateCommand(() => Items.Remove(SelectedItem), () => SelectedItem != null);
            SelectCommand = CreateCommand(() =>
                                          {
                                              favoritePropertyAccessor.Value = SelectedItem;
                                              Show = false;
                                          }, () => SelectedItem != null);

            favoritePropertyAccessor.ValueChanged.Associate(DisposeStack, x => InvalidateCommands());

            // When disposal runs, Items is saved into configuration.Items as an array, so
            // additions and removals from this session persist.
            DisposeStack.Push(new DisposableAction(() => configuration.Items = Items.ToArray()));
        }
    }
}
