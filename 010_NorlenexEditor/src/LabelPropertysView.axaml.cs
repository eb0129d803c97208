using Avalonia.Controls;
using norlenex.Editor.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.Editor.Extensions;
using norlenex.Editor.Models;
using norlenex.Editor.Properties;
using norlenex.Editor.UndoRedos;
using norlenex.utility.Enums;

namespace norlenex.Editor;

public partial class LabelPropertysView : UserControl
{
    public LabelPropertysView()
    {
        // Loads the AXAML layout; named controls stay null until this call returns.
        this.InitializeComponent();
    }
}
