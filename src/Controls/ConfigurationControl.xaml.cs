/*
 * Code-behind for the configuration user control; it only loads its markup.
 */
using System.Windows.Controls;

namespace Core.Tools.LogViewer.Controls
{
    public partial class ConfigurationControl : UserControl
    {
        public ConfigurationControl()
        {
            this.InitializeComponent();
        }
    }
}
