/*
 * Builds views for printer objects, since Match accepts only IPrinter, from a data template keyed
 * by type name and an optional member name. Without a template it falls back to a text block bound
 * to that member. TargetType, when set, both filters which items get a view and replaces the
 * runtime type name in the key.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Metadata;
using norlenex.Print;

namespace norlenex.Editor.TemplateSelectors;

public class TypeMemberTemplateSelector : IDataTemplate, ITemplate<object, Control>
{
    public bool Match(object? data)
    {
        return data is IPrinter;
    }

    public Control? Build(object? param)
    {
        if (param == null) return null;
        //TargetType明确指定的Type，会优先查找。所以，TargetType只能指定为基类型或interface型
        var enumType = param.GetType();
        var enumTypeName = enumType.Name;
        if (TargetType != null)
        {
            // An item whose type is not TargetType, does not derive from it and does not implement
            // it gets no control.
            if (enumType != TargetType 
                && !enumType.IsSubclassOf(TargetType) 
                && !enumType.GetInterfaces().Contains(TargetType))
            {
                return null;
            }
            // Using TargetType's name lets every matching type share one template key.
            enumTypeName = TargetType.Name;
        }
        
        //首先使用typeof取DataTemplate.{type}.{item}取标题{type}.{item}
        DataTemplate?theme=null;
        // With TargetType IPrinter and TargetMemberName "Name" the key is
        // "DataTemplate.IPrinter.Name"; a blank member name gives "DataTemplate.IPrinter".
        var key = string.IsNullOrWhiteSpace(TargetMemberName) ? "" : $".{TargetMemberName}";
        if (UseDataTemplateKey)
        {
            Application.Current.TryFindResource($"DataTemplate.{enumTypeName}{key}", out var resource);
            theme = resource as DataTemplate;
        }
        
        if (theme == null)
        {
            // With no member name, the binding path falls back to the type name, so text appears
            // only if the item has a property of that name.
            var bindingPath = !string.IsNullOrWhiteSpace(TargetMemberName) ? TargetMemberName : enumTypeName;
            return new FuncDataTemplate<object>((value, namescope) =>
            {
                var _anchor = new TextBlock();
                _anchor[!TextBlock.TextProperty] = new Binding(bindingPath);
                return _anchor;
            }).Build(param);
        }
        return theme.Build(param);
    }

    public Type? TargetType { get; set; }

    public bool UseDataTemplateKey { get;set; } = true;
    
    public string? TargetMemberName { get; set; }
}
