/*
 * Backs a settings dialog for a log viewer: UseConfiguration copies a LogViewerConfigurationModel
 * into bindable properties, the user edits them, and OK runs ApplyConfiguration, which writes them
 * back into the same Model instance. Each Selected…Color string setter also updates a matching
 * SolidColorBrush property, so the dialog holds both a color name and a brush for it.
 * ApplyConfiguration clones Model before writing, compares the JSON of the old and new state, and
 * only when they differ refreshes the calling view model and raises a notification carrying old
 * state, new state and a restart flag. Show opens at most one such dialog at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Presentation.Converters;
using Core.Shared.Translations;
using Core.Shared.Utilities.Configuration;
using Core.Shared.Utilities.Dialogs;
using Core.Shared.Utilities.Json;
using Core.Shared.Utilities.Lambdas;
using Core.Shared.Utilities.Process;
using Core.Tools.LogViewer.Configuration;
using ColorConverter = Core.Shared.Presentation.Converters.ColorConverter;

namespace Core.Tools.LogViewer.ViewModels
{
    public sealed partial class ConfigurationViewModel : DialogContext<ConfigurationViewModel>
    {
        #region PublicProperties

        /// <summary>
        /// Kept only so Show can pass the same repository on to the dialog instance it creates.
        /// </summary>
        private IFileRepository FileRepository { get; }

        /// <summary>
        /// Shared with the view model that opened the dialog: Show passes
        /// originalConfiguration.Model, and ApplyConfiguration changes this object in place instead
        /// of replacing it.
        /// </summary>
        public LogViewerConfigurationModel Model { get; }

        //>ConfigLogging
        public bool IgnoreTimeZone
        {
            get => GetProperty<bool>();
            // RestartRequired compares this value with Model.Logging.IgnoreTimeZone, so a change
            // triggers InvalidateProperties.
            set => SetProperty( value, onChanged: _ => InvalidateProperties() );
        }

        //<ConfigLogging

        //>ConfigView
        public string FontForLogLines
        {
            get => GetProperty<string>();
            set => SetProperty( value );
        }

        public int FontSizeForLogLines
        {
            get => GetProperty<int>();
            set => SetProperty( value );
        }

        //>ConfigColors
        public string SelectedDefaultForegroundColor
        {
            get => GetProperty<string>();
            // Each Selected…Color holds a name from Colors and, on change, converts it with the
            // Core.Shared ColorConverter (aliased in the usings, not the WPF one) into the paired
            // brush property; for example, choosing the name "Red" from Colors sets
            // DefaultForegroundColor to a brush made from that name.
            set => SetProperty( value, onChanged: _ => DefaultForegroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public string SelectedDefaultBackgroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => DefaultBackgroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        /// <summary>
        /// In this class the brush properties are written only by the onChanged handlers of the
        /// Selected…Color strings; ApplyConfiguration stores only the strings in Model.
        /// </summary>
        public SolidColorBrush DefaultForegroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public SolidColorBrush DefaultBackgroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public string SelectedWarningForegroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => WarningForegroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public string SelectedWarningBackgroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => WarningBackgroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public SolidColorBrush WarningForegroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public SolidColorBrush WarningBackgroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public string SelectedErrorForegroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => ErrorForegroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public string SelectedErrorBackgroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => ErrorBackgroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public string SelectedFatalForegroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => FatalForegroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public string SelectedFatalBackgroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => FatalBackgroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public SolidColorBrush ErrorForegroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public SolidColorBrush ErrorBackgroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public SolidColorBrush FatalForegroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public SolidColorBrush FatalBackgroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public string SelectedBeginForegroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => BeginForegroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public string SelectedBeginBackgroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => BeginBackgroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public SolidColorBrush BeginForegroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public SolidColorBrush BeginBackgroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public string SelectedEndForegroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => EndForegroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public string SelectedEndBackgroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => EndBackgroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public SolidColorBrush EndForegroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public SolidColorBrush EndBackgroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public string SelectedHighlightForegroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => HighlightForegroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public string SelectedHighlightBackgroundColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => HighlightBackgroundColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public SolidColorBrush HighlightForegroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        public SolidColorBrush HighlightBackgroundColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        //<ConfigColors

        //<ConfigView

        //>ConfigDelta
        public double DeltaWarningAfterSeconds
        {
            get => GetProperty<double>();
            // ShowDeltaColors is computed from both delta thresholds, so a change to either calls
            // InvalidateProperties.
            set => SetProperty( value, onChanged: _ => InvalidateProperties() );
        }

        public double DeltaErrorAfterSeconds
        {
            get => GetProperty<double>();
            set => SetProperty( value, onChanged: _ => InvalidateProperties() );
        }

        /// <summary>
        /// True when either threshold is positive: warning 0 and error 5 gives true, both 0 (or
        /// negative) gives false.
        /// </summary>
        public bool ShowDeltaColors => ReadOnlyProperty( () => DeltaWarningAfterSeconds > 0 || DeltaErrorAfterSeconds > 0 );

        public bool ShowDeltaAsTimeStamp
        {
            get => GetProperty<bool>();
            set => SetProperty( value );
        }

        //<ConfigDelta

        //>ConfigScrollBarAnnotations
        public bool ShowScrollBarAnnotations
        {
            get => GetProperty<bool>();
            set => SetProperty( value );
        }

        public bool DeferredScrolling
        {
            get => GetProperty<bool>();
            set => SetProperty( value );
        }

        public string SelectedAnnotationHighlightColor
        {
            get => GetProperty<string>();
            set => SetProperty( value, onChanged: _ => AnnotationHighlightColor = ColorConverter.ToSolidColorBrush(value) );
        }

        public SolidColorBrush AnnotationHighlightColor
        {
            get => GetProperty<SolidColorBrush>();
            set => SetProperty( value );
        }

        //<ConfigScrollBarAnnotations

        //>ConfigUI_Common
        public bool TopMostConfig
        {
            get => GetProperty<bool>();
            set => SetProperty( value );
        }

        public bool AllowMultipleInstances
        {
            get => GetProperty<bool>();
            set => SetProperty( value );
        }

        public bool AutoSelectFavorites
        {
            get => GetProperty<bool>();
            set => SetProperty( value );
        }

        public bool RememberLastSession
        {
            get => GetProperty<bool>();
            set => SetProperty( value );
        }

        public int ToolTipTimeoutInSeconds
        {
            // The default comes from the UI settings in milliseconds, divided with integer
            // division, so 2500 ms reads as 2 seconds.
            get => GetProperty( false, base.UISettings.ToolTipShowDurationInMilliseconds / 1000 );
            // Writes the new value times 1000 into the UI settings on every change, so 3 seconds
            // becomes 3000 ms immediately, before OK or Cancel is pressed.
            set => SetProperty( value, onChanged: args => base.UISettings.ToolTipShowDurationInMilliseconds = args.Item2 * 1000 );
        }

        //<ConfigUI_Common

        //>ConfigDatabase
        public int HistoryInDays
        {
            get => GetProperty<int>();
            set => SetProperty( value );
        }

        public int LiveHistoryInHours
        {
            get => GetProperty<int>();
            set => SetProperty( value );
        }

        public bool LiveModeEnabled
        {
            get => GetProperty<bool>();
            set => SetProperty( value );
        }

        //<ConfigDatabase

        //>ConfigSearch
        public SearchTargetViewModel SelectedSearchTarget
        {
            // Never yields null: a null assignment is replaced by the Empty instance, so
            // ApplyConfiguration can read SelectedSearchTarget.SearchTarget without a null check.
            get => GetProperty( false, Empty<SearchTargetViewModel>.Instance );
            // UseConfiguration can pass null here when FirstOrDefault finds no entry for the
            // model's SearchTarget, for example the enum member equal to zero that
            // FillSearchTargets skips.
            set => SetProperty( value ?? Empty<SearchTargetViewModel>.Instance );
        }

        //<ConfigSearch

        public bool RestartRequired => ReadOnlyProperty( () => Model.Logging.IgnoreTimeZone != IgnoreTimeZone );

        #endregion PublicProperties

        #region Commands
        /// <summary>
        /// Loads the values of a new, default LogViewerConfigurationModel into the properties;
        /// Model itself stays unchanged until OK.
        /// </summary>
        public ICommandEx ResetCommand { get; }
        public ICommandEx OKCommand { get; }
        public ICommandEx CancelCommand { get; }
        #endregion Commands

        #region PublicCollectionProperties
        /// <summary>
        /// Filled once in the constructor and used as the choice lists for the font and color
        /// properties.
        /// </summary>
        public ObservableCollectionEx<string> Fonts { get; } = new ObservableCollectionEx<string>();
        public ObservableCollectionEx<string> Colors { get; } = new ObservableCollectionEx<string>();
        public ObservableCollectionEx<SearchTargetViewModel> SearchTargets { get; } = new ObservableCollectionEx<SearchTargetViewModel>();
        #endregion PublicCollectionProperties

        #region Constructors
        /// <summary>
        ///     Will be called by designer
        /// </summary>
        public ConfigurationViewModel()
        {
            // Outside the designer the parameterless constructor does nothing, leaving the
            // collections empty and no configuration loaded.
            if ( !HostingEnvironment.RunningInDesigner() ) return;

            // The color choices are the names of the static properties of
            // System.Windows.Media.Colors, read by reflection.
            Colors.AddRange( typeof( Colors ).GetProperties().Select( x => x.Name ) );

            // In the designer, a default model supplies the values to display.
            UseConfiguration( new LogViewerConfigurationModel() );
        }

        public ConfigurationViewModel( IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs, IFileRepository fileRepository, LogViewerConfigurationModel model, ConfigurationViewModel originalConfiguration = null )
            : base( disposeStack, uiDispatcher, dialogs )
        {
            FileRepository = fileRepository;

            Model = model;

            // Font choices are the Source names of all installed font families, sorted with the
            // default string comparer.
            Fonts.AddRange( System.Windows.Media.Fonts.SystemFontFamilies.Select( x => x.Source ).OrderBy( y => y ).ToList() );
            Colors.AddRange( typeof( Colors ).GetProperties().Select( x => x.Name ) );

            // Sets ExpandSelectedDirectory to true on the browse configuration derived from the
            // shared Model's Browse section as soon as the dialog is built, before any OK.
            model.Browse.ToBrowseConfiguration().ExpandSelectedDirectory = true;

            // Must run before UseConfiguration, which looks up SelectedSearchTarget in
            // SearchTargets; with an empty list every lookup would fall back to the Empty target.
            FillSearchTargets();

            ResetCommand = CreateCommand( () =>
                                          {
                                              UseConfiguration( new LogViewerConfigurationModel() );
                                          } );

            OKCommand = CreateCommand( () =>
                                       {
                                           // Model is updated before the dialog closes, so whoever
                                           // awaits the Ok result sees the new values.
                                           ApplyConfiguration( originalConfiguration );
                                           CloseDialog( DialogResult.Ok );
                                       } );

            // Closes without calling ApplyConfiguration, so Model keeps its values; only changes
            // already written elsewhere, such as the tooltip duration, remain.
            CancelCommand = CreateCommand( () => { CloseDialog( DialogResult.Cancel ); } );

            // With no argument UseConfiguration reads from Model, so the dialog opens showing the
            // current settings.
            UseConfiguration();
        }
        #endregion Constructors

        #region PublicMethods

        public static void Show( IDialogs dialogs, ConfigurationViewModel originalConfiguration )
        {
            // If a ConfigurationViewModel dialog is already open, a second request is ignored.
            if ( dialogs.IsShowing<ConfigurationViewModel>().Succeeded ) return;

            // The dialog service supplies the dispose stack and UI dispatcher as the first two
            // arguments; the rest comes from the calling view model, so both edit the same Model
            // and the caller is refreshed after OK.
            dialogs.Show<ConfigurationViewModel>( args => new ConfigurationViewModel( args.Item1, args.Item2, dialogs, originalConfiguration.FileRepository, originalConfiguration.Model, originalConfiguration ) );
        }

        #endregion PublicMethods

        protected override void ShowOnOwnUIThread( IDialogs dialogs )
        {
            // This dialog is opened only through the static Show, which supplies the shared Model
            // and the calling view model.
            throw new NotSupportedException();
        }

        private void FillSearchTargets()
        {
            // Adds one SearchTargetViewModel per enum value, in the order returned by
            // Enum.GetValues.
            foreach ( SearchTargets searchTarget in Enum.GetValues( typeof( SearchTargets ) ) )
            {
                // The enum member equal to zero gets no entry, so it cannot be chosen in the
                // dialog.
                if ( searchTarget == default( SearchTargets ) ) continue;
                SearchTargets.Add( new SearchTargetViewModel( DisposeStack ) { SearchTarget = searchTarget } );
            }
        }

        /// <summary>
        /// Copies every setting from the given configuration, or from Model when null, into the
        /// properties; the color assignments also rebuild the brushes through their setters, and
        /// ApplyConfiguration writes the same set of fields back.
        /// </summary>
        public void UseConfiguration( LogViewerConfigurationModel configuration = null )
        {
            // Reset passes a fresh default model here, while the constructor and the post-OK
            // refresh pass nothing and reread Model.
            configuration = configuration ?? Model;

            //>ConfigLogging
            IgnoreTimeZone = configuration.Logging.IgnoreTimeZone;
            //<ConfigLogging

            //>ConfigUI_Common
            TopMostConfig = configuration.UI.TopMost;
            AllowMultipleInstances = configuration.UI.AllowMultipleInstances;
            //<ConfigUI_Common

            //>ConfigColors
            SelectedDefaultForegroundColor = configuration.Colors.DefaultForegroundColor;
            SelectedDefaultBackgroundColor = configuration.Colors.DefaultBackgroundColor;
            SelectedWarningForegroundColor = configuration.Colors.WarningForegroundColor;
            SelectedWarningBackgroundColor = configuration.Colors.WarningBackgroundColor;
            SelectedErrorForegroundColor = configuration.Colors.ErrorForegroundColor;
            SelectedErrorBackgroundColor = configuration.Colors.ErrorBackgroundColor;
            SelectedFatalForegroundColor = configuration.Colors.FatalForegroundColor;
            SelectedFatalBackgroundColor = configuration.Colors.FatalBackgroundColor;
            SelectedBeginForegroundColor = configuration.Colors.BeginForegroundColor;
            SelectedBeginBackgroundColor = configuration.Colors.BeginBackgroundColor;
            SelectedEndForegroundColor = configuration.Colors.EndForegroundColor;
            SelectedEndBackgroundColor = configuration.Colors.EndBackgroundColor;
            SelectedHighlightForegroundColor = configuration.Colors.HighlightForegroundColor;
            SelectedHighlightBackgroundColor = configuration.Colors.HighlightBackgroundColor;
            //<ConfigColors

            //>ConfigScrollBarAnnotations
            ShowScrollBarAnnotations = configuration.View.ShowScrollBarAnnotations;
            DeferredScrolling = configuration.View.DeferredScrolling;
            SelectedAnnotationHighlightColor = configuration.Colors.AnnotationHighlightColor;
            //<ConfigScrollBarAnnotations

            //>ConfigView
            FontForLogLines = configuration.View.FontForLogLines;
            FontSizeForLogLines = configuration.View.FontSizeForLogLines;
            //<ConfigView

            //>ConfigUI_Common
            ToolTipTimeoutInSeconds = configuration.View.ToolTipTimeoutInSeconds;
            //<ConfigUI_Common

            //>ConfigDatabase
            HistoryInDays = configuration.HistoryInDays;
            LiveHistoryInHours = configuration.LiveHistoryInHours;
            LiveModeEnabled = configuration.LiveModeEnabled;
            //<ConfigDatabase

            //>ConfigSearch
            SelectedSearchTarget = SearchTargets.FirstOrDefault( x => x.SearchTarget == configuration.SearchTarget );
            //<ConfigSearch

            //>ConfigDelta
            DeltaWarningAfterSeconds = configuration.DeltaWarningAfterSeconds;
            DeltaErrorAfterSeconds = configuration.DeltaErrorAfterSeconds;
            ShowDeltaAsTimeStamp = configuration.ShowDeltaAsTimeStamp;
            //<ConfigDelta

            //>ConfigBrowse
            AutoSelectFavorites = configuration.Browse.AutoSelectFavorites;
            RememberLastSession = configuration.RememberLastSession;
            //<ConfigBrowse
        }

        /// <summary>
        /// Writes every property back into Model, then compares against a clone taken first; when
        /// nothing changed it returns without refreshing or notifying.
        /// </summary>
        private void ApplyConfiguration( ConfigurationViewModel originalConfiguration )
        {
            // Must be read before Model.Logging.IgnoreTimeZone is overwritten: with model false
            // and field true it yields true here, but after the assignment both are true and
            // RestartRequired would return false.
            var restartNecessary = RestartRequired;
            // A clone of the state before the writes, used for the JSON comparison and sent as the
            // old value in the notification.
            var before = Mapper.CloneTo<LogViewerConfigurationModel>( Model );
            //>ConfigLogging
            Model.Logging.IgnoreTimeZone = IgnoreTimeZone;
            //<ConfigLogging

            //>ConfigUI_Common
            Model.UI.TopMost = TopMostConfig;
            Model.UI.AllowMultipleInstances = AllowMultipleInstances;
            //<ConfigUI_Common

            //>ConfigColors
            Model.Colors.DefaultForegroundColor = SelectedDefaultForegroundColor;
            Model.Colors.DefaultBackgroundColor = SelectedDefaultBackgroundColor;
            Model.Colors.WarningForegroundColor = SelectedWarningForegroundColor;
            Model.Colors.WarningBackgroundColor = SelectedWarningBackgroundColor;
            Model.Colors.ErrorForegroundColor = SelectedErrorForegroundColor;
            Model.Colors.ErrorBackgroundColor = SelectedErrorBackgroundColor;
            Model.Colors.FatalForegroundColor = SelectedFatalForegroundColor;
            Model.Colors.FatalBackgroundColor = SelectedFatalBackgroundColor;
            Model.Colors.BeginForegroundColor = SelectedBeginForegroundColor;
            Model.Colors.BeginBackgroundColor = SelectedBeginBackgroundColor;
            Model.Colors.EndForegroundColor = SelectedEndForegroundColor;
            Model.Colors.EndBackgroundColor = SelectedEndBackgroundColor;
            Model.Colors.HighlightForegroundColor = SelectedHighlightForegroundColor;
            Model.Colors.HighlightBackgroundColor = SelectedHighlightBackgroundColor;
            //<ConfigColors

            //>ConfigScrollBarAnnotations
            Model.View.ShowScrollBarAnnotations = ShowScrollBarAnnotations;
            Model.View.DeferredScrolling = DeferredScrolling;
            Model.Colors.AnnotationHighlightColor = SelectedAnnotationHighlightColor;
            //<ConfigScrollBarAnnotations

            //>ConfigView
            Model.View.FontForLogLines = FontForLogLines;
            Model.View.FontSizeForLogLines = FontSizeForLogLines;
            //<ConfigView

            //>ConfigUI_Common
            Model.View.ToolTipTimeoutInSeconds = ToolTipTimeoutInSeconds;
            //<ConfigUI_Common

            //>ConfigDatabase
            Model.HistoryInDays = HistoryInDays;
            Model.LiveHistoryInHours = LiveHistoryInHours;
            Model.LiveModeEnabled = LiveModeEnabled;
            //<ConfigDatabase

            //>ConfigSearch
            Model.SearchTarget = SelectedSearchTarget.SearchTarget;
            //<ConfigSearch

            //>ConfigDelta
            Model.DeltaWarningAfterSeconds = DeltaWarningAfterSeconds;
            Model.DeltaErrorAfterSeconds = DeltaErrorAfterSeconds;
            Model.ShowDeltaAsTimeStamp = ShowDeltaAsTimeStamp;
            //<ConfigDelta

            //>ConfigBrowse
            Model.Browse.AutoSelectFavorites = AutoSelectFavorites;
            Model.RememberLastSession = RememberLastSession;
            //<ConfigBrowse

            if ( JsonUtils.AreJsonEqual( before, Model ) ) return;

            // Reached only when the JSON of the clone differs from the updated Model, so pressing
            // OK without edits raises nothing; the calling view model then rereads the shared
            // Model so its properties match the new values.
            originalConfiguration?.UseConfiguration();
            // Listeners receive the pre-edit clone, the updated Model and the restart flag
            // captured at the start of this method.
            ConfigurationNotifier<LogViewerConfigurationModel>.Updated.RaiseNotificationItf.Raise( (before, Model, restartNecessary), FunctionPresets.NoStop );
        }
    }
}
