/*
 * Builds the view for a view model by naming convention and instantiating it; when no type has the
 * derived name, it shows a text block with that name.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using norlenex.Editor.ViewModels;
using System;

namespace norlenex.Editor;

public class ViewLocator : IDataTemplate
{
    public Control Build(object? param)
    {
        if (param is null)
            return null!;

        // Every occurrence is replaced, so a.ViewModels.MainViewModel becomes a.Views.MainView.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }
        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
