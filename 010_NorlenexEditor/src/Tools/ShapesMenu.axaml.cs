/*
 * A popup that stays open when the user clicks outside it and closes itself when any
 * EasyColorButton inside it is clicked, attaching those click handlers once the popup has loaded.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Norlenex.Document.Views.Controls;
using System.Linq;

namespace norlenex.Editor.Tools
{
    public partial class ShapesMenu : Popup
    {
        public ShapesMenu()
        {
            InitializeComponent();

            IsLightDismissEnabled = false;
            Loaded += (s, e) =>
            {
                // The scan is posted to the UI dispatcher, so it runs after the Loaded handler has
                // returned.
                Dispatcher.UIThread.Post(() =>
                {
                    foreach (var b in this.GetLogicalDescendants().OfType<EasyColorButton>())
                    {
                        b.Click += Button_Click;
                    }
                });
            };
        }

        private void Button_Click(object? sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }
    }
}
