/*
 * Builds, in code, a small editing panel: a multi-line text input stacked above an increment
 * editor made of a labelled numeric text box and a slider. The static builder creates a fresh name
 * scope, nests rounded borders, a stack panel and grids, registers two named elements, and returns
 * the outermost border as the root. The panel takes its data context, background, border brush and
 * foreground from the nearest TabControl ancestor. Its other texts, fonts and themes come from
 * resource lookups by key.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.Controls;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor
{
    public partial class TextPropertyView : UserControl
    {
        private class AutoIncreaseTemplate
        {
            /// <summary>
            /// Each call returns a new RelativeSource that searches upward for the nearest
            /// TabControl. Both the stack panel's DataContext binding and FromTabControl depend on
            /// it.
            /// </summary>
            private static RelativeSource TabControlAncestor()
            {
                return new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TabControl) };
            }

            /// <summary>
            /// Creates a one-way binding to a property of the ancestor TabControl, so the input
            /// box's colors follow the tab control but never write back to it.
            /// </summary>
            private static ReflectionBinding FromTabControl(string path)
            {
                return new ReflectionBinding(path)
                {
                    RelativeSource = TabControlAncestor(),
                    Mode = BindingMode.OneWay
                };
            }

            public static object BuildAutoIncreaseContent(IServiceProvider serviceProvider)
            {
                // The scope is attached to the root border, so names registered here resolve only
                // within this built tree. Each Register call uses the same string as the element's
                // Name.
                var nameScope = new NameScope();

                var outerBorder = new ClippedBorder();
                NameScope.SetNameScope(outerBorder, nameScope);
                // Alpha 0x00 makes these brushes fully transparent, so the border only contributes
                // its rounded clipping of radius 5.
                outerBorder.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                outerBorder.BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFFu);
                outerBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                outerBorder.CornerRadius = new CornerRadius(5, 5, 5, 5);

                var stackPanel = new StackPanel();
                outerBorder.Child = stackPanel;
                stackPanel.Bind(Panel.BackgroundProperty, stackPanel.GetResourceObservable("Panel.Background.LightLight"));
                // The stack panel copies the TabControl's DataContext. Every plain path binding
                // further down resolves against that object, including AcceptsReturn, InputText
                // and DataBinding.Increment.
                stackPanel.Bind(StyledElement.DataContextProperty, new ReflectionBinding("DataContext") { RelativeSource = TabControlAncestor() });
                stackPanel.Orientation = Orientation.Vertical;

                var inputBorder = new ClippedBorder();
                stackPanel.Children.Add(inputBorder);
                inputBorder.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                inputBorder.BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFFu);
                inputBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                // Only the bottom-right and bottom-left corners are rounded, because CornerRadius
                // takes the order top-left, top-right, bottom-right, bottom-left.
                inputBorder.CornerRadius = new CornerRadius(0, 0, 5, 5);

                var inputTextBox = new AutoSelectEndTextBox();
                inputBorder.Child = inputTextBox;
                inputTextBox.Name = "InputTextBox";
                nameScope.Register("InputTextBox", inputTextBox);
                inputTextBox.Height = 75;
                inputTextBox.Padding = new Thickness(11, 10, 11, 10);
                inputTextBox.HorizontalContentAlignment = HorizontalAlignment.Left;
                inputTextBox.VerticalContentAlignment = VerticalAlignment.Top;
                inputTextBox.Bind(TextBox.AcceptsReturnProperty, new ReflectionBinding("AcceptsReturn"));
                inputTextBox.Bind(TemplatedControl.BackgroundProperty, FromTabControl("Background"));
                // The border brush is bound to the tab control's Background rather than a border
                // color, so the edge blends into the fill.
                inputTextBox.Bind(TemplatedControl.BorderBrushProperty, FromTabControl("Background"));
                inputTextBox.BorderThickness = new Thickness(0, 0, 0, 0);
                inputTextBox.Bind(TemplatedControl.FontFamilyProperty, inputTextBox.GetResourceObservable("DefaultFontFamily"));
                inputTextBox.Bind(TemplatedControl.ForegroundProperty, FromTabControl("Foreground"));
                inputTextBox.Bind(InputMethod.IsInputMethodEnabledProperty, new ReflectionBinding("IsInputMethodEnabled"));
                // Caps typed input at 512 characters.
                inputTextBox.MaxLength = 512;
                ScrollViewer.SetHorizontalScrollBarVisibility(inputTextBox, ScrollBarVisibility.Disabled);
                ScrollViewer.SetVerticalScrollBarVisibility(inputTextBox, ScrollBarVisibility.Auto);
                // Tag is not used for data here. It receives a resource string looked up by key.
                inputTextBox.Bind(Control.TagProperty, inputTextBox.GetResourceObservable("DataBinding.InputContent.Tip"));
                // With PropertyChanged, every keystroke is pushed to InputText immediately instead
                // of only when focus leaves the box.
                inputTextBox.Bind(TextBox.TextProperty, new ReflectionBinding("InputText")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
                inputTextBox.TextWrapping = TextWrapping.Wrap;
                inputTextBox.Bind(StyledElement.ThemeProperty, inputTextBox.GetResourceObservable("TextElement.DataBindings.TagAsTipTextBoxStyle"));

                // When the box loses focus, RaisePropertyChanged is called on the target. The
                // pathless binding makes that target the current DataContext itself.
                var lostFocusTrigger = new EventTriggerBehavior();
                lostFocusTrigger.EventName = "LostFocus";
                var raisePropertyChangedAction = new CallMethodAction();
                raisePropertyChangedAction.MethodName = "RaisePropertyChanged";
                raisePropertyChangedAction.Bind(CallMethodAction.TargetObjectProperty, new ReflectionBinding());
                lostFocusTrigger.Actions.Add(raisePropertyChangedAction);
                Interaction.GetBehaviors(inputTextBox).Add(lostFocusTrigger);

                var incrementHost = new Grid();
                stackPanel.Children.Add(incrementHost);
                // The host's -5 top margin and the inner grid's +5 top margin cancel out, so the
                // increment content starts where it otherwise would while the host overlaps the
                // input area by 5.
                incrementHost.Margin = new Thickness(0, -5, 0, 0);
                incrementHost.ZIndex = 0;

                var incrementGrid = new Grid();
                incrementHost.Children.Add(incrementGrid);
                incrementGrid.Margin = new Thickness(0, 5, 0, 0);
                // Two auto-height rows: row 0 holds the label and number box, and row 1 holds the
                // slider.
                incrementGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                incrementGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var headerGrid = new Grid();
                incrementGrid.Children.Add(headerGrid);
                Grid.SetRow(headerGrid, 0);
                headerGrid.Margin = new Thickness(0, 20, 0, 0);
                // Two star columns split the header width equally, with the label aligned left in
                // the first and the number box aligned right in the second.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition());

                var incrementLabel = new TextBlock();
                headerGrid.Children.Add(incrementLabel);
                incrementLabel.Name = "textPanelText2";
                nameScope.Register("textPanelText2", incrementLabel);
                Grid.SetColumn(incrementLabel, 0);
                incrementLabel.HorizontalAlignment = HorizontalAlignment.Left;
                incrementLabel.VerticalAlignment = VerticalAlignment.Center;
                incrementLabel.Bind(TextBlock.TextProperty, incrementLabel.GetResourceObservable("DataBinding.AutoIncrease.Increment"));
                incrementLabel.Bind(StyledElement.ThemeProperty, incrementLabel.GetResourceObservable("TextBlock.Element.Property.Panel.Desc"));

                var incrementTextBox = new NullableDecimalTextBox();
                headerGrid.Children.Add(incrementTextBox);
                Grid.SetColumn(incrementTextBox, 1);
                incrementTextBox.HorizontalAlignment = HorizontalAlignment.Right;
                incrementTextBox.VerticalAlignment = VerticalAlignment.Center;
                incrementTextBox.AcceptsReturn = false;
                incrementTextBox.Bind(TextBox.CaretBrushProperty, incrementTextBox.GetResourceObservable("TextBoxBase.CaretBrush.Background"));
                // These values configure the NullableDecimalTextBox control, which interprets
                // DefaultValue and MaxDigitsCount itself.
                incrementTextBox.DefaultValue = 1d;
                // Tab navigation skips this box.
                incrementTextBox.IsTabStop = false;
                incrementTextBox.MaxDigitsCount = 5;
                incrementTextBox.MaxLines = 1;
                incrementTextBox.Bind(StyledElement.ThemeProperty, incrementTextBox.GetResourceObservable("TextElement.Increment.NullableDecimalTextBox.Style"));
                // Both this box and the slider bind two-way to DataBinding.Increment with
                // immediate updates. Typing a value moves the slider, and dragging the slider
                // rewrites the box, through the shared source property.
                incrementTextBox.Bind(NullableDecimalTextBox.ValueProperty, new ReflectionBinding("DataBinding.Increment")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

                var incrementSlider = new Slider();
                incrementGrid.Children.Add(incrementSlider);
                Grid.SetRow(incrementSlider, 1);
                incrementSlider.Margin = new Thickness(0, 10, 0, 1);
                incrementSlider.HorizontalAlignment = HorizontalAlignment.Stretch;
                incrementSlider.VerticalAlignment = VerticalAlignment.Center;
                // With snapping, a tick frequency of 1 and a range of -10 to 10, the slider only
                // settles on whole numbers such as -3, 0 or 7.
                incrementSlider.IsSnapToTickEnabled = true;
                incrementSlider.LargeChange = 1;
                incrementSlider.Maximum = 10;
                incrementSlider.Minimum = -10;
                incrementSlider.Orientation = Orientation.Horizontal;
                incrementSlider.SmallChange = 1;
                incrementSlider.TickFrequency = 1;
                incrementSlider.Bind(StyledElement.ThemeProperty, incrementSlider.GetResourceObservable("IncrementSliderStyle"));
                incrementSlider.Bind(RangeBase.ValueProperty, new ReflectionBinding("DataBinding.Increment")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

                // The root border holds the name scope, so callers must keep the whole tree
                // together for name lookups to work.
                return outerBorder;
            }
        }
    }
}
