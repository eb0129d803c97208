/*
 * A user control whose code only loads its XAML-defined content.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Norlenex.Documents.Views
{
    public partial class ElementMirrorView : UserControl
    {
        public ElementMirrorView()
        {
            this.InitializeComponent();
        }


    }
}
