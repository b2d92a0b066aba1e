/*
 * Code-behind for the details dialog window; it only loads its markup.
 */
using Core.Shared.Presentation.Dialogs;

namespace Core.Tools.LogViewer.Controls
{
    public partial class DetailsDialog : WindowEx
    {
        public DetailsDialog()
        {
            this.InitializeComponent();
        }
    }
}
