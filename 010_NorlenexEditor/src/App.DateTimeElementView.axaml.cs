/*
 * Builds the view for a date/time element in code. The root layout control is scaled about its
 * centre by its data context's ScaleX and ScaleY. Its single child is a text block that shows the
 * DisplayDateTime value. CreateTextBlock builds that text block and is internal so it can be
 * shared. All of its bindings are reflection paths with no source, so they resolve against the
 * data context the text block inherits. Spacing and font size are passed through converters looked
 * up by key in application resources, which combine the element's value with the owner document's
 * scales.
 */
using ReflectionBinding = Avalonia.Data.Binding;
namespace norlenex.Editor;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Controls;
using System;

public partial class App : Application
{
    private partial class ElementViewBuilders
    {
        public static object BuildDateTimeElementView(IServiceProvider? serviceProvider)
        {
            var root = new ElementLayoutRoot();
            // Everything between BeginInit and EndInit is set while the root is marked as
            // initializing; EndInit completes that before the root is returned.
            root.BeginInit();
            root.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            root.Padding = new Thickness(0.0, 0.0, 0.0, 0.0);
            root.HorizontalAlignment = HorizontalAlignment.Stretch;
            root.VerticalAlignment = VerticalAlignment.Stretch;
            // A relative origin of (0.5, 0.5) scales about the centre, so a ScaleX of 2 widens the
            // content equally to the left and right.
            root.RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative);

            var scaleTransform = new ScaleTransform();
            // A transform has no data context of its own: it reads the root's.
            scaleTransform.Bind(ScaleTransform.ScaleXProperty, new ReflectionBinding("DataContext.ScaleX") { Source = root });
            scaleTransform.Bind(ScaleTransform.ScaleYProperty, new ReflectionBinding("DataContext.ScaleY") { Source = root });
            root.RenderTransform = scaleTransform;

            // The text block's text path is DisplayDateTime, so the date/time view shows its
            // preformatted value rather than a raw date.
            var textBlock = CreateTextBlock("DisplayDateTime");
            root.Child = textBlock;

            // The name scope on the root registers the text block as "TextBlock", matching the
            // Name set in CreateTextBlock, so it can be found by name from the root.
            var nameScope = new NameScope();
            NameScope.SetNameScope(root, nameScope);
            nameScope.Register("TextBlock", textBlock);

            root.EndInit();
            return root;
        }

        /// <summary>
        /// The text block of a date/time or text element: its text (the value at textPath) in the
        /// element's font, spacing and alignment, laid out at the element's unscaled size.
        /// </summary>
        internal static UnionLayoutTextBlock CreateTextBlock(string textPath)
        {
            var textBlock = new UnionLayoutTextBlock();
            textBlock.BeginInit();
            textBlock.Name = "TextBlock";
            // The text block stretches across the full width, so horizontal placement of the text
            // depends on the bound TextAlignment; only the vertical alignment is bound.
            textBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
            textBlock.Bind(Layoutable.VerticalAlignmentProperty, new ReflectionBinding("VerticalAlignment"));
            textBlock.Bind(TemplatedControl.BackgroundProperty, new ReflectionBinding("DisplayBackground"));
            textBlock.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
            textBlock.Bind(TemplatedControl.FontFamilyProperty, new ReflectionBinding("FontFamily"));
            textBlock.Bind(TemplatedControl.FontStyleProperty, new ReflectionBinding("FontStyle"));
            textBlock.Bind(TemplatedControl.FontWeightProperty, new ReflectionBinding("FontWeight"));
            textBlock.Bind(TemplatedControl.ForegroundProperty, new ReflectionBinding("DisplayForeground"));
            // IsPrintView is read from the owner document, not the element, so every element of a
            // document takes the same value.
            textBlock.Bind(CustomTextBlock.IsPrintViewProperty, new ReflectionBinding("OwnerDocument.IsPrintView"));
            textBlock.Bind(CustomTextBlock.TextProperty, new ReflectionBinding(textPath));
            textBlock.Bind(CustomTextBlock.TextAlignmentProperty, new ReflectionBinding("TextAlignment"));
            textBlock.Bind(CustomTextBlock.TextDecorationsProperty, new ReflectionBinding("TextDecorations"));
            textBlock.Bind(CustomTextBlock.TextDirectionProperty, new ReflectionBinding("TextDirection"));
            // The Virtual* properties get the element's raw values, while the real
            // CharacterSpacing, LineSpacing and FontSize below get values converted with the
            // document's LayoutScale.
            textBlock.Bind(UnionLayoutTextBlock.VirtualCharacterSpacingProperty, new ReflectionBinding("CharacterSpacing"));
            textBlock.Bind(UnionLayoutTextBlock.VirtualFontSizeProperty, new ReflectionBinding("FontSize"));
            textBlock.Bind(UnionLayoutTextBlock.VirtualHeightProperty, new ReflectionBinding("Height"));
            textBlock.Bind(UnionLayoutTextBlock.VirtualLineSpacingProperty, new ReflectionBinding("LineSpacing"));
            textBlock.Bind(UnionLayoutTextBlock.VirtualWidthProperty, new ReflectionBinding("Width"));

            // The converter is found by key on Application.Current; the as-cast yields null if
            // there is no current application or the resource is not an IMultiValueConverter.
            var lineSpacingBinding = new MultiBinding
            {
                Converter = Application.Current?.FindResource("LayoutScaleConverter") as IMultiValueConverter,
                Bindings =
                {
                    new ReflectionBinding("LineSpacing"),
                    new ReflectionBinding("OwnerDocument.LayoutScale"),
                },
            };
            textBlock.Bind(CustomTextBlock.LineSpacingProperty, lineSpacingBinding);

            var characterSpacingBinding = new MultiBinding
            {
                Converter = Application.Current?.FindResource("LayoutScaleConverter") as IMultiValueConverter,
                Bindings =
                {
                    new ReflectionBinding("CharacterSpacing"),
                    new ReflectionBinding("OwnerDocument.LayoutScale"),
                },
            };
            textBlock.Bind(CustomTextBlock.CharacterSpacingProperty, characterSpacingBinding);

            // Font size takes three inputs: the element's FontSize, the document's
            // FontSizeDisplayScale and its LayoutScale, combined by DisplayFontSizeConverter.
            var fontSizeBinding = new MultiBinding
            {
                Converter = Application.Current?.FindResource("DisplayFontSizeConverter") as IMultiValueConverter,
                Bindings =
                {
                    new ReflectionBinding("FontSize"),
                    new ReflectionBinding("OwnerDocument.FontSizeDisplayScale"),
                    new ReflectionBinding("OwnerDocument.LayoutScale"),
                },
            };
            textBlock.Bind(TemplatedControl.FontSizeProperty, fontSizeBinding);

            // Visibility depends on the document's IsReadOnly and the element's IsPrint; the rule
            // that combines them lives in MultiConditionOtherConverter.
            var isVisibleBinding = new MultiBinding
            {
                Converter = Application.Current?.FindResource("MultiConditionOtherConverter") as IMultiValueConverter,
                Bindings =
                {
                    new ReflectionBinding("OwnerDocument.IsReadOnly"),
                    new ReflectionBinding("IsPrint"),
                },
            };
            textBlock.Bind(Visual.IsVisibleProperty, isVisibleBinding);

            // EndInit closes the batch opened at BeginInit before the finished text block is
            // handed to the caller.
            textBlock.EndInit();
            return textBlock;
        }
    }
}
