/*
 * Chooses the view for an enum value. When UseDataTemplateKey is set, it looks for a data template
 * keyed "DataTemplate.{enum type}.{value}", searching from Target when one is given and from the
 * application otherwise. Without a template it shows a text block whose text is the dynamic
 * resource "{enum type}.{value}". When the first lookup fails, that text block is wrapped in a
 * host that repeats the lookup once the host joins the logical tree. Match accepts every item.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Metadata;

namespace norlenex.Editor.TemplateSelectors;

/// <summary>
/// Derives from AvaloniaObject so Target can be a styled property and be bound in markup.
/// </summary>
public class EnumTemplateSelector : AvaloniaObject, IDataTemplate,ITemplate<object, Control>
{
    public bool Match(object? data)
    {
        return true;
    }

    public Control? Build(object? param)
    {
        if (param == null) return null;
        var  enumType = param.GetType();
        var enumTypeName = enumType.Name;
        var enumValueStr = Enum.GetName(enumType, param);
        //首先使用typeof取DataTemplate.{type}.{item}取标题{type}.{item}
        IDataTemplate? theme=null;
        if (UseDataTemplateKey)
        {
            if (Target == null)
            {
                Application.Current.TryFindResource($"DataTemplate.{enumTypeName}.{enumValueStr}", out var resource);
                theme = resource as IDataTemplate;
            }
            else
            {
                Target.TryFindResource($"DataTemplate.{enumTypeName}.{enumValueStr}", out var resource);
                theme = resource as IDataTemplate;
            }
        }

        if (theme == null)
        {
            var resourceKey = $"{enumTypeName}.{enumValueStr}";
            var text = new FuncDataTemplate<object>((value, namescope) =>
            {
                var _anchor = new TextBlock();
                // A dynamic resource reference keeps the text in step when that resource is added
                // or replaced later.
                _anchor[!TextBlock.TextProperty] = new DynamicResourceExtension(resourceKey);
                return _anchor;
            }).Build(param);
            // With template keys turned off, the plain text block is returned and no later lookup
            // happens.
            if (!UseDataTemplateKey)
                return text;
            // The template may stand in the resources of the list that shows the item (WPF's
            // selector looked it up from the item's container): looked up again from there.
            var host = new ContentControl { Content = text };
            // Replaces the text only when a matching IDataTemplate is found, otherwise the text
            // stays; the handler runs on every attach, so re-attaching the host rebuilds its
            // content.
            host.AttachedToLogicalTree += (_, _) =>
            {
                if (host.TryFindResource($"DataTemplate.{enumTypeName}.{enumValueStr}", out var found) && found is IDataTemplate template)
                    host.Content = template.Build(param);
            };
            return host;
        }
        return theme.Build(param);
    }
    
    
    public static readonly StyledProperty<Control> TargetProperty =
        AvaloniaProperty.Register<EnumTemplateSelector, Control>(nameof(Target));

    public Control Target
    {
        get=>GetValue(TargetProperty);
        set => SetValue(TargetProperty, value);
    }
    public bool UseDataTemplateKey { get; set; } = true;
}
