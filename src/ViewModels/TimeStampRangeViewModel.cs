/*
 * Holds a time range edited against a fixed original one: the Org values mark the full span, and
 * Minimum and Maximum the chosen span. ResetCommand restores the full span, LastDayCommand narrows
 * it to the calendar day of the original maximum, and OKCommand runs the task supplied by the
 * caller. The Org values are plain properties without change notification; the commands read
 * whatever they hold at the moment they run.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.MVVM;
    using Core.Shared.Utilities.Extensions;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Process;
    using System;
    using System.Threading.Tasks;

    public sealed class TimeStampRangeViewModel : ViewModelBase
    {
        [System.CLSCompliant(false)]
        public TimeStampRangeViewModel()
        {
            if (HostingEnvironment.RunningInDesigner() == false)
            {
                return;
            }
        }

        [System.CLSCompliant(false)]
        public TimeStampRangeViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            Func<Task> okTask)
            : base(disposeStack, uiDispatcher)
        {
            this.ResetCommand = this.CreateCommand(() =>
            {
                this.MinimumTimeStamp = this.OrgMinimumTimeStamp;
                this.MaximumTimeStamp = this.OrgMaximumTimeStamp;
            });

            // Example: if the original maximum falls at 14:30 on some day, the range becomes that
            // day's start to its end, as given by ToStartOfDay and ToEndOfDay. The original
            // minimum is not consulted, even when it lies after that start.
            this.LastDayCommand = this.CreateCommand(() =>
            {
                this.MinimumTimeStamp = this.OrgMaximumTimeStamp.ToStartOfDay();
                this.MaximumTimeStamp = this.OrgMaximumTimeStamp.ToEndOfDay();
            });

            // OK runs the caller's asynchronous task.
            this.OKCommand = this.CreateCommand(okTask);
        }

        public DateTime OrgMinimumTimeStamp { get; set; }

        public DateTime OrgMaximumTimeStamp { get; set; }

        public DateTime MinimumTimeStamp
        {
            get { return this.GetProperty<DateTime>(); }
            set { this.SetProperty(value); }
        }

        public DateTime MaximumTimeStamp
        {
            get { return this.GetProperty<DateTime>(); }
            set { this.SetProperty(value); }
        }

        public ICommandEx ResetCommand { get; }

        public ICommandEx LastDayCommand { get; }

        public ICommandEx OKCommand { get; }
    }
}
