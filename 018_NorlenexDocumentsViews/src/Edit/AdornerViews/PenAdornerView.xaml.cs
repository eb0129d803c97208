/*
 * Draws a path point by point. Each left press on the control adds the pointer position, relative
 * to this control, to a PathViewModel created for the owner document and bound as DataContext, so
 * the markup can show the growing path. Nothing here ends the path or raises an event.
 */
using Norlenex.Documents.RepeatableOperations;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Elements;
using System.Windows.Controls;
using System.Windows;
using Norlenex.Documents.Views.Edit.ViewModels;
using System.Windows.Input;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public partial class PenAdornerView:UserControl
    {
        public PenAdornerView(DocumentViewModel ownerDocument)
        {
            InitializeComponent();
            ViewModel = new PathViewModel(ownerDocument);
            this.DataContext = ViewModel;
            this.MouseLeftButtonDown += DrawPathAdornerView_MouseLeftButtonDown;
        }

        void DrawPathAdornerView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePoint = e.GetPosition(this);
            ViewModel.AddPoint(mousePoint, false);
        }

        public PathViewModel ViewModel
        {
            get;
            private set;
        }
    }
}
