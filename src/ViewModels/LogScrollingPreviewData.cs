/*
 * Fixes the generic scrolling preview data to log entries.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Utilities.MVVM;

    public sealed class LogScrollingPreviewData : ScrollingPreviewData<ILogModel>
    {
    }
}
