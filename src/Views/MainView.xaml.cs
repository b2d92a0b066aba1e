/*
 * User control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Core.Tools.LogViewer.Views
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
