using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Styling;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// The choice of a property value as a row of items (e.g. the text directions): each item
    /// ItemWidth wide with ItemMargin, every second one with EvenItemMargin, the selected one
    /// ItemSelectedWidth by ItemSelectedHeight. Each item's content stands in an EasyColorRadioButton,
    /// checked while the item is selected: the views' item templates take their icon's colour from
    /// that button's Foreground.
    /// </summary>
    public class ElementPropertyListBox : ListBox
    {
        public static readonly StyledProperty<double> ItemWidthProperty =
            AvaloniaProperty.Register<ElementPropertyListBox, double>(nameof(ItemWidth), double.NaN);

        public static readonly StyledProperty<double> ItemSelectedWidthProperty =
            AvaloniaProperty.Register<ElementPropertyListBox, double>(nameof(ItemSelectedWidth), double.NaN);

        public static readonly StyledProperty<double> ItemSelectedHeightProperty =
            AvaloniaProperty.Register<ElementPropertyListBox, double>(nameof(ItemSelectedHeight), double.NaN);

        public static readonly StyledProperty<Thickness> ItemMarginProperty =
            AvaloniaProperty.Register<ElementPropertyListBox, Thickness>(nameof(ItemMargin));

        public static readonly StyledProperty<Thickness> EvenItemMarginProperty =
            AvaloniaProperty.Register<ElementPropertyListBox, Thickness>(nameof(EvenItemMargin));

        public ElementPropertyListBox()
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });
            SelectionChanged += (_, _) => UpdateItemSizes();
        }

        protected override Type StyleKeyOverride => typeof(ListBox);

        /// <summary>
        /// The item's button shows its content alone (the list item draws the selection).
        /// </summary>
        private static readonly ControlTheme ItemButtonTheme = new(typeof(EasyColorRadioButton))
        {
            Setters =
            {
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<EasyColorRadioButton>((button, _) => new ContentPresenter
                {
                    Name = "PART_ContentPresenter",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!ContentPresenter.ContentProperty] = button[!ContentControl.ContentProperty],
                    [!ContentPresenter.ContentTemplateProperty] = button[!ContentControl.ContentTemplateProperty],
                })),
            },
        };

        public double ItemWidth { get => GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }

        public double ItemSelectedWidth { get => GetValue(ItemSelectedWidthProperty); set => SetValue(ItemSelectedWidthProperty, value); }

        public double ItemSelectedHeight { get => GetValue(ItemSelectedHeightProperty); set => SetValue(ItemSelectedHeightProperty, value); }

        public Thickness ItemMargin { get => GetValue(ItemMarginProperty); set => SetValue(ItemMarginProperty, value); }

        public Thickness EvenItemMargin { get => GetValue(EvenItemMarginProperty); set => SetValue(EvenItemMarginProperty, value); }

        protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
        {
            base.PrepareContainerForItemOverride(container, item, index);
            if (container is ListBoxItem listItem)
            {
                var button = new EasyColorRadioButton
                {
                    Theme = ItemButtonTheme,
                    IsHitTestVisible = false,
                    Content = item,
                    ContentTemplate = ItemTemplate,
                };
                button[!ToggleButton.IsCheckedProperty] = listItem[!ListBoxItem.IsSelectedProperty];
                listItem.Content = button;
                listItem.ContentTemplate = null;
            }
            container.Margin = index % 2 == 1 ? EvenItemMargin : ItemMargin;
            SizeItem(container, item);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ItemWidthProperty || change.Property == ItemSelectedWidthProperty ||
                change.Property == ItemSelectedHeightProperty)
            {
                UpdateItemSizes();
            }
        }

        private void UpdateItemSizes()
        {
            foreach (var container in GetRealizedContainers())
            {
                SizeItem(container, ItemFromContainer(container));
            }
        }

        private void SizeItem(Control container, object? item)
        {
            var selected = item != null && Equals(item, SelectedItem);
            container.Width = selected ? ItemSelectedWidth : ItemWidth;
            container.Height = selected ? ItemSelectedHeight : double.NaN;
        }
    }
}
