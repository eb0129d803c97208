/*
 * Declares an Avalonia user control whose constructor only loads the layout from its paired XAML
 * markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using norlenex.Editor.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;

namespace norlenex.Editor
{
    public partial class AutoWidthLabelSettingView : UserControl
    {
        public AutoWidthLabelSettingView()
        {
            // Without this call the control stays empty, since its content comes from the markup.
            InitializeComponent();
        }
    }
}
