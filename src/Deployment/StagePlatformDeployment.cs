/*
 * Supplies the platform services for the log viewer stages and overrides only dialog creation,
 * registering which dialog window belongs to each dialog view model. StageCreateViewModel reads
 * Dialogs, FileRepository, RecentFilesRepository, RecentFiles and AllFavoriteFiles from this
 * stage.
 */
using System.Windows;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Deployment;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Interfaces.Notifications;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Presentation.Controls;
using Core.Shared.Presentation.Dialogs;
using Core.Shared.Presentation.UserMessages.Input;
using Core.Shared.Presentation.UserMessages.MessageBox;
using Core.Shared.Presentation.UserMessages.Progress;
using Core.Shared.Presentation.Browse;
using Core.Shared.Utilities;
using Core.Shared.Utilities.Browse;
using Core.Shared.Utilities.Deployment;
using Core.Shared.Utilities.Dialogs;
using Core.Shared.Utilities.Directories;
using Core.Shared.Utilities.Dispatchers;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.MediaServices;
using Core.Shared.Utilities.MediaServices.Interfaces;
using Core.Shared.Utilities.UserMessages.Input;
using Core.Shared.Utilities.UserMessages.MessageBox;
using Core.Shared.Utilities.UserMessages.Progress;
using Core.Shared.Utilities.UserMessages.Progress.TransitionState;
using Core.Shared.Utilities.Files.Watchers;
using Core.Tools.LogViewer.Interfaces;
using Core.Tools.LogViewer.ViewModels;
using Core.Tools.LogViewer.Configuration;
using Core.Tools.LogViewer.Controls;
using Core.Tools.LogViewer.Models;

namespace Core.Tools.LogViewer.Deployment
{
    public class StagePlatformDeployment
        : PlatformDeploymentStage
    {
        public StagePlatformDeployment(DeploymentStageTarget deploymentStageTarget) : base(deploymentStageTarget)
        {
        }

        /// <summary>
        /// Builds the Dialogs service on the given UI and notification dispatchers, registers eight
        /// view model and dialog pairs on it, and returns it.
        /// </summary>
        protected override IDialogs CreateDialogs(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDispatcher dispatcherForNotifications)
        {
            var result = new Dialogs(disposeStack, uiDispatcher, dispatcherForNotifications);

            // Each call ties a view model type to the dialog type that the service shows for it.
            result.RegisterDialogsItf.RegisterDialog<ConfigurationViewModel, ConfigurationDialog>();
            result.RegisterDialogsItf.RegisterDialog<DetailsViewModel, DetailsDialog>();
            result.RegisterDialogsItf.RegisterDialog<BrowseViewModel, BrowseDialog>();
            result.RegisterDialogsItf.RegisterDialog<MessageBoxViewModel, MessageBoxDialog>();
            result.RegisterDialogsItf.RegisterDialog<InputViewModel, InputDialog>();
            result.RegisterDialogsItf.RegisterDialog<PleaseWaitViewModel, PleaseWaitDialog>();
            result.RegisterDialogsItf.RegisterDialog<ProgressDialogViewModel, ProgressDialog>();
            result.RegisterDialogsItf.RegisterDialog<TipsTricksViewModel, TipsTricksDialog>();

            return result;
        }
    }
}
