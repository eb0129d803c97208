using Norlenex.Documents;
using Norlenex.Documents.Models;
using Norlenex.Documents.Types;
using System;
using System.Windows;
using System.Windows.Controls;
using Utils;
using WPF.Controls;
using Norlenex.ViewModels.Home;
using Norlenex.Documents.Views.Edit;

namespace Norlenex.Views
{
    /// <summary>
    /// LabelEditView.xaml 的交互逻辑
    /// </summary>
    public partial class LabelEditView : UserControl
    {
        public LabelEditView()
        {
            InitializeComponent();

            this.Unloaded += LabelEditView_Unloaded;
        }

        private void LabelEditView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing DataContext on unload drops this view's bindings to its view model. Nothing
            // in this class sets it again if the view is reloaded.
            this.DataContext = null;
        }

        /// <summary>
        /// The scale selector's auto-scale request is handed to the editor. This view keeps no
        /// scale state of its own.
        /// </summary>
        private void ScaleSelector_AutoScaleRequest(object sender, EventArgs e)
        {
            Editor.ScaleToBestSize();
        }

    }
}
