// Stand-in for the maker's shared library: the first stage of a program, with its dialogs and file sources.
using System.Collections.Generic;
using System.IO;
using Core.Shared.Interfaces.Configuration;
using Core.Shared.Interfaces.Deployment;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Utilities.Directories;
using Core.Shared.Utilities.MediaServices;
using Core.Shared.Utilities.MediaServices.Interfaces;

namespace Core.Shared.Utilities.Deployment
{
    public abstract class PlatformDeploymentStage : DeploymentStage
    {
        private const string RecentFilesFileName = "RecentFiles.json";

        protected PlatformDeploymentStage(DeploymentStageTarget deploymentStageTarget)
            : base(deploymentStageTarget)
        {
        }

        public IDialogs Dialogs { get; private set; }

        /// <summary>
        /// The local disk: drives, folders and files.
        /// </summary>
        public IFileRepository FileRepository { get; private set; }

        /// <summary>
        /// The recent files as one flat folder.
        /// </summary>
        public IFileRepository RecentFilesRepository { get; private set; }

        /// <summary>
        /// Kept in the configuration folder across runs.
        /// </summary>
        public IRecentFiles RecentFiles { get; private set; }

        /// <summary>
        /// Filled by later stages.
        /// </summary>
        public List<FavoriteFilesModel> AllFavoriteFiles { get; } = new List<FavoriteFilesModel>();

        protected abstract IDialogs CreateDialogs(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDispatcher dispatcherForNotifications);

        protected override Result Execute(IDisposeStack disposeStack)
        {
            Dialogs = CreateDialogs(disposeStack, MainDispatcher, DispatcherForNotifications);
            FileRepository = new DiskFileRepository();
            var recentFiles = new RecentFiles(Path.Combine(GetConfiguration<ConfigurationModel>().Folder, RecentFilesFileName));
            RecentFiles = recentFiles;
            RecentFilesRepository = new RecentFilesRepository(recentFiles);
            return Result.OK();
        }

        protected override Result DeExecute() => Result.OK();
    }
}
