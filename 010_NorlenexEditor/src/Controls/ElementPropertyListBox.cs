using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// The choice of a property value as a row of items (e.g. the text directions): each item
    /// ItemWidth wide with ItemMargin, every second one with EvenItemMargin, the selected one
    /// ItemSelectedWidth by ItemSelectedHeight.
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

        public double ItemWidth { get => GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }

        public double ItemSelectedWidth { get => GetValue(ItemSelectedWidthProperty); set => SetValue(ItemSelectedWidthProperty, value); }

        public double ItemSelectedHeight { get => GetValue(ItemSelectedHeightProperty); set => SetValue(ItemSelectedHeightProperty, value); }

        public Thickness ItemMargin { get => GetValue(ItemMarginProperty); set => SetValue(ItemMarginProperty, value); }

        public Thickness EvenItemMargin { get => GetValue(EvenItemMarginProperty); set => SetValue(EvenItemMarginProperty, value); }

        protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
        {
            base.PrepareContainerForItemOverride(container, item, index);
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
