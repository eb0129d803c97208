/*
 * Builds the two item layouts of the classification list in code. A top-level item is a name with
 * a thin line under it, and a sub-classification item is a name on a rounded background. Both bind
 * their text to "classification_name" of the data context. Both read selection from the enclosing
 * ListBoxItem through CreateIsSelectedBinding. The top-level item switches its line's visibility,
 * while the sub-item swaps background and text colours through data triggers.
 */
using System.ComponentModel;
using System.Reactive;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Svg.Skia;
using norlenex.Editor.Controls;
using ReactiveUI;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;
namespace norlenex.Editor;

public partial class IndustryTemplateDialog : SimpleWindow
{
    /// <summary>
    /// A top-level classification: its name over the line that marks the selected one.
    /// </summary>
    private Control BuildRootClassificationItem()
    {
        // Row 0 holds the name and row 1 holds the selection line, each only as tall as its
        // content.
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };

        var headerBorder = new ClippedBorder
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        BindResource(headerBorder, Border.BackgroundProperty, "Panel.Background.Transparent");
        var header = new TextBlock
        {
            Name = "classheader",
            Margin = new Thickness(17.5, 0, 17.5, 0),
            Foreground = Brushes.White,
            Theme = FindTheme("class1.header.textblock")
        };
        header.Bind(TextBlock.TextProperty, new ReflectionBinding("classification_name"));
        headerBorder.Child = header;
        grid.Children.Add(headerBorder);

        // The line ends up inset 5 + 13 = 18 on each side, close to the name's 17.5 margin, so it
        // spans about the width of the text.
        var flagGrid = new Grid { Margin = new Thickness(5, 4, 5, 0) };
        Grid.SetRow(flagGrid, 1);
        var selectedFlag = new ClippedBorder
        {
            Name = "selectedFlag",
            Height = 2,
            Margin = new Thickness(13, 0, 13, 0),
            CornerRadius = new CornerRadius(1.5),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        BindResource(selectedFlag, Border.BackgroundProperty, "Menu.Button.Foreground.White");
        // The line shows only while the nearest ListBoxItem ancestor is selected. Outside a
        // ListBoxItem the binding has no source.
        selectedFlag.Bind(Visual.IsVisibleProperty, CreateIsSelectedBinding());
        flagGrid.Children.Add(selectedFlag);
        grid.Children.Add(flagGrid);
        return grid;
    }

    /// <summary>
    /// A classification under the selected top-level one: its name on a rounded background that
    /// takes the theme colour (and white text) while it is selected.
    /// </summary>
    private Control BuildClassificationItem()
    {
        var grid = new Grid();
        var selectedFlag = new ClippedBorder
        {
            Name = "selectedFlag",
            Height = 30,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            CornerRadius = new CornerRadius(4)
        };
        var header = new TextBlock
        {
            Name = "classheader",
            Margin = new Thickness(10, 0, 10, 0),
            Theme = FindTheme("class2.header.textblock")
        };
        header.Bind(TextBlock.TextProperty, new ReflectionBinding("classification_name"));
        selectedFlag.Child = header;
        grid.Children.Add(selectedFlag);

        // One trigger for true and one for false. Without the false trigger, an item would keep
        // the theme colour and white text after it was deselected.
        foreach (var selected in new[] { true, false })
        {
            var trigger = new DataTriggerBehavior { Value = selected };
            // The binding is initiated with grid as its anchor, so the ancestor search starts from
            // the item's root control.
            BindingOperations.Apply(trigger, DataTriggerBehavior.BindingProperty, CreateIsSelectedBinding().Initiate(trigger, DataTriggerBehavior.BindingProperty, grid)!);
            trigger.Actions.Add(new ChangePropertyAction
            {
                TargetObject = selectedFlag,
                PropertyName = "Background",
                Value = this.FindResource(selected ? "Panel.Background.Theme" : "Panel.Background.Transparent")
            });
            trigger.Actions.Add(new ChangePropertyAction
            {
                TargetObject = header,
                PropertyName = "Foreground",
                Value = this.FindResource(selected ? "Menu.Button.Foreground.White" : "Panel.Header.Foreground")
            });
            // Both triggers are attached to grid, the same control that anchors their bindings.
            Interaction.GetBehaviors(grid).Add(trigger);
        }
        return grid;
    }

    private static ReflectionBinding CreateIsSelectedBinding()
    {
        // OneWay because selection is only read here, never written back to the ListBoxItem.
        return new ReflectionBinding
        {
            Path = "IsSelected",
            Mode = BindingMode.OneWay,
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBoxItem) }
        };
    }
}
