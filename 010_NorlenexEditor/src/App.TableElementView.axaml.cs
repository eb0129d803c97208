/*
 * Builds in code a content panel that shows its data context and switches between an editable and
 * a read-only table template as the owning document's read-only flag changes. Its visibility comes
 * from a converter that combines that flag with a print flag. All resources come from the running
 * application, so a missing application or key gives null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views;
using System;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Application {
    internal static Control BuildLayoutPanel()
    {
        var layoutPanel = new ContentControl
        {
            Name = "LayoutPanel",
            BorderBrush = null,
            BorderThickness = new Thickness(0, 0, 0, 0),
        };
        // A binding with no path binds Content to the DataContext itself, so the chosen template
        // receives the element.
        layoutPanel.Bind(ContentControl.ContentProperty, new ReflectionBinding());

        var visibility = new MultiBinding
        {
            Converter = (IMultiValueConverter?)FindAppResource("MultiConditionToVisibility"),
        };
        visibility.Bindings.Add(new ReflectionBinding("OwnerDocument.IsReadOnly"));
        visibility.Bindings.Add(new ReflectionBinding("IsPrint"));
        layoutPanel.Bind(Visual.IsVisibleProperty, visibility);

        var behaviors = Interaction.GetBehaviors(layoutPanel);
        // The two triggers match the false and true states of the same flag, each installing its
        // own template.
        behaviors.Add(CreateTemplateTrigger("False", "TableEditView"));
        behaviors.Add(CreateTemplateTrigger("True", "TableView"));

        return layoutPanel;
    }

    private static DataTriggerBehavior CreateTemplateTrigger(string readOnlyValue, string templateKey)
    {
        var trigger = new DataTriggerBehavior
        {
            ComparisonCondition = ComparisonConditionType.Equal,
            Value = readOnlyValue,
        };
        trigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("OwnerDocument.IsReadOnly"));
        // The template resource is looked up once, when the trigger is built, not each time it
        // fires.
        trigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = "ContentTemplate",
            Value = FindAppResource(templateKey),
        });
        return trigger;
    }

    private static object? FindAppResource(string key)
    {
        // This returns null when no application is running or the key is absent, and callers pass
        // the result on unchecked.
        return Current?.FindResource(key);
    }

}
