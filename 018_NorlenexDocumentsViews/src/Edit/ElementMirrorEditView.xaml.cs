/*
 * Code-behind for the mirrored edit view; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norlenex.Documents.Views.Edit
{
    /// <summary>
    /// ElementMirrorEditView.xaml 的交互逻辑
    /// </summary>
    public partial class ElementMirrorEditView : DocumentElementEditContainerBase
    {
        public ElementMirrorEditView()
        {
            InitializeComponent();
        }
    }
}
