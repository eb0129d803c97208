/*
 * Code-behind for an Avalonia content control whose visual content is defined in paired markup.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Dialogs;
using CommunityToolkit.Mvvm.Messaging;

namespace norlenex.Editor
{
    public partial class RectangleElementPropertysView : ContentControl
    {
        public RectangleElementPropertysView()
        {
            // Loads the paired markup; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
