/*
 * Each pointer press on this control adds a point to a PathViewModel, which the constructor
 * creates for the owning document and binds as the data context.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Norlenex.Document.Views.ViewModels;

namespace Norlenex.Document.Views;

public partial class PenAdornerView : UserControl
{
   public PathViewModel ViewModel { get; private set; }

   public PenAdornerView(DocumentViewModel ownerDocument)
   {
      InitializeComponent();
      ViewModel = new PathViewModel(ownerDocument);
      this.DataContext = ViewModel;
      this.PointerPressed += DrawPathAdornerView_MouseLeftButtonDown;
   }

   private void DrawPathAdornerView_MouseLeftButtonDown(object? sender, PointerPressedEventArgs e)
   {
      // The position is relative to this control, not to the document.
      var p = e.GetPosition(this);
      ViewModel.AddPoint(p, false);
   }
}
