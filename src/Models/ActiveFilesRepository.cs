/*
 * Presents the active log files of the given log viewer models as one flat folder at a fixed root.
 * Listing the root queries each model whose CanReturnActiveFiles is true, all at once, and merges
 * the returned paths into file details. Other paths and all directory requests return empty
 * results.
 */
namespace Core.Tools.LogViewer.Models;

using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Translations;
using Core.Shared.Utilities.FileAndDisk;
using Core.Shared.Utilities.MediaService;
using System.Linq;

public sealed class ActiveFilesRepository : SimpleFileRepository
{
    #region Properties

    public static string RootPath => "A:\\";

    /// <summary>
    /// Filled once in the constructor, so later changes to the passed sequence are not seen.
    /// </summary>
    private List<ILogViewerModel> LogViewerModels { get; } = [];

    #endregion

    #region Constructors

    public ActiveFilesRepository(IEnumerable<ILogViewerModel> logViewerModels) 
        : base(DeviceType.Unknown, Strings.string_ActiveLogFiles, RootPath)
    {
        LogViewerModels.AddRange(logViewerModels);
    }

    #endregion

    #region SimpleFileRepository

    protected override async Task<Result<FileDetailsModel[]>> GetFilesAsync(string path)
    {
        // The comparison is exact and ordinal, so only A:\ matches, while a:\ or A: get an empty
        // list.
        if (path == RootPath)
        {
            return await GetActiveFiles();
        }

        return Result.OK<FileDetailsModel[]>([]);
    }

    protected override Task<Result<DirectoryDetailsModel[]>> GetDirectoriesAsync(string path)
    {
        // Active files do not have sub-directories.
        return Task.FromResult(Result.OK<DirectoryDetailsModel[]>([]));
    }

    #endregion

    #region Details

    private async Task<Result<FileDetailsModel[]>> GetActiveFiles()
    {
        // Awaiting WhenAll rethrows if any model's task fails, so one failing model fails the
        // whole listing.
        ICollection<string>[] allResults = await Task.WhenAll(LogViewerModels
            .Where(x => x.CanReturnActiveFiles)
            .Select(logViewerModel => logViewerModel.GetActiveLogFilesAsync()).ToList());

        // Paths are joined without removing duplicates, so two models returning the same file list
        // it twice.
        string[] allFiles = allResults.SelectMany(x => x).ToArray();

        return Result.OK(IOUtils.ToFileDetailsModels(allFiles).ToArray());
    }

    #endregion
}
