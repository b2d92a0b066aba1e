/*
 * Main window that loads its XAML and implements both IMainWindow progress calls as empty methods,
 * so starting or stopping progress indication changes nothing here.
 */
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Presentation.Dialogs;

namespace Core.Tools.LogViewer
{
    public partial class MainWindow : WindowEx, IMainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        void IMainWindow.StartProgressIndication() { }
        void IMainWindow.StopProgressIndication() { }
    }
}
