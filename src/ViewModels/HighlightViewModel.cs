/*
 * Keeps a highlight expression for the log list and turns it into a per-entry match predicate.
 * Commands build the expression from the selected cell, from another expression joined with & or
 * |, or from an entry's process and thread or originator and class. Each change goes through
 * ApplyHighlight, which updates HighlightActive, recompiles MatchesHighlightExpression and
 * refreshes the collection view so rows re-evaluate the predicate. Favorites read and write the
 * same Highlight through a wrapped property.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using System;
    using System.ComponentModel;
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Interfaces.MVVM;
    using Core.Shared.Presentation.Models;
    using Core.Shared.Utilities.Log;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Process;

    public sealed class HighlightViewModel : ViewModelBase
    {
        public HighlightViewModel()
        {
            HostingEnvironment.RunningInDesigner();
        }

        public HighlightViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            ICollectionView collectionView,
            ConfigurationViewModel configuration)
            : base(disposeStack, uiDispatcher)
        {
            this.CollectionView = collectionView;

            // The wrapped property's setter both stores the chosen favorite and applies it, so
            // picking a favorite highlights at once.
            this.Favorites = new FavoritesViewModel(this.DisposeStack, this.UIDispatcher, this.WrapViewModelProperty<string>(this.DisposeStack, nameof(this.Highlight), null, x => { this.Highlight = x; this.ApplyHighlight(); }), configuration.Model.HighlightFavorites);

            this.HighlightItemsCommand = this.CreateCommand(this.ApplyHighlight);
            this.SetHighlightToCellValueCommand = this.CreateCommand(
                () =>
                {
                    // Replaces the whole expression with the selected cell's expression.
                    this.Highlight = this.SelectedCell.ToExpression();
                    this.ApplyHighlight();
                });
            this.HighlightAndCellValueCommand = this.CreateCommand(
                () =>
                    {
                        // Appends with AND; for example Highlight "[P]12" and a cell expression X
                        // gives "[P]12 & X". Enabled only while HighlightActive, so there is an
                        // existing expression to extend.
                        this.Highlight = this.Highlight + " & " + this.SelectedCell.ToExpression();
                        this.ApplyHighlight();
                    },
                () => this.HighlightActive);
            this.HighlightOrCellValueCommand = this.CreateCommand(
                () =>
                    {
                        // Same as the AND command but joins with " | ", so entries matching either
                        // side are highlighted.
                        this.Highlight = this.Highlight + " | " + this.SelectedCell.ToExpression();
                        this.ApplyHighlight();
                    },
                () => this.HighlightActive);
            this.HighlightSameThreadCommand = this.CreateCommand<ILogModel>(
                logModel =>
                {
                    // For process 42 and thread 7 this yields "[P]42 & [T]7".
                    this.Highlight = $"[P]{logModel.ProcessId} & [T]{logModel.ThreadId}";
                    this.ApplyHighlight();
                });
            this.HighlightSameClassCommand = this.CreateCommand<ILogModel>(
                logModel =>
                {
                    this.Highlight = $"[O]{logModel.Originator} & [Cl]{logModel.ClassName}";
                    this.ApplyHighlight();
                });
        }

        public FavoritesViewModel Favorites { get; } = Empty<FavoritesViewModel>.Instance;

        public string Highlight
        {
            get => this.GetProperty<string>();
            set => this.SetProperty(value);
        }

        public bool HighlightActive
        {
            get => this.GetProperty<bool>();
            set => this.SetProperty(value, args =>
                                           {
                                               // Switching the highlight off clears the expression
                                               // and reapplies it, so the predicate returns false
                                               // for every entry.
                                               if (!args.newValue)
                                               {
                                                   this.Highlight = string.Empty;
                                                   this.ApplyHighlight();
                                               }

                                               // Command enablement for the AND/OR commands and
                                               // dependent properties depend on this flag, so both
                                               // are refreshed on every change.
                                               this.InvalidateCommands();
                                               this.InvalidateProperties();
                                           });
        }

        /// <summary>
        /// Starts as a predicate that matches nothing until a non-empty highlight is applied.
        /// </summary>
        public Func<ILogModel, bool> MatchesHighlightExpression { get; private set; } = x => false;

        public SelectedCellModel SelectedCell
        {
            get => this.GetProperty(false, Empty<SelectedCellModel>.Instance);
            set => this.SetProperty(value, _ => this.InvalidateProperties());
        }

        /// <summary>
        /// True only when a highlight is active and a real (non-empty) cell is selected.
        /// </summary>
        public bool HighlightActiveAndSelectedCellAvailable => this.ReadOnlyProperty(() => this.HighlightActive && !this.SelectedCell.IsEmpty);

        public ICommandEx HighlightItemsCommand { get; }

        public ICommandEx SetHighlightToCellValueCommand { get; }

        public ICommandEx HighlightAndCellValueCommand { get; }

        public ICommandEx HighlightOrCellValueCommand { get; }

        public ICommandEx HighlightSameThreadCommand { get; }

        public ICommandEx HighlightSameClassCommand { get; }

        private ICollectionView CollectionView { get; }

        /// <summary>
        /// Remembers the last expression compiled, so applying an unchanged highlight skips the
        /// recompile and refresh.
        /// </summary>
        private string LastAppliedHighlight { get; set; }

        private void ApplyHighlight()
        {
            if (this.Highlight == this.LastAppliedHighlight)
            {
                return;
            }

            // HighlightActive follows whether text exists; setting it false runs the setter
            // callback that clears and reapplies.
            this.HighlightActive = !this.Highlight.IsNullOrEmpty();
            this.HighlightItems();

            this.LastAppliedHighlight = this.Highlight;
        }

        private void HighlightItems()
        {
            if (!string.IsNullOrEmpty(this.Highlight))
            {
                // The expression is parsed once per apply; the closure then evaluates the parsed
                // form for each entry.
                var stringMatchExpression = LogModelUtils.CreateExpression(this.Highlight);
                this.MatchesHighlightExpression = x => stringMatchExpression.Evaluate(x);
            }
            else
            {
                this.MatchesHighlightExpression = _ => false;
            }

            // ICollectionView.Refresh recreates the view so items pick up the new predicate.
            this.CollectionView.Refresh();
        }
    }
}
