/*
 * Backs a vertical toolbar whose menu buttons each open one popup, keeping at most one of six
 * popups open at a time. The menu handlers go through TogglePopup, which closes every popup and
 * then sets the clicked one to the opposite of its earlier state, so a second click on the same
 * button closes it.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Norlenex.Document.Views;
using Norlenex.Document.Views.Controls;
using norlenex.Editor.Tools;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views;
using norlenex.util;

namespace norlenex.Editor.Menus
{
    public partial class VerticalToolBarView : UserControl
    {
        public VerticalToolBarView()
        {
            InitializeComponent();
            // Bindings in the toolbar markup resolve against the shared AppViewModel.Instance
            // rather than a view model of its own.
            DataContext = AppViewModel.Instance;
        }

        // ✅ عند الضغط على زر الفتح
        private void ImageMenus_Click(object sender, RoutedEventArgs e)
        {
            TogglePopup(popImage);
        }
        private void SymbolMenus_Click(object sender, RoutedEventArgs e)
        {
            TogglePopup(SymbolImage);
        }
        private void TableMenus_Click(object sender, RoutedEventArgs e)
        {
            TogglePopup(TableCreateView);
        }
        private void ShapeMenus_Click(object sender, RoutedEventArgs e)
        {
            TogglePopup(ShapesMenu);
        }
        private void CarvingButton_Click(object sender, RoutedEventArgs e)
        {
            TogglePopup(CarvingPopup);
        }
        private void CarvingShape_Click(object sender, RoutedEventArgs e)
        {
            // Choosing a carving shape closes only its own popup and leaves the others as they
            // are.
            CarvingPopup.IsOpen = false;
        }
        private void BorderMenus_Click(object sender, RoutedEventArgs e)
        {
            TogglePopup(popBorder);
        }
        private void TogglePopup(Popup target)
        {
            // This must be read before CloseAllPopups runs, because that call sets target.IsOpen
            // to false; without it, every click would open the popup and it could never be toggled
            // shut.
            var willOpen = !target.IsOpen;
            CloseAllPopups();
            target.IsOpen = willOpen;
        }
        private void CloseAllPopups()
        {
            if (popImage != null)
                popImage.IsOpen = false;

            if (SymbolImage != null)
                SymbolImage.IsOpen = false;

            if (popBorder != null)
                popBorder.IsOpen = false;

            if (TableCreateView != null)
                TableCreateView.IsOpen = false;

            if (ShapesMenu != null)
                ShapesMenu.IsOpen = false;

            if (CarvingPopup != null)
                CarvingPopup.IsOpen = false;
        }
    }
}
