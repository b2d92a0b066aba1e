/*
 * Entry point that hands startup to a generic TheMain host built from the log viewer's
 * configuration, session, app, window and deployment recipe types. It shows a message box on
 * failure and returns the host's error code as the process exit code.
 */
using Translations = Core.Shared.Translations.Strings;
using System;
using System.Windows;

using TheMain = Core.Shared.Presentation.Deployment.TheMain<Core.Tools.LogViewer.Configuration.LogViewerConfigurationModel, Core.Tools.LogViewer.Session.LogViewerSessionModel, Core.Tools.LogViewer.App,
                                                         Core.Tools.LogViewer.MainWindow, Core.Tools.LogViewer.Deployment.MainDeploymentRecipe>;
using Participants = Core.Shared.Interfaces.UserMessageService.Participants;

namespace Core.Tools.LogViewer
{
    static class Program
    {
        /// <summary>
        /// STAThread is required because WPF windows and message boxes must run on a
        /// single-threaded apartment thread.
        /// </summary>
        [STAThread, System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public static Int32 Main(String[] args)
        {
            var (errorCode, message) = new TheMain().Run(args, @"Brimerel Scientific\Core.LogViewer", 2, Participants.LogViewer, true, false);

            // A nonzero code with an empty message exits silently, and a zero code never shows a
            // box.
            if (errorCode != 0 && message.IsNullOrEmpty() == false)
            {
                MessageBox.Show(message, Translations.string_Title_LogViewer);
            }

            return errorCode;
        }
    }
}
