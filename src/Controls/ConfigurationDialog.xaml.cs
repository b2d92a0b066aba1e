/*
 * Code-behind for the configuration dialog window; it only loads its markup.
 */
using Core.Shared.Presentation.Dialogs;

namespace Core.Tools.LogViewer.Controls
{
    public partial class ConfigurationDialog : WindowEx
    {
        public ConfigurationDialog()
        {
            this.InitializeComponent();
        }
    }
}
