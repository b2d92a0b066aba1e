/*
 * Shows a tips-and-tricks XPS document loaded from a file. The Document getter loads the file once
 * and caches the result through the property store. If the file is missing, or its sequence fails
 * when placed in a DocumentViewer, an error message is posted and an empty sequence is cached
 * instead, so the message appears once. A successfully loaded XpsDocument stays open on the
 * DisposeStack until the view model is disposed.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using UserMessageService = Core.Shared.Interfaces.UserMessageService;
    using Core.Shared.Interfaces.Dialogs;
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Translations;
    using Core.Shared.Utilities.Dialogs;
    using Core.Shared.Utilities.Global;
    using Core.Shared.Utilities.Process;
    using Core.Shared.Utilities.Settings;
    using System.IO;
    using System.Windows.Documents;
    using System.Windows.Xps.Packaging;

    public sealed class TipsTricksViewModel : DialogContext<TipsTricksViewModel>
    {
        /// <summary>
        /// A relative path, so File.Exists and XpsDocument resolve it against the process's current
        /// directory.
        /// </summary>
        private const string FileName = @"Core.Tools.LogViewer.Features.xps";

        [System.CLSCompliant(false)]
        public TipsTricksViewModel()
        {
            if (HostingEnvironment.RunningInDesigner() == false)
            {
                return;
            }
        }

        [System.CLSCompliant(false)]
        public TipsTricksViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            IDialogs dialogs)
            : base(disposeStack, uiDispatcher, dialogs)
        {
        }

        public FixedDocumentSequence Document
        {
            get
            {
                // Any value stored earlier, including the empty sequence from a failed load, is
                // returned without touching the file again.
                if (this.GetProperty<FixedDocumentSequence>() is FixedDocumentSequence fixedDocumentSequence)
                {
                    return fixedDocumentSequence;
                }

                if (File.Exists(FileName) == false)
                {
                    _ = GlobalShortcut.LocalUserMessages.PostErrorWithConfirmation((UserMessageService.Participants.Me, Strings.string_Title_Oops, Strings.string_FileNotExist), FileName);

                    this.SetProperty(fixedDocumentSequence = new FixedDocumentSequence());
                    return fixedDocumentSequence;
                }

                // The document is pushed onto the DisposeStack instead of being disposed here,
                // because the returned sequence is read from the open package.
                var xpsDocument = this.DisposeStack.Push(new XpsDocument(FileName, FileAccess.Read));

                var documentSequence = xpsDocument.GetFixedDocumentSequence();

                if (CheckForKB5022083(documentSequence) == false)
                {
                    return this.SetProperty(documentSequence);
                }

                // On failure the document is disposed through the stack right away, and only an
                // empty sequence is kept.
                this.DisposeStack.DisposeItem(xpsDocument);

                this.SetProperty(fixedDocumentSequence = new FixedDocumentSequence());
                return fixedDocumentSequence;
            }
        }

        /// <summary>
        /// Returns true, after posting a specific error message, when a FileFormatException is
        /// thrown while a DocumentViewer takes the sequence; otherwise it returns false. The viewer
        /// exists only for this test and is dropped afterwards.
        /// </summary>
        private static bool CheckForKB5022083(IDocumentPaginatorSource documentSequence)
        {
            try
            {
                var documentViewer = new System.Windows.Controls.DocumentViewer { Document = documentSequence };
                return false;
            }
            catch (FileFormatException)
            {
                _ = GlobalShortcut.LocalUserMessages.PostErrorWithConfirmation((UserMessageService.Participants.Me, Strings.string_Title_Oops, Strings.string_KB5022083));
                return true;
            }
        }

        /// <summary>
        /// This dialog context cannot be shown on its own UI thread.
        /// </summary>
        protected override void ShowOnOwnUIThread(IDialogs dialogs) => throw new System.NotSupportedException();
    }
}
