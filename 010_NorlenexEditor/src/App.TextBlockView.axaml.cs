/*
 * Builds, in code, a view that shows one text item: a Viewbox that stretches a CustomTextBlock to
 * fill the space it is given. The text block is registered under "TextBlock" in the caller's name
 * scope, and its properties are bound by path to the data context. Spacing and font size each come
 * from a multi-binding that joins the item's own value with document-wide scale values through a
 * converter taken from the application's resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    private Control BuildTextBlockView(INameScope nameScope)
    {
        // Stretch.Fill scales the child separately on each axis to the Viewbox bounds, so the text
        // is scaled to fit, not wrapped again.
        var viewbox = new Viewbox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            ClipToBounds = false,
            FocusAdorner = null,
            Focusable = false,
            Stretch = Stretch.Fill
        };

        var textBlock = new CustomTextBlock
        {
            Name = "TextBlock",
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            ClipToBounds = false,
            FocusAdorner = null
        };
        viewbox.Child = textBlock;
        // Registering under the same string as Name lets name lookups in this scope find the
        // block.
        nameScope.Register("TextBlock", textBlock);

        // The paths resolve against the data context that the block inherits from the Viewbox.
        textBlock.Bind(TemplatedControl.BackgroundProperty, new ReflectionBinding("DisplayBackground"));
        textBlock.Bind(TemplatedControl.FontFamilyProperty, new ReflectionBinding("FontFamily"));
        textBlock.Bind(TemplatedControl.FontStyleProperty, new ReflectionBinding("FontStyle"));
        textBlock.Bind(TemplatedControl.FontWeightProperty, new ReflectionBinding("FontWeight"));
        textBlock.Bind(TemplatedControl.ForegroundProperty, new ReflectionBinding("DisplayForeground"));
        textBlock.Bind(CustomTextBlock.IsPrintViewProperty, new ReflectionBinding("OwnerDocument.IsPrintView"));
        textBlock.Bind(CustomTextBlock.TextProperty, new ReflectionBinding("Text"));
        textBlock.Bind(CustomTextBlock.TextAlignmentProperty, new ReflectionBinding("TextAlignment"));
        textBlock.Bind(CustomTextBlock.TextDecorationsProperty, new ReflectionBinding("TextDecorations"));
        textBlock.Bind(CustomTextBlock.TextDirectionProperty, new ReflectionBinding("TextDirection"));
        // The converter gets the item's LineSpacing and the document's LayoutScale in that order.
        textBlock.Bind(CustomTextBlock.LineSpacingProperty,
            CreateMultiBinding("LayoutScaleConverter", "LineSpacing", "OwnerDocument.LayoutScale"));
        textBlock.Bind(CustomTextBlock.CharacterSpacingProperty,
            CreateMultiBinding("LayoutScaleConverter", "CharacterSpacing", "OwnerDocument.LayoutScale"));
        // Font size takes three inputs, in order: the item's FontSize, the display scale and the
        // layout scale.
        textBlock.Bind(TemplatedControl.FontSizeProperty,
            CreateMultiBinding("DisplayFontSizeConverter", "FontSize", "OwnerDocument.FontSizeDisplayScale", "OwnerDocument.LayoutScale"));

        return viewbox;
    }

    /// <summary>
    /// Paths are added in the given order, which is the order the converter receives their values.
    /// </summary>
    private MultiBinding CreateMultiBinding(string converterKey, params string[] paths)
    {
        var binding = new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource(converterKey)
        };
        foreach (var path in paths)
        {
            binding.Bindings.Add(new ReflectionBinding(path));
        }
        return binding;
    }
}
