// Stand-in for the maker's shared library: settings of the user interface, with change notification.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Core.Shared.Utilities.Settings
{
    public sealed class UISettings : INotifyPropertyChanged
    {
        private double zoomFactor = 1.0;
        private bool fullScreen;
        private int toolTipShowDurationInMilliseconds = 30000;

        public event PropertyChangedEventHandler PropertyChanged;

        public double ZoomFactor
        {
            get => zoomFactor;
            set => Set(ref zoomFactor, value);
        }

        public bool FullScreen
        {
            get => fullScreen;
            set => Set(ref fullScreen, value);
        }

        public int ToolTipShowDurationInMilliseconds
        {
            get => toolTipShowDurationInMilliseconds;
            set => Set(ref toolTipShowDurationInMilliseconds, value);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
