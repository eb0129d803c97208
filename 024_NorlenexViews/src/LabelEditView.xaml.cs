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
            // Clearing the local DataContext value on unload lets the inherited view model apply
            // again if the view is reloaded.
            this.ClearValue(DataContextProperty);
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
