/*
 * Avalonia user control whose constructor builds its layout from the paired axaml markup.
 */
using Avalonia.Controls;

namespace norlenex.Editor
{
    public partial class TableElementPropertysView : UserControl
    {
        public TableElementPropertysView(){

            InitializeComponent();

        }
    }
}
