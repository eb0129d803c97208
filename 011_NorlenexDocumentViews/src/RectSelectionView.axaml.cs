/*
 * Keeps a rectangle spanned by a fixed start point and a moving end point, which can be forced
 * square or to a ratio, and sizes and places SelectedRectBorder on a canvas to match. The
 * constructor sets the start point and computes the first rect. Later UpdateSelectedRect calls
 * recompute it and raise SelectedRectChanged when the position or size moves by more than 0.01.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Norlenex.Document.Views.Elements;
using Norlenex.Documents.Elements;
using Norlenex.Documents.Views.Edit.AdornerViews;

namespace Norlenex.Document.Views;

public partial class RectSelectionView : UserControl
{
   /// <summary>
   /// Height divided by width, used only in Uniform mode and only when above zero.
   /// </summary>
   public double Ratio { get; set; }
   public SizeType SizeType { get; set; }

   private Point _startPoint;

   public RectSelectionView(Point startPoint, Point endPoint)
   {
      Ratio = 1;
      InitializeComponent();
      _startPoint = startPoint;
      UpdateSelectedRect(endPoint);
   }

   #region SelectedRectChanged

   private const double MinSelectionWidth = 0;
   private const double MinSelectionHeight = 0;

   public Rect SelectedRect => _currentRect;

   private Rect _currentRect;

   private double _lastLeft, _lastTop, _lastWidth, _lastHeight;

   public void UpdateSelectedRect(Point endPoint)
   {
      double left = Math.Min(_startPoint.X, endPoint.X);
      double top = Math.Min(_startPoint.Y, endPoint.Y);
      double right = Math.Max(_startPoint.X, endPoint.X);
      double bottom = Math.Max(_startPoint.Y, endPoint.Y);

      double width = right - left;
      double height = bottom - top;
      if (width < 0) width = 0;
      if (height < 0) height = 0;

      if (SizeType == SizeType.Square)
      {
         // Square keeps the shorter side, so a 10 by 4 drag becomes 4 by 4.
         var size = Math.Min(width, height);
         height = width = size;
      }
      else if (SizeType == SizeType.Uniform && Ratio > 0)
      {
         var hd = width * Ratio;
         // The rect shrinks to fit inside the dragged box: with width 10, height 8 and Ratio 1, 10
         // exceeds 8, so width becomes 8.
         if (hd > height) width = height / Ratio;
         else height = hd;
      }

      // The corner at the start point stays, so shrinking trims the sides being dragged: from
      // (10,10) to (-10,4) as a square the rect is x 4, y 4, 6 by 6, not x -10.
      if (endPoint.X < _startPoint.X) left = _startPoint.X - width;
      if (endPoint.Y < _startPoint.Y) top = _startPoint.Y - height;

      _currentRect = new Rect(left, top, width, height);

      // Changes of 0.01 or less still update SelectedRect but leave the border and listeners on
      // the previous values.
      if (Math.Abs(_lastLeft - left) > 0.01
          || Math.Abs(_lastTop - top) > 0.01
          || Math.Abs(_lastWidth - width) > 0.01
          || Math.Abs(_lastHeight - height) > 0.01)
      {
         _lastLeft = left;
         _lastTop = top;
         _lastWidth = width;
         _lastHeight = height;

         SelectedRectBorder.SetCurrentValue(WidthProperty, width);
         SelectedRectBorder.SetCurrentValue(HeightProperty, height);
         SelectedRectBorder.SetCurrentValue(Canvas.LeftProperty, left);
         SelectedRectBorder.SetCurrentValue(Canvas.TopProperty, top);
         SelectedRectChanged?.Invoke(this, _currentRect);
      }
   }

   public event SelectedRectChangedEventHandler? SelectedRectChanged;

   #endregion
}
