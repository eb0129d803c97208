/*
 * A toolbar control whose OwnerParagraph exposes the bound Document cast to ParagraphWriteModel,
 * or null when no document is set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using norlenex.Editor.ViewModels;
using Avalonia.Media;
using Avalonia.Collections;
using Avalonia.Controls.Presenters;
using Avalonia.Layout;

namespace norlenex.Editor.Controls;

public partial class ToolBarXamlControl : PropertyBindableUserControl
{
    public ToolBarXamlControl()
    {
        InitializeComponent();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
    }

    /// <summary>
    /// A Document that is not a ParagraphWriteModel makes the cast throw rather than return null.
    /// </summary>
    internal ParagraphWriteModel? OwnerParagraph => Document switch
    {
        null => null,
        _ => ((ParagraphWriteModel)Document),
    };
}
