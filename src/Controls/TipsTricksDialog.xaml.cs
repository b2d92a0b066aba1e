/*
 * Code-behind for the tips and tricks dialog window; it only loads its markup.
 */
using Core.Shared.Presentation.Dialogs;

namespace Core.Tools.LogViewer.Controls
{
    public partial class TipsTricksDialog : WindowEx
    {
        public TipsTricksDialog()
        {
            this.InitializeComponent();
        }
    }
}
