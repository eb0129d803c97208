/*
 * A TabPanel subclass with no added behaviour; it lays out its items as TabPanel does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace WPF.Controls
{
    public class CustomStackPanel : TabPanel
    {
        public CustomStackPanel()
        {
        }
    }
}
