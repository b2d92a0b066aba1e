/*
 * WPF application class whose constructor only loads its XAML-defined resources and markup.
 */
using System.Windows;

namespace Core.Tools.LogViewer
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }
    }
}
