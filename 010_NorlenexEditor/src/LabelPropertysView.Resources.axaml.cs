using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using norlenex.Editor.Controls;
using norlenex.Editor.Converters;
using norlenex.Editor.TemplateSelectors;
using Norlenex.Document.Views.Converters;
using ReflectionBinding = Avalonia.Data.Binding;
using ShapePath = Avalonia.Controls.Shapes.Path;

namespace norlenex.Editor;

public partial class LabelPropertysView : UserControl
{
    private EnumTemplateSelector CreateTargetTemplateSelector()
    {
        var selector = new EnumTemplateSelector();
        selector.Bind(EnumTemplateSelector.TargetProperty, new ReflectionBinding { Path = "#_this" });
        return selector;
    }

    private static object[] CreateConverters()
    {
        return new object[]
        {
            new EnumDescriptionConverter(),
            new EnumValueConverter(),
            new ReverseBoolConverter(),
            new BooleanToTextBlockConverter(),
            new IntValueToEnableConverter { FlagValue = 2 },
        };
    }

    private ControlTheme CreateDescTextBlockTheme()
    {
        return CreateDerivedTheme(typeof(TextBlock), "TextBlock.Element.Property.Panel.Desc");
    }

    private ControlTheme CreateNullableDecimalBoxTheme()
    {
        return CreateDerivedTheme(typeof(NullableDecimalBox), "DefualtNullableDecimalBoxStyle");
    }

    private ControlTheme CreateDerivedTheme(Type targetType, string baseThemeKey)
    {
        return new ControlTheme
        {
            BasedOn = this.FindResource(baseThemeKey) as ControlTheme,
            TargetType = targetType,
        };
    }

    private static EnumTemplateSelector CreateKeylessTemplateSelector()
    {
        return new EnumTemplateSelector { UseDataTemplateKey = false };
    }

    private static IDataTemplate[] CreateMirrorTypeTemplates()
    {
        return new IDataTemplate[]
        {
            CreateMirrorTypeTemplate("Geometrys.Icons.MirrorType.None"),
            CreateMirrorTypeTemplate("Geometrys.Icons.MirrorType.UpDown"),
            CreateMirrorTypeTemplate("Geometrys.Icons.MirrorType.LeftRight"),
        };
    }

    private static IDataTemplate CreateMirrorTypeTemplate(string geometryKey)
    {
        return new FuncDataTemplate<object>((_, _) => CreateMirrorTypeIcon(geometryKey));
    }

    private static ShapePath CreateMirrorTypeIcon(string geometryKey)
    {
        var icon = new ShapePath
        {
            Width = 19,
            Height = 19,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Stretch = Stretch.Uniform,
            StrokeThickness = 0,
        };
        icon.Bind(ShapePath.DataProperty, icon.GetResourceObservable(geometryKey));
        icon.Bind(Shape.FillProperty, new ReflectionBinding
        {
            Path = "Foreground",
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(EasyColorRadioButton) },
            Mode = BindingMode.OneWay,
        });
        return icon;
    }

    private TextBlock CreatePrintDirectionTextBlock()
    {
        return CreateConvertedTextBlock("PrintDirectionConverter", ".");
    }

    private TextBlock CreateEnumDescriptionTextBlock()
    {
        return CreateConvertedTextBlock("EnumDescriptionConverter", null);
    }

    private TextBlock CreateConvertedTextBlock(string converterKey, string? path)
    {
        var binding = new ReflectionBinding { Converter = this.FindResource(converterKey) as IValueConverter };
        if (path != null)
        {
            binding.Path = path;
        }
        var textBlock = new TextBlock { MinWidth = 60 };
        textBlock.Bind(TextBlock.TextProperty, binding);
        return textBlock;
    }
}
