// Stand-in for the maker's shared library: previews of files shown by a file browser.
using System;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.MediaService.Models;

namespace Core.Shared.Interfaces.MediaService.Models
{
    public class PreviewModel
    {
        public string FileName { get; set; }

        /// <summary>
        /// The text shown for the file, e.g. its first entries.
        /// </summary>
        public string Text { get; set; }
    }
}

namespace Core.Shared.Interfaces.MediaService
{
    public interface IPreviewProvider
    {
        bool SupportsPreview { get; }

        Task<Result<PreviewModel>> GetPreviewForAsync(string fileName, Func<bool> cancel);

        void CancelPreview(string fileName);
    }
}
