/*
 * Code-behind for a horizontal toolbar tray whose only logic keeps the font family combo box from
 * being left with no selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Norlenex.Views.Menues
{
    /// <summary>
    ///     HorizontalToolBar.xaml 的交互逻辑
    /// </summary>
    public partial class HorizontalToolBarView : ToolBarTray
    {
        public HorizontalToolBarView()
        {
            InitializeComponent();
            FontFamilysComboBox.SelectionChanged += FontFamilysComboBox_SelectionChanged;
        }

        private void FontFamilysComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Whenever the selection becomes empty, the first entry is selected again instead.
            if (FontFamilysComboBox.SelectedItem == null)
                FontFamilysComboBox.SelectedIndex = 0;
        }
    }
}
