/*
 * Picks the view for the main window's current page: HomeTemplate for a HomeViewModel and
 * LabelTemplate for a LabelViewModel, and Match accepts only those two types. An unset template or
 * any other item builds nothing.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Metadata;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Home;

namespace norlenex.Editor.TemplateSelectors;

public class MainWindowViewModelTemplateSelector : IDataTemplate,ITemplate<object, Control>
{
    /// <summary>
    /// Marks HomeTemplate as the XAML content, so a template written directly inside the selector
    /// fills it.
    /// </summary>
    [Content]
    public IDataTemplate HomeTemplate { get; set; }
    public IDataTemplate LabelTemplate { get; set; }
    public Control? Build(object? data)
    {
        return data switch
        {
            HomeViewModel _ => HomeTemplate?.Build(data),
            LabelViewModel _ => LabelTemplate?.Build(data),
            _ => null
        };
    }

    public bool Match(object? data)
    {
        return data is HomeViewModel or LabelViewModel;
    }
}
