/*
 * Builds the view for a bool from a data template keyed "DataTemplate.{PropertyName}.True" or
 * ".False". When no template is found, it falls back to a text block that shows the resource with
 * the same name minus the prefix. Match accepts every item, but Build returns null for anything
 * that is not a bool.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Metadata;

namespace norlenex.Editor.TemplateSelectors;

public class BoolTemplateSelector : IDataTemplate,ITemplate<object, Control>
{
    public bool Match(object? data)
    {
        return true;
    }

    public Control? Build(object? param)
    {
        if (param == null) return null;
        if(param is not bool enumValueStr) return null;
        var enumValueStr1 = enumValueStr ? "True" : "False";
        DataTemplate? theme = null;
        if (Target == null)
        {
            Application.Current.TryFindResource($"DataTemplate.{PropertyName}.{enumValueStr1}", out var resource);
            theme = resource as DataTemplate;
        }
        else
        {
            // Target must be a Control type with a parameterless constructor; the lookup runs on
            // this newly created instance, which is not placed in any tree.
            var target = (Control)Activator.CreateInstance(Target);
            target.TryFindResource($"DataTemplate.{PropertyName}.{enumValueStr1}", out var resource);
            theme = resource as DataTemplate;
        }
        if (theme == null)
        {
            // For example, PropertyName "IsBold" with true gives "DataTemplate.IsBold.True". The
            // fallback shows the resource text "IsBold.True".
            var resourceKey = $"{PropertyName}.{enumValueStr1}";
            return new FuncDataTemplate<object>((value, namescope) =>
            {
                var _anchor = new TextBlock();
                // Bound to the resource observable rather than read once, so the text follows
                // later changes to that resource.
                _anchor.Bind(TextBlock.TextProperty, _anchor.GetResourceObservable(resourceKey));
                return _anchor;
            }).Build(param);
        }
        return theme.Build(param);
    }
    
    public Type Target { get; set; }
    public string PropertyName { get; set; }
}
