// Stand-in for the maker's shared library: pictures of a window's content saved as files.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Info;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Interfaces.Snapshot;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Translations;
using Core.Shared.Utilities.Dispatchers;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.MVVM;

namespace Core.Shared.Interfaces.Snapshot
{
    public enum SnapshotFileFormat
    {
        Png,
        Jpeg,
        Bmp
    }

    /// <summary>
    /// Gives the area (a UI element) a snapshot pictures.
    /// </summary>
    public interface ISnapshotAreaProvider
    {
        object GetSnapshotArea();
    }

    public interface ISnapshotModel
    {
        /// <summary>
        /// Pictures the area at once (call it on the area's thread) and saves the picture; gives the file name.
        /// </summary>
        Task<Result<string>> TakeSnapshotAsync(object area);
    }

    public interface ISnapshotCreator
    {
        /// <summary>
        /// A picture of the area that other threads may read.
        /// </summary>
        object CreateSnapshot(object area);
    }

    public interface ISnapshotCreatorFactory
    {
        ISnapshotCreator CreateSnapshotCreator();
    }

    public interface ISnapshotSaver
    {
        /// <summary>
        /// With the dot, e.g. ".png".
        /// </summary>
        string Extension { get; }

        void Save(object snapshot, string fileName);
    }

    public interface ISnapshotSaverFactory
    {
        ISnapshotSaver CreateSnapshotSaver(SnapshotFileFormat fileFormat);
    }
}

namespace Core.Shared.Interfaces.Info
{
    /// <summary>
    /// Tells the user that a snapshot was saved.
    /// </summary>
    public interface ISnapshotFeedback
    {
        void SnapshotSaved(string fileName);
    }
}

namespace Core.Shared.Utilities.Info
{
    /// <summary>
    /// Tells nothing; the snapshot button's colour is all the feedback.
    /// </summary>
    public sealed class NoSnapshotFeedback : ISnapshotFeedback
    {
        public void SnapshotSaved(string fileName)
        {
        }
    }
}

namespace Core.Shared.Utilities.Snapshot
{
    public sealed class SnapshotConfigurationModel
    {
        public SnapshotFileFormat FileFormat { get; set; } = SnapshotFileFormat.Png;
    }

    /// <summary>
    /// Pictures on the caller's thread and saves on its own thread into folder, as
    /// "{baseName}_{time stamp}{extension}".
    /// </summary>
    public sealed class SnapshotModel : ISnapshotModel
    {
        private readonly ISnapshotCreator creator;
        private readonly ISnapshotSaver saver;
        private readonly IDispatcher saveDispatcher;
        private readonly string folder;
        private readonly string baseName;

        public SnapshotModel(IDisposeStack disposeStack, ISnapshotCreatorFactory creatorFactory, ISnapshotSaverFactory saverFactory, SnapshotFileFormat fileFormat, string folder, string baseName)
        {
            creator = creatorFactory.CreateSnapshotCreator();
            saver = saverFactory.CreateSnapshotSaver(fileFormat);
            saveDispatcher = new Dispatcher(disposeStack, "SnapshotSaver", "Saves snapshots", ApartmentState.STA);
            this.folder = folder;
            this.baseName = baseName;
        }

        public Task<Result<string>> TakeSnapshotAsync(object area)
        {
            if (area == null)
                return Task.FromResult(Result.Failed<string>("There is nothing to picture."));

            var snapshot = creator.CreateSnapshot(area);
            var fileName = Path.Combine(folder, $"{baseName}_{DateTime.Now:yyyyMMdd_HHmmss_fff}{saver.Extension}");
            return saveDispatcher.PostAsync(() =>
            {
                saver.Save(snapshot, fileName);
                return Result.OK(fileName);
            });
        }
    }

    /// <summary>
    /// TakeSnapshotCommand pictures the provider's area; SnapshotInProgress is set until the file is saved.
    /// A failure is posted to the user.
    /// </summary>
    public sealed class SnapshotViewModel : ViewModelBase
    {
        private readonly ISnapshotModel model;
        private readonly ISnapshotAreaProvider areaProvider;
        private readonly ISnapshotFeedback feedback;

        public SnapshotViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, ISnapshotModel model, ISnapshotAreaProvider areaProvider, ISnapshotFeedback feedback)
            : base(disposeStack, uiDispatcher)
        {
            this.model = model;
            this.areaProvider = areaProvider;
            this.feedback = feedback;
            TakeSnapshotCommand = CreateCommand(TakeSnapshotAsync);
        }

        public bool SnapshotInProgress
        {
            get => GetProperty<bool>();
            private set => SetProperty(value);
        }

        public ICommandEx TakeSnapshotCommand { get; }

        private async Task TakeSnapshotAsync()
        {
            if (SnapshotInProgress)
                return;

            SnapshotInProgress = true;
            Result<string> result;
            try
            {
                result = await model.TakeSnapshotAsync(areaProvider.GetSnapshotArea());
            }
            catch (Exception exception)
            {
                result = Result.Failed<string>(exception.Message);
            }

            UIDispatcher.PostWhenNotOnYourThread(() => SnapshotInProgress = false);
            if (result.Succeeded)
                feedback.SnapshotSaved(result.Value);
            else
                _ = GlobalShortcut.LocalUserMessages.PostErrorWithConfirmation((Participants.Me, nameof(Strings.string_Title_Oops), nameof(Strings.string_SnapshotFailed)), result.Message);
        }
    }
}
