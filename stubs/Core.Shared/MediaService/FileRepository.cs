// Stand-in for the maker's shared library: file repositories (folders and files a browser lists).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Interfaces.MediaService.Models;

namespace Core.Shared.Interfaces.MediaService.Models
{
    public enum DeviceType
    {
        Unknown
    }

    public class FileDetailsModel
    {
        public string FullName { get; set; }

        public string Name => Path.GetFileName(FullName);

        public long Size { get; set; }

        public DateTime LastWriteTime { get; set; }
    }

    public class DirectoryDetailsModel
    {
        public string FullName { get; set; }

        public string Name => Path.GetFileName(Path.TrimEndingDirectorySeparator(FullName)) is { Length: > 0 } name ? name : FullName;
    }

    /// <summary>
    /// A named group of favourite files, as read from a favourites file.
    /// </summary>
    public class FavoriteFilesModel
    {
        public string Name { get; set; }

        public string[] Files { get; set; } = Array.Empty<string>();
    }
}

namespace Core.Shared.Interfaces.MediaService
{
    public interface IFileRepository
    {
        string Name { get; }

        string RootPath { get; }

        Task<Result<FileDetailsModel[]>> GetFilesAsync(string path);

        Task<Result<DirectoryDetailsModel[]>> GetDirectoriesAsync(string path);
    }
}

namespace Core.Shared.Utilities.MediaService
{
    /// <summary>
    /// A repository whose listings come from two overridable methods.
    /// </summary>
    public abstract class SimpleFileRepository : IFileRepository
    {
        protected SimpleFileRepository(DeviceType deviceType, string name, string rootPath)
        {
            Name = name;
            RootPath = rootPath;
        }

        public string Name { get; }

        public string RootPath { get; }

        protected abstract Task<Result<FileDetailsModel[]>> GetFilesAsync(string path);

        protected abstract Task<Result<DirectoryDetailsModel[]>> GetDirectoriesAsync(string path);

        Task<Result<FileDetailsModel[]>> IFileRepository.GetFilesAsync(string path) => GetFilesAsync(path);

        Task<Result<DirectoryDetailsModel[]>> IFileRepository.GetDirectoriesAsync(string path) => GetDirectoriesAsync(path);
    }
}

namespace Core.Shared.Utilities.FileAndDisk
{
    public static class IOUtils
    {
        /// <summary>
        /// File details of each name; a file that does not exist gets size 0 and no time.
        /// </summary>
        public static IEnumerable<FileDetailsModel> ToFileDetailsModels(this IEnumerable<string> fileNames)
            => fileNames.Select(fileName =>
            {
                var info = new FileInfo(fileName);
                return info.Exists
                    ? new FileDetailsModel { FullName = info.FullName, Size = info.Length, LastWriteTime = info.LastWriteTime }
                    : new FileDetailsModel { FullName = fileName };
            });

        /// <summary>
        /// Deletes the folder with all it holds; returns false on failure, which throws instead when
        /// throwOnError is set. A missing folder counts as deleted.
        /// </summary>
        public static bool DeleteDirectoryRecursive(string directory, bool throwOnError)
            => Try(() =>
            {
                if (Directory.Exists(directory))
                    Directory.Delete(directory, true);
            }, throwOnError);

        /// <summary>
        /// Creates the folder unless it exists; returns false on failure, which throws instead when
        /// throwOnError is set.
        /// </summary>
        public static bool CreateDirectory(string directory, bool throwOnError)
            => Try(() => Directory.CreateDirectory(directory), throwOnError);

        private static bool Try(Action action, bool throwOnError)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception) when (!throwOnError)
            {
                return false;
            }
        }
    }
}
