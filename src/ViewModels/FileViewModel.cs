/*
 * Per-file view model that copies the counts and time range from a LogFileDetails into bindable
 * properties and formats them into a one-line summary. Update sets all values together and raises
 * the change for Statistics itself, because that text is computed from the other properties and
 * has no setter.
 */
using System;
using System.Text;

using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities.MVVM;
using Core.Shared.Utilities.Process;

using Translations = Core.Shared.Translations;

namespace Core.Tools.LogViewer.ViewModels
{
    public sealed class FileViewModel : ViewModelBase
    {
        public Boolean IsVisible { get => GetProperty<Boolean>(); set => SetProperty(value); }

        public String FileName { get => GetProperty<String>(); private set => SetProperty(value); }
        public Int32 FileNameIndex { get => GetProperty<Int32>(); set => SetProperty(value); }
        public Int32 NrOfItems { get => GetProperty<Int32>(); private set => SetProperty(value); }

        public DateTime FirstLogging { get => GetProperty<DateTime>(); private set => SetProperty(value); }
        public DateTime LastLogging { get => GetProperty<DateTime>(); private set => SetProperty(value); }

        public Int32 NrOfWarnings { get => GetProperty<Int32>(); private set => SetProperty(value); }
        public Int32 NrOfErrors { get => GetProperty<Int32>(); private set => SetProperty(value); }
        public Int32 NrOfFatals { get => GetProperty<Int32>(); private set => SetProperty(value); }

        public String Statistics
        {
            get
            {
                // With 120 items, 3 warnings and no errors or fatals this yields "120 <items>, 3
                // <warnings>, <first> - <last>": zero counts are left out, but the item count and
                // time range always appear.
                var builder = new StringBuilder();
                builder.Append($"{NrOfItems} {Translations.Strings.string_Items}");
                if (NrOfWarnings > 0) builder.Append($", {NrOfWarnings} {Translations.Strings.string_Warnings}");
                if (NrOfErrors > 0) builder.Append($", {NrOfErrors} {Translations.Strings.string_Errors}");
                if (NrOfFatals > 0) builder.Append($", {NrOfFatals} {Translations.Strings.string_Fatals}");
                // Both ends use the current culture's short date and short time, so seconds and
                // sub-minute differences are not shown.
                builder.Append($", {FirstLogging.ToShortDateString() + " " + FirstLogging.ToShortTimeString() + " - " + LastLogging.ToShortDateString() + " " + LastLogging.ToShortTimeString()}");

                return builder.ToString();
            }
        }

        public FileViewModel()
        {
            HostingEnvironment.RunningInDesigner();
        }

        public FileViewModel(IDisposeStack disposeStack) : base(disposeStack) { }

        public void Update(LogFileDetails logFileDetails, Boolean isVisible)
        {
            FileName = logFileDetails.FileName;
            FileNameIndex = logFileDetails.FileNameIndex;
            NrOfItems = logFileDetails.NrOfLogModels;

            NrOfWarnings = logFileDetails.NrOfWarnings;
            NrOfErrors = logFileDetails.NrOfErrors;
            NrOfFatals = logFileDetails.NrOfFatals;

            FirstLogging = logFileDetails.MinimumTimeStamp;
            LastLogging = logFileDetails.MaximumTimeStamp;

            IsVisible = isVisible;

            // Statistics has no backing value, so its change is raised by hand after the counts
            // and times are set.
            RaisePropertyChangedEvent(nameof(Statistics));
        }

        public override String ToString()
        {
            // Appends a period, giving for example "app.log, 120 <items>, <first> - <last>.".
            return $"{FileName}, {Statistics}.";
        }
    }
}
