// Stand-in for the maker's shared library: the local disk, the recent files and the favourites as file sources.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Translations;
using Core.Shared.Utilities.FileAndDisk;
using Core.Shared.Utilities.Json;
using Core.Shared.Utilities.MediaService;
using Core.Shared.Utilities.MediaServices.Interfaces;

namespace Core.Shared.Utilities.MediaServices.Interfaces
{
    public interface IRecentFiles
    {
        /// <summary>
        /// Newest first.
        /// </summary>
        string[] Files { get; }

        /// <summary>
        /// Puts the files in front, without duplicates.
        /// </summary>
        void Add(IEnumerable<string> fileNames);
    }
}

namespace Core.Shared.Utilities.MediaServices
{
    /// <summary>
    /// The recent files, kept in a JSON file.
    /// </summary>
    public sealed class RecentFiles : IRecentFiles
    {
        public const int MaxFiles = 20;

        private readonly object gate = new object();
        private readonly string fileName;
        private string[] files = Array.Empty<string>();

        public RecentFiles(string fileName)
        {
            this.fileName = fileName;
            Read();
        }

        public string[] Files
        {
            get
            {
                lock (gate)
                    return files;
            }
        }

        public void Add(IEnumerable<string> fileNames)
        {
            lock (gate)
            {
                files = fileNames.Select(Path.GetFullPath).Concat(files).Distinct(StringComparer.OrdinalIgnoreCase).Take(MaxFiles).ToArray();
                File.WriteAllText(fileName, JsonUtils.Serialize(files));
            }
        }

        /// <summary>
        /// A file that is missing or cannot be read keeps the list as it is.
        /// </summary>
        private void Read()
        {
            try
            {
                var read = File.Exists(fileName) ? JsonUtils.Deserialize<string[]>(File.ReadAllText(fileName)) : null;
                lock (gate)
                    files = read ?? files;
            }
            catch (Exception exception) when (exception is IOException || exception is JsonException)
            {
                Trace.WriteLine($"{fileName}: {exception.Message}");
            }
        }
    }

    /// <summary>
    /// The recent files that still exist, as one flat folder.
    /// </summary>
    public sealed class RecentFilesRepository : SimpleFileRepository
    {
        private readonly IRecentFiles recentFiles;

        public RecentFilesRepository(IRecentFiles recentFiles)
            : base(DeviceType.Unknown, Strings.string_RecentFiles, string.Empty)
        {
            this.recentFiles = recentFiles;
        }

        protected override Task<Result<FileDetailsModel[]>> GetFilesAsync(string path)
            => Task.Run(() => Result.OK(recentFiles.Files.Where(File.Exists).ToFileDetailsModels().ToArray()));

        protected override Task<Result<DirectoryDetailsModel[]>> GetDirectoriesAsync(string path)
            => Task.FromResult(Result.OK(Array.Empty<DirectoryDetailsModel>()));
    }
}

namespace Core.Shared.Utilities.Files.Watchers
{
    /// <summary>
    /// Holds the namespace that StagePlatformDeployment names in a using; the program watches no file.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

namespace Core.Shared.Utilities.Directories
{
    /// <summary>
    /// The local disk: its root lists the ready drives, every other path its folders and files.
    /// </summary>
    public sealed class DiskFileRepository : SimpleFileRepository
    {
        public DiskFileRepository()
            : base(DeviceType.Unknown, Strings.string_Computer, string.Empty)
        {
        }

        protected override Task<Result<FileDetailsModel[]>> GetFilesAsync(string path)
            => List(() => path.IsNullOrEmpty() ? Array.Empty<FileDetailsModel>() : Directory.GetFiles(path).ToFileDetailsModels().ToArray());

        protected override Task<Result<DirectoryDetailsModel[]>> GetDirectoriesAsync(string path)
            => List(() => (path.IsNullOrEmpty()
                    ? DriveInfo.GetDrives().Where(x => x.IsReady).Select(x => x.RootDirectory.FullName)
                    : Directory.GetDirectories(path))
                .Select(x => new DirectoryDetailsModel { FullName = x }).ToArray());

        /// <summary>
        /// A folder that cannot be read gives a failure with the reason.
        /// </summary>
        private static Task<Result<T[]>> List<T>(Func<T[]> list)
            => Task.Run(() =>
            {
                try
                {
                    return Result.OK(list());
                }
                catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
                {
                    return Result.Failed<T[]>(exception.Message);
                }
            });
    }
}

namespace Core.Shared.Utilities.MediaService
{
    public static class FavoriteFiles
    {
        /// <summary>
        /// The favourites in fileName in the folder, else the default embedded in the assembly as
        /// "{resourceNamespace}.{fileName}"; none when neither exists. The file is a JSON array of
        /// { "Name": ..., "Files": [...] }.
        /// </summary>
        public static FavoriteFilesModel[] GetAllFavoriteFiles(string fileName, string folder, Assembly assembly, string resourceNamespace)
        {
            var path = Path.Combine(folder ?? string.Empty, fileName);
            if (File.Exists(path))
                return JsonUtils.Deserialize<FavoriteFilesModel[]>(File.ReadAllText(path)) ?? Array.Empty<FavoriteFilesModel>();

            using var stream = assembly.GetManifestResourceStream($"{resourceNamespace}.{fileName}");
            if (stream == null)
                return Array.Empty<FavoriteFilesModel>();

            using var reader = new StreamReader(stream);
            return JsonUtils.Deserialize<FavoriteFilesModel[]>(reader.ReadToEnd()) ?? Array.Empty<FavoriteFilesModel>();
        }
    }
}
