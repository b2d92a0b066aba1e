/*
 * View model for the About dialog that builds a localized description from the assembly version,
 * the runtime version, the plugin list and the configured search target. The text is rebuilt
 * whenever the log viewer configuration is updated. The tips-and-tricks command closes this dialog
 * before opening a TipsTricksViewModel through the dialogs service.
 */
using System;

using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Utilities.MVVM;
using Core.Shared.Utilities.Configuration;
using Core.Shared.Utilities.Extensions;
using Core.Shared.Utilities.Process;

using Core.Tools.LogViewer.Configuration;
using Core.Tools.LogViewer.Interfaces;

using Translations = Core.Shared.Translations;

namespace Core.Tools.LogViewer.ViewModels
{
    public sealed class AboutViewModel : ViewModelBase
    {
        private String Version { get; }
        private String Plugins { get; }

        /// <summary>
        /// Defaults to the Empty instance so About can still read SearchTarget when the
        /// parameterless designer constructor leaves it unset.
        /// </summary>
        private LogViewerConfigurationModel Configuration { get; } = Empty<LogViewerConfigurationModel>.Instance;

        public Boolean ShowAbout
        {
            get => GetProperty<Boolean>();
            set
            {
                // Closing is posted to the UI dispatcher at Send priority, so false is applied
                // after the current call returns, while opening takes effect at once.
                if (value == false)
                {
                    UIDispatcher.Post(() => SetProperty(false), DispatcherPriority.Send);
                    return;
                }

                SetProperty(true);
            }
        }

        public String About => Translations.Strings.string_About_Description.FormatInvariant(Version, Environment.Version, Plugins, Configuration.SearchTarget.ToLocalizedString(), String.Empty);

        public ICommandEx CloseAboutCommand { get; }
        public ICommandEx TipsTricksCommand { get; }

        public AboutViewModel()
        {
            HostingEnvironment.RunningInDesigner();
        }

        public AboutViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, ILogViewerModels logViewerModels, IDialogs dialogs, LogViewerConfigurationModel configuration)
            : base(disposeStack, uiDispatcher)
        {
            Version = GetType().Assembly.ToVersionString(3);

            // Joins with a newline plus two spaces, so plugins A and B become "A", then a new line
            // "  B", indenting every entry after the first.
            Plugins = String.Join(Environment.NewLine + "  ", logViewerModels.Plugins);

            Configuration = configuration;

            CloseAboutCommand = CreateCommand(() => ShowAbout = false);
            TipsTricksCommand = CreateCommand(() =>
                                              {
                                                  ShowAbout = false;

                                                  dialogs.Show(args =>
                                                               {
                                                                   var (disposeStack, uiDispatcher) = args;
                                                                   return new TipsTricksViewModel(disposeStack, uiDispatcher, dialogs);
                                                               });
                                              });

            // Each configuration update raises PropertyChanged for About so bound text is
            // recomputed; the handler is registered on DisposeStack.
            ConfigurationNotifier<LogViewerConfigurationModel>.Updated.Associate(DisposeStack, _ => RaisePropertyChangedEvent(nameof(About)));
        }
    }
}
