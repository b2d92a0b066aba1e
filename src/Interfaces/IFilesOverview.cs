/*
 * Notifications for a file's visibility change, carrying its file-name index and new state, and
 * for a file deletion, carrying an int.
 */
using Core.Shared.Interfaces.Notifications;
using System;

namespace Core.Tools.LogViewer.Interfaces
{
    public interface IFilesOverview
    {
        INotification<(int FileNameIndex, Boolean IsVisible)> FileVisibilityChanged { get; }
        INotification<int> FileDeleted { get; }
    }
}
