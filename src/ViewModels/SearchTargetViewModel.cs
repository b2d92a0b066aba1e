/*
 * Wraps a SearchTargets value for display in a list; ToString returns its localized name, so a
 * bound control shows translated text. The designer constructor leaves SearchTarget at its default
 * value.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Utilities.Extensions;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Process;
    using Core.Tools.LogViewer.Configuration;

    public sealed class SearchTargetViewModel : ViewModelBase
    {
        public SearchTargetViewModel()
        {
            if (HostingEnvironment.RunningInDesigner() == false)
            {
                return;
            }
        }

        public SearchTargetViewModel(IDisposeStack disposeStack)
            : base(disposeStack)
        {
        }

        public SearchTargets SearchTarget { get; set; }

        public override string ToString() => this.SearchTarget.ToLocalizedString();
    }
}
