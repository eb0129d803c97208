/*
 * Loads this user control's markup, then binds the control to the application's single shared view
 * model instance.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Templates;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Codes;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Document.Views.ViewModels.Tables;
using Norlenex.Document.Views.ViewModels.Terminals;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Navigates;

namespace norlenex.Editor.Views.PropertyViews;

public partial class PropertysEditor : UserControl
{
    public PropertysEditor()
    {
        InitializeComponent();
        // Assigning the shared instance directly overrides any data context the control would
        // otherwise inherit from its parent.
        DataContext = AppViewModel.Instance;
    }
}
