// Stand-in for ToolBarControls.Avalonia's ToolBarTray and ToolBar (the package is not served):
// a tray lays its tool bars out in a row, a tool bar lays its items out in a row. Both take the
// look of Avalonia's ItemsControl unless a theme (ToolBar.Theme in the views) gives a template.
using System;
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

        static ToolBar()
        {
            ItemsPanelProperty.OverrideDefaultValue<ToolBar>(RowPanel);
        }

        protected override Type StyleKeyOverride => typeof(ItemsControl);
    }
}
