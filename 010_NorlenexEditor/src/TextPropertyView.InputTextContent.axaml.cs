/*
 * Builds, in code, the text-entry panel of the text property view: a rounded, clipped border
 * around a grid whose data context comes from the nearest ancestor TabControl, holding one
 * wrapping text box. The box's text is bound two-way to InputText and updates on every keystroke.
 * Its other settings come from that same data context, from the TabControl, or from resources.
 * When the box loses focus, a behavior calls RaisePropertyChanged on its data context. The box is
 * registered as InputTextBox in the given name scope, if there is one.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using norlenex.Editor.Controls;
using Norlenex.Document.Views.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

/// <summary>
/// 标签属性界面
/// </summary>
public partial class TextPropertyView : UserControl
{

    /// <summary>
    /// Each call returns a new RelativeSource that walks up the tree to the nearest TabControl
    /// ancestor.
    /// </summary>
    private static RelativeSource FindTabControl() =>
        new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TabControl) };

    private Control BuildInputTextContent(INameScope nameScope)
    {
        var border = new ClippedBorder
        {
            Background = Brushes.Transparent,
            BorderBrush = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(0, 5, 5, 5),
        };

        var grid = new Grid
        {
            Background = Brushes.Transparent,
        };
        // Taking the TabControl's DataContext here makes the text box's path-only bindings below
        // resolve against it.
        grid.Bind(DataContextProperty, new ReflectionBinding("DataContext")
        {
            RelativeSource = FindTabControl(),
        });
        border.Child = grid;

        var textBox = new AutoSelectEndTextBox
        {
            Name = "InputTextBox",
            Height = 75,
            Padding = new Thickness(11, 10, 11, 10),
            HorizontalContentAlignment = HorizontalAlignment.Left,
            VerticalContentAlignment = VerticalAlignment.Top,
            Background = Brushes.Transparent,
            BorderBrush = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            TextWrapping = TextWrapping.Wrap,
        };
        // When nameScope is null, the box is simply not registered.
        nameScope?.Register("InputTextBox", textBox);
        grid.Children.Add(textBox);

        textBox.Bind(TextBox.AcceptsReturnProperty, new ReflectionBinding("AcceptsReturn"));
        textBox.Bind(TemplatedControl.FontFamilyProperty, textBox.GetResourceObservable("DefaultFontFamily"));
        textBox.Bind(TemplatedControl.ForegroundProperty, new ReflectionBinding
        {
            RelativeSource = FindTabControl(),
            Path = "Foreground",
            Mode = BindingMode.OneWay,
        });
        textBox.Bind(InputMethod.IsInputMethodEnabledProperty, new ReflectionBinding("IsInputMethodEnabled"));
        ScrollViewer.SetHorizontalScrollBarVisibility(textBox, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(textBox, ScrollBarVisibility.Auto);
        // Bound to a resource observable, so Tag follows later changes to that resource.
        textBox.Bind(TagProperty, textBox.GetResourceObservable("DataBinding.InputContent.Tip"));
        // PropertyChanged pushes each edit into InputText at once, rather than waiting for focus
        // loss.
        textBox.Bind(TextBox.TextProperty, new ReflectionBinding("InputText")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        });
        // The theme is applied only if the resource exists and is a ControlTheme; otherwise the
        // default TextBox theme stays.
        if (this.TryFindResource("TextElement.DataBindings.TagAsTipTextBoxStyle", out var theme) && theme is ControlTheme controlTheme)
        {
            textBox.Theme = controlTheme;
        }

        var raisePropertyChanged = new CallMethodAction
        {
            MethodName = "RaisePropertyChanged",
        };
        // A binding with no path targets the box's own DataContext, inherited from the grid.
        raisePropertyChanged.Bind(CallMethodAction.TargetObjectProperty, new ReflectionBinding());

        var lostFocusTrigger = new EventTriggerBehavior
        {
            EventName = "LostFocus",
        };
        lostFocusTrigger.Actions.Add(raisePropertyChanged);
        Interaction.GetBehaviors(textBox).Add(lostFocusTrigger);

        return border;
    }

    /// <summary>
    /// The template ignores the item and passes only the name scope on.
    /// </summary>
    private IDataTemplate CreateItemTemplate() =>
        new FuncDataTemplate<object>((_, nameScope) => BuildItemTemplateContent(nameScope));
}
