/*
 * Builds, in code, the visual for one classification entry in a list: a header showing the entry's
 * classification_name, with a thin separator and a hidden accent bar beneath it. Two data triggers
 * on the root grid watch the IsSelected state of the hosting ListBoxItem, one firing on selection
 * and one on deselection. Each trigger shows or hides the bar and restyles the header's colour and
 * weight. BindThrough lets those triggers, which have no visual of their own, bind relative to the
 * header.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class NewLabelWindow : SimpleWindow 
{

    private Control CreateClassificationItem ()
    {
        // Two auto-height rows: the header on top, and the separator and selection bar sharing one
        // cell beneath it.
        var root = new Grid ();
        root.RowDefinitions.Add (new RowDefinition (GridLength.Auto));
        root.RowDefinitions.Add (new RowDefinition (GridLength.Auto));

        var header = new TextBlock
        {
            Name = "classheader",
            Margin = new Thickness (5, 0, 40, 0)
        };
        // The binding has no source, so it reads classification_name from the header's data
        // context, which is the list entry this control displays.
        header.Bind (TextBlock.TextProperty, new ReflectionBinding { Path = "classification_name" });
        // If the resource is missing, the header keeps its default theme.
        if (this.TryFindResource ("class.header.textblock", out var theme))
            header.Theme = theme as ControlTheme;

        var separator = new Rectangle
        {
            Height = 1,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        // A resource observable keeps the fill in step with the resource, so a theme change
        // recolours the separator.
        separator.Bind (Shape.FillProperty, separator.GetResourceObservable ("Separator.Foreground.Light"));

        // Starts hidden; only the selection trigger shows it.
        var selectedFlag = new ClippedBorder
        {
            Name = "selectedFlag",
            Height = 2,
            Margin = new Thickness (0, 0, 35, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom,
            CornerRadius = new CornerRadius (1.5, 1.5, 1.5, 1.5),
            IsVisible = false
        };
        selectedFlag.Bind (Border.BackgroundProperty, selectedFlag.GetResourceObservable ("Panel.Background.Theme"));

        var behaviors = Interaction.GetBehaviors (root);
        // One trigger per state, so every change of IsSelected either applies or undoes the
        // selected look.
        behaviors.Add (CreateSelectionTrigger ("True", header, selectedFlag, "Panel.Header.Foreground.Deep", "Bold"));
        behaviors.Add (CreateSelectionTrigger ("False", header, selectedFlag, "TabControl.Header.Foreground.UnChecked", "Normal"));

        var headerGrid = new Grid ();
        Grid.SetRow (headerGrid, 0);
        headerGrid.Children.Add (header);
        root.Children.Add (headerGrid);

        var flagGrid = new Grid { Margin = new Thickness (0, 7, 0, 0) };
        Grid.SetRow (flagGrid, 1);
        flagGrid.Children.Add (separator);
        // Added after the separator in the same cell, so the bar is drawn over it.
        flagGrid.Children.Add (selectedFlag);
        root.Children.Add (flagGrid);

        return root;
    }

    /// <summary>
    /// Binds a property of a behavior or action (no visual, so it has no data context or
    /// ancestors of its own) through the control it belongs to, the anchor XAML would give it.
    /// </summary>
    private static void BindThrough (Control anchor, AvaloniaObject target, AvaloniaProperty property, ReflectionBinding binding)
    {
        // Passing the anchor to both Initiate and Apply makes relative-source lookups start from
        // the anchor rather than from the behavior.
        BindingOperations.Apply (target, property, binding.Initiate (target, property, anchor)!, anchor);
    }

    private static DataTriggerBehavior CreateSelectionTrigger (string selected, TextBlock header, Control selectedFlag, string foregroundKey, string fontWeight)
    {
        // The actions below run only when the bound IsSelected value matches this string.
        var trigger = new DataTriggerBehavior { Value = selected };
        // The binding walks up from the header (the anchor: the behavior is no visual) to the
        // hosting ListBoxItem. Outside one it never resolves, neither trigger fires, and the item
        // keeps its initial look: flag hidden, header in its theme's colours.
        var isSelected = new ReflectionBinding
        {
            Path = "IsSelected",
            Mode = BindingMode.OneWay,
            RelativeSource = new RelativeSource (RelativeSourceMode.FindAncestor) { AncestorType = typeof (ListBoxItem) }
        };
        BindThrough (header, trigger, DataTriggerBehavior.BindingProperty, isSelected);

        // "True" shows the bar and "False" hides it, so it tracks selection.
        trigger.Actions.Add (new ChangePropertyAction
        {
            PropertyName = "IsVisible",
            TargetObject = selectedFlag,
            Value = selected
        });

        var foreground = new ChangePropertyAction
        {
            PropertyName = "Foreground",
            TargetObject = header
        };
        // Bound rather than set once, so the header colour follows later changes to the resource.
        foreground.Bind (ChangePropertyAction.ValueProperty, header.GetResourceObservable (foregroundKey));
        trigger.Actions.Add (foreground);

        trigger.Actions.Add (new ChangePropertyAction
        {
            PropertyName = "FontWeight",
            TargetObject = header,
            Value = fontWeight
        });

        // The caller adds the trigger to the root's behaviors.
        return trigger;
    }
}
