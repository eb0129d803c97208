// Stand-in for ToolBarControls.Avalonia's ToolBarTray and ToolBar (the package is not served):
// a tray lays its tool bars out in a row (a tool bar's Band and BandIndex are kept, not used), a
// tool bar lays its items out in a row. Both take the look of Avalonia's ItemsControl unless a
// theme (ToolBar.Theme in the views) gives a template.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

namespace ToolBarControls.Avalonia
{
    public class ToolBarTray : ItemsControl
    {
        private static readonly FuncTemplate<Panel> RowPanel =
            new(() => new StackPanel { Orientation = Orientation.Horizontal });

        static ToolBarTray()
        {
            ItemsPanelProperty.OverrideDefaultValue<ToolBarTray>(RowPanel);
        }

        protected override Type StyleKeyOverride => typeof(ItemsControl);

        public ItemCollection ToolBars => Items;
    }

    public class ToolBar : ItemsControl
    {
        private static readonly FuncTemplate<Panel> RowPanel =
            new(() => new StackPanel { Orientation = Orientation.Horizontal });

        /// <summary>The tray's row and the place in it that the views give (kept; the tray is one row).</summary>
        public static readonly StyledProperty<int> BandProperty = AvaloniaProperty.Register<ToolBar, int>(nameof(Band));

        public static readonly StyledProperty<int> BandIndexProperty = AvaloniaProperty.Register<ToolBar, int>(nameof(BandIndex));

        static ToolBar()
        {
            ItemsPanelProperty.OverrideDefaultValue<ToolBar>(RowPanel);
        }

        protected override Type StyleKeyOverride => typeof(ItemsControl);

        public int Band { get => GetValue(BandProperty); set => SetValue(BandProperty, value); }

        public int BandIndex { get => GetValue(BandIndexProperty); set => SetValue(BandIndexProperty, value); }
    }
}
