/*
 * Sets up the application object and builds, in code rather than XAML, the visual tree for one
 * layout cell. The cell is a clipping grid rotated by the parent's cell angle, holding a text
 * block whose properties are bound by name to the data context. Raw model values go to the text
 * block directly, while margin, spacing and font size pass through multi-bindings whose converters
 * come from application resources by key. A helper also strips the data-annotation validators from
 * Avalonia's binding plugins.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Norlenex.Document.Views.Controls;
using norlenex.Util;
using norlenex.Util.Resources;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application
{
    /// <summary>
    /// Loads the XAML markup paired with this class onto the application instance.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void DisableAvaloniaDataAnnotationValidation()
    {
        // Get an array of plugins to remove
        var dataValidationPluginsToRemove =
            BindingPlugins.DataValidators.OfType<DataAnnotationsValidationPlugin>().ToArray();

        // remove each entry found
        foreach (var plugin in dataValidationPluginsToRemove)
        {
            // The loop walks the array copy, not DataValidators itself, so removing entries does
            // not change the collection being enumerated.
            BindingPlugins.DataValidators.Remove(plugin);
        }
    }

    internal Control BuildUnionLayoutCell()
    {
        // The cell gets its own name scope so the ElementName binding further down can find
        // "LayoutGrid" without relying on any outer scope.
        var nameScope = new NameScope();
        var layoutGrid = new Grid
        {
            Name = "LayoutGrid",
            ClipToBounds = true
        };
        NameScope.SetNameScope(layoutGrid, nameScope);
        nameScope.Register("LayoutGrid", layoutGrid);

        var rotation = new RotateTransform();
        // A RotateTransform has no data context of its own, so the grid is passed as the anchor
        // and the path is resolved against the grid's data context.
        rotation.Bind(RotateTransform.AngleProperty, new ReflectionBinding("Parent.CellAngle"), layoutGrid);
        layoutGrid.RenderTransform = rotation;

        var textBlock = new UnionLayoutTextBlock { Name = "cutomTextBlock" };
        layoutGrid.Children.Add(textBlock);
        nameScope.Register("cutomTextBlock", textBlock);

        // The text block's maximum height tracks the grid's measured height, so text cannot grow
        // taller than the cell; anything that still overflows is clipped by ClipToBounds.
        textBlock.Bind(Layoutable.MaxHeightProperty, new ReflectionBinding("Bounds.Height")
        {
            ElementName = "LayoutGrid",
            NameScope = new WeakReference<INameScope?>(nameScope)
        });
        textBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
        textBlock.VerticalAlignment = VerticalAlignment.Center;
        textBlock.Bind(TemplatedControl.BackgroundProperty, new ReflectionBinding("DisplayBackground"));
        textBlock.BorderThickness = new Thickness(0);
        textBlock.Bind(TemplatedControl.FontFamilyProperty, new ReflectionBinding("FontFamily"));
        textBlock.Bind(TemplatedControl.FontStyleProperty, new ReflectionBinding("FontStyle"));
        textBlock.Bind(TemplatedControl.FontWeightProperty, new ReflectionBinding("FontWeight"));
        textBlock.Bind(TemplatedControl.ForegroundProperty, new ReflectionBinding("DisplayForeground"));
        // Pointer input passes through the text block to the grid and whatever lies beneath it.
        textBlock.IsHitTestVisible = false;
        textBlock.Bind(CustomTextBlock.IsPrintViewProperty, new ReflectionBinding("OwnerDocument.IsPrintView"));
        textBlock.Bind(CustomTextBlock.TextProperty, new ReflectionBinding("Text"));
        textBlock.Bind(CustomTextBlock.TextAlignmentProperty, new ReflectionBinding("TextAlignment"));
        textBlock.Bind(CustomTextBlock.TextDecorationsProperty, new ReflectionBinding("TextDecorations"));
        textBlock.Bind(CustomTextBlock.TextDirectionProperty, new ReflectionBinding("TextDirection"));
        // The Virtual properties receive the unscaled model values; the display values bound below
        // are scaled by the document's layout settings.
        textBlock.Bind(UnionLayoutTextBlock.VirtualCharacterSpacingProperty, new ReflectionBinding("CharacterSpacing"));
        textBlock.Bind(UnionLayoutTextBlock.VirtualFontSizeProperty, new ReflectionBinding("FontSize"));
        textBlock.Bind(UnionLayoutTextBlock.VirtualHeightProperty, new ReflectionBinding("Height"));
        textBlock.Bind(UnionLayoutTextBlock.VirtualLineSpacingProperty, new ReflectionBinding("LineSpacing"));
        textBlock.Bind(UnionLayoutTextBlock.VirtualWidthProperty, new ReflectionBinding("Width"));

        textBlock.Bind(Layoutable.MarginProperty,
            ScaledBinding("LayoutThicknessScaleConverter", "Padding", "OwnerDocument.LayoutScale"));
        textBlock.Bind(CustomTextBlock.LineSpacingProperty,
            ScaledBinding("LayoutScaleConverter", "LineSpacing", "OwnerDocument.LayoutScale"));
        textBlock.Bind(CustomTextBlock.CharacterSpacingProperty,
            ScaledBinding("LayoutScaleConverter", "CharacterSpacing", "OwnerDocument.LayoutScale"));
        // Font size takes two scale inputs, and the converter receives them in this order:
        // FontSize, display scale, then layout scale.
        textBlock.Bind(TemplatedControl.FontSizeProperty,
            ScaledBinding("DisplayFontSizeConverter", "FontSize", "OwnerDocument.FontSizeDisplayScale", "OwnerDocument.LayoutScale"));

        // Marks the scope as finished so name lookups waiting on it can resolve; both names are
        // registered before this point.
        nameScope.Complete();
        return layoutGrid;
    }

    /// <summary>
    /// Builds a multi-binding whose converter is looked up from resources by key, with one child
    /// binding per path in the given order, so the converter's values list matches the order of the
    /// paths.
    /// </summary>
    private MultiBinding ScaledBinding(string converterKey, params string[] paths)
    {
        var binding = new MultiBinding
        {
            Converter = (IMultiValueConverter?)this.FindResource(converterKey)
        };
        foreach (var path in paths)
        {
            binding.Bindings.Add(new ReflectionBinding(path));
        }
        return binding;
    }
}
