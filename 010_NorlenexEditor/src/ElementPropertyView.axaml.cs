/*
 * Avalonia user control code-behind; the constructor only builds the layout declared in its
 * markup.
 */
using Avalonia.Controls;
using Norlenex.Document.Views.ViewModels;
using System.Runtime.CompilerServices;
using norlenex.Editor.Controls;

namespace norlenex.Editor
{
    public partial class ElementPropertyView : UserControl
    {
        public ElementPropertyView()
        {
            // Loads the paired AXAML markup; named child controls are unavailable until this call
            // returns.
            InitializeComponent();
        }
    }
}
