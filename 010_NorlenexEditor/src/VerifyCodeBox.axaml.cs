/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Users;

namespace norlenex.Editor
{
    public partial class VerifyCodeBox : CustomUserControl
    {
        public VerifyCodeBox()
        {
            // Must run before any child control named in the XAML is used.
            this.InitializeComponent();
        }
    }
}
