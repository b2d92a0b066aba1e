// Stand-in for the maker's shared library: the file browser's settings and view models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Translations;
using Core.Shared.Utilities.Dialogs;
using Core.Shared.Utilities.FileAndDisk;
using Core.Shared.Utilities.MVVM;

namespace Core.Shared.Utilities.Browse
{
    public sealed class BrowseConfiguration
    {
        /// <summary>
        /// One of BrowseViewModel.SortingKeys.
        /// </summary>
        public string SortingKey { get; set; } = BrowseViewModel.SortByName;

        public bool Descending { get; set; }

        /// <summary>
        /// Choosing a group of favourites selects all its files.
        /// </summary>
        public bool AutoSelectFavorites { get; set; } = true;

        /// <summary>
        /// At most this many folders and files are listed per folder.
        /// </summary>
        public int MaxItemsPerLevel { get; set; } = 2048;

        /// <summary>
        /// Choosing a folder also expands it.
        /// </summary>
        public bool ExpandSelectedDirectory { get; set; }
    }

    /// <summary>
    /// A folder of the browser's tree: a repository, one of its folders, or a group of favourites.
    /// Its sub folders are read when it is first expanded.
    /// </summary>
    public sealed class BrowseFolderViewModel : ViewModelBase
    {
        private readonly Action<BrowseFolderViewModel> onSelected;
        private readonly Func<Task<BrowseFolderViewModel[]>> getFolders;
        private bool foldersRead;

        internal BrowseFolderViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, string name, Action<BrowseFolderViewModel> onSelected,
            Func<Task<BrowseFolderViewModel[]>> getFolders, Func<Task<FileDetailsModel[]>> getFiles, bool selectAllFiles)
            : base(disposeStack, uiDispatcher)
        {
            Name = name;
            this.onSelected = onSelected;
            this.getFolders = getFolders;
            GetFiles = getFiles;
            SelectAllFiles = selectAllFiles;
            // A stand-in child, so the folder shows that it can be expanded.
            if (getFolders != null)
                Folders.Add(new BrowseFolderViewModel(DisposeStack, uiDispatcher, "...", null, null, null, false));
        }

        public string Name { get; }

        public ObservableCollectionEx<BrowseFolderViewModel> Folders { get; } = new ObservableCollectionEx<BrowseFolderViewModel>();

        public bool IsExpanded
        {
            get => GetProperty<bool>();
            set => SetProperty(value, onChanged: _ => ReadFoldersAsync());
        }

        public bool IsSelected
        {
            get => GetProperty<bool>();
            set => SetProperty(value, onChanged: _ =>
            {
                if (value)
                    onSelected?.Invoke(this);
            });
        }

        internal Func<Task<FileDetailsModel[]>> GetFiles { get; }

        internal bool SelectAllFiles { get; }

        private async void ReadFoldersAsync()
        {
            if (!IsExpanded || foldersRead || getFolders == null)
                return;

            foldersRead = true;
            var folders = await getFolders();
            UIDispatcher.PostWhenNotOnYourThread(() => Folders.ClearAndAddRange(folders));
        }
    }

    public sealed class BrowseFileViewModel : ViewModelBase
    {
        private readonly Action<BrowseFileViewModel> onSelected;

        internal BrowseFileViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, FileDetailsModel model, Action<BrowseFileViewModel> onSelected)
            : base(disposeStack, uiDispatcher)
        {
            Model = model;
            this.onSelected = onSelected;
        }

        public FileDetailsModel Model { get; }

        public string Name => Model.Name;

        public bool IsSelected
        {
            get => GetProperty<bool>();
            set => SetProperty(value, onChanged: _ =>
            {
                if (value)
                    onSelected(this);
            });
        }
    }

    /// <summary>
    /// Browses the folders and files of the repositories and the groups of favourites, previews the
    /// file chosen last and, after OK, gives the selected files. The user's sorting is written back
    /// into the configuration.
    /// </summary>
    public sealed class BrowseViewModel : DialogContext<BrowseViewModel>
    {
        public const string SortByName = "Name";
        public const string SortBySize = "Size";
        public const string SortByDate = "LastWriteTime";

        private readonly BrowseConfiguration configuration;
        private readonly IPreviewProvider previewProvider;
        private BrowseFolderViewModel shownFolder;
        private string previewFile;

        public BrowseViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs, BrowseConfiguration configuration,
            IEnumerable<IFileRepository> repositories, IEnumerable<FavoriteFilesModel> favorites, IPreviewProvider previewProvider)
            : base(disposeStack, uiDispatcher, dialogs)
        {
            this.configuration = configuration;
            this.previewProvider = previewProvider;
            Title = Strings.string_Browse;

            Folders.AddRange(repositories.Select(x => CreateFolder(x, x.Name, x.RootPath)));
            var groups = favorites.ToArray();
            if (groups.Length > 0)
            {
                Folders.Add(new BrowseFolderViewModel(DisposeStack, UIDispatcher, Strings.string_Favorites, OnFolderSelected,
                    () => Task.FromResult(groups.Select(group => new BrowseFolderViewModel(DisposeStack, UIDispatcher, group.Name, OnFolderSelected, null,
                        () => Task.FromResult(group.Files.ToFileDetailsModels().ToArray()), configuration.AutoSelectFavorites)).ToArray()),
                    () => Task.FromResult(Array.Empty<FileDetailsModel>()), false));
            }

            OkCommand = CreateCommand(() =>
            {
                SelectedFiles = Files.Where(x => x.IsSelected).Select(x => x.Model.FullName).ToArray();
                CloseDialog(DialogResult.Ok);
            });
            CancelCommand = CreateCommand(() => CloseDialog(DialogResult.Cancel));
        }

        public string Title { get; }

        public ObservableCollectionEx<BrowseFolderViewModel> Folders { get; } = new ObservableCollectionEx<BrowseFolderViewModel>();

        /// <summary>
        /// The files of the folder chosen last, sorted.
        /// </summary>
        public ObservableCollectionEx<BrowseFileViewModel> Files { get; } = new ObservableCollectionEx<BrowseFileViewModel>();

        public string[] SortingKeys { get; } = { SortByName, SortBySize, SortByDate };

        public string SortingKey
        {
            get => configuration.SortingKey;
            set
            {
                configuration.SortingKey = value;
                SortFiles();
            }
        }

        public bool Descending
        {
            get => configuration.Descending;
            set
            {
                configuration.Descending = value;
                SortFiles();
            }
        }

        public string Preview
        {
            get => GetProperty<string>();
            private set => SetProperty(value);
        }

        /// <summary>
        /// The files selected when OK was chosen.
        /// </summary>
        public string[] SelectedFiles { get; private set; } = Array.Empty<string>();

        public ICommandEx OkCommand { get; }

        public ICommandEx CancelCommand { get; }

        protected override void ShowOnOwnUIThread(IDialogs dialogs) => throw new NotSupportedException();

        private BrowseFolderViewModel CreateFolder(IFileRepository repository, string name, string path)
            => new BrowseFolderViewModel(DisposeStack, UIDispatcher, name, OnFolderSelected,
                async () => ValueOrReason(await repository.GetDirectoriesAsync(path))
                    .Take(configuration.MaxItemsPerLevel).Select(x => CreateFolder(repository, x.Name, x.FullName)).ToArray(),
                async () => ValueOrReason(await repository.GetFilesAsync(path)),
                false);

        /// <summary>
        /// A folder that cannot be read lists nothing and shows the reason in the preview.
        /// </summary>
        private T[] ValueOrReason<T>(Result<T[]> result)
        {
            if (!result.Succeeded)
                UIDispatcher.PostWhenNotOnYourThread(() => Preview = result.Message);

            return result.Value ?? Array.Empty<T>();
        }

        private async void OnFolderSelected(BrowseFolderViewModel folder)
        {
            if (configuration.ExpandSelectedDirectory)
                folder.IsExpanded = true;

            shownFolder = folder;
            var files = await folder.GetFiles();
            UIDispatcher.PostWhenNotOnYourThread(() =>
            {
                if (shownFolder != folder)
                    return;

                Files.ClearAndAddRange(files.Take(configuration.MaxItemsPerLevel).Select(x => new BrowseFileViewModel(DisposeStack, UIDispatcher, x, OnFileSelected)));
                SortFiles();
                if (folder.SelectAllFiles)
                {
                    foreach (var file in Files)
                        file.IsSelected = true;
                }
            });
        }

        private void SortFiles()
        {
            Func<BrowseFileViewModel, object> key = SortingKey switch
            {
                SortBySize => x => x.Model.Size,
                SortByDate => x => x.Model.LastWriteTime,
                _ => x => x.Name.ToUpperInvariant()
            };
            Files.ClearAndAddRange((Descending ? Files.OrderByDescending(key) : Files.OrderBy(key)).ToList());
        }

        private async void OnFileSelected(BrowseFileViewModel file)
        {
            if (previewProvider == null || !previewProvider.SupportsPreview)
                return;

            var fileName = file.Model.FullName;
            if (previewFile != null)
                previewProvider.CancelPreview(previewFile);

            previewFile = fileName;
            Preview = string.Empty;
            try
            {
                var result = await previewProvider.GetPreviewForAsync(fileName, () => previewFile != fileName);
                if (previewFile == fileName)
                    Preview = result.Succeeded ? result.Value?.Text : result.Message;
            }
            catch (OperationCanceledException)
            {
                // A preview revoked by a newer selection is dropped.
            }
        }
    }
}
