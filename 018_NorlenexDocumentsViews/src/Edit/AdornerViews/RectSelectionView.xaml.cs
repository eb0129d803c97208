/*
 * Shows the rubber-band rectangle dragged out from a fixed start point. Each UpdateSelectedRect
 * call builds the box between the start point and the current point, optionally forces it square
 * or to a height-to-width ratio, places the border on the canvas, stores the result in
 * SelectedRect and raises SelectedRectChanged. The constructor runs one update before any handler
 * can be attached, so that first rectangle is not reported. SizeType and Ratio set afterwards take
 * effect from the next update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.Documents.Elements;
using System.Windows.Controls;
using System.Windows;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public partial class RectSelectionView : UserControl
    {
        Point _startPoint;
        static readonly double MinSelectionWidth=0;
        static readonly double MinSelectionHeight = 0;
        Rect _currentRect;
        /// <summary>
        /// Ratio is height divided by width. It is used only in Ratio mode and only when above
        /// zero, which also keeps the division below away from zero.
        /// </summary>
        double _ratio = 1;
        SizeType _sizeType;






        public RectSelectionView(Point startPoint, Point endPoint)
        {
            _ratio = 1;
            InitializeComponent();
            _startPoint = startPoint;
            UpdateSelectedRect(endPoint);
        }

        public double Ratio
        {
            get { return _ratio; }
            set { _ratio = value; }
        }

        public SizeType SizeType
        {
            get { return _sizeType; }
            set { _sizeType = value; }
        }

        public Rect SelectedRect
        {
            get
            {
                return _currentRect;
            }
        }
        
        public void UpdateSelectedRect(Point endPoint)
        {
            // Taking the min and max over the four corners gives the box's left, top and size
            // whichever way the drag went. For example, start (10,10) and end (4,20) give x 4, y
            // 10, 6 by 10.
            List<Point> points = new List<Point>() { _startPoint, endPoint, new Point(endPoint.X, _startPoint.Y), new Point(_startPoint.X, endPoint.Y) };
            var minX = points.Min(p => p.X);
            var minY = points.Min(p => p.Y);
            var maxX = points.Max(p => p.X);
            var maxY = points.Max(p => p.Y);
            var width = maxX - minX;
            var height = maxY - minY;

            if (width<0)
            {
                width = 0;
            }
            if (height<0)
            {
                height=0;
            }
            // The smaller side wins, so the square never reaches past the pointer.
            if (_sizeType==SizeType.Squre)
            {
                //选择方形，则始终保持正方形
                height = width = Math.Min(width,height);
            }
            else  if (_sizeType==SizeType.Ratio && Ratio > 0)
            {
                // The side that would overshoot shrinks. For example, width 100, height 30 and
                // Ratio 0.5 want height 50, which is above 30, so width becomes 30/0.5 = 60 and
                // height stays 30.
                double newheight = width * Ratio;
                if (newheight>height)
                {
                    //宽度需要按比例减少
                    width = height/Ratio;
                }
                else
                {
                    //高度减少
                    height = newheight;
                }
            }
            
            // The corner at the start point stays, so shrinking trims the sides being dragged: from
            // (10,10) to (-10,4) in square mode the rect is x 4, y 4, 6 by 6, not x -10.
            if (endPoint.X < _startPoint.X)
            {
                minX = _startPoint.X - width;
            }
            if (endPoint.Y < _startPoint.Y)
            {
                minY = _startPoint.Y - height;
            }
            // SetCurrentValue changes size and canvas position without replacing bindings set on
            // these properties.
            SelectedRectBorder.SetCurrentValue(FrameworkElement.WidthProperty, width);
            SelectedRectBorder.SetCurrentValue(FrameworkElement.HeightProperty, height);
            SelectedRectBorder.SetCurrentValue(Canvas.LeftProperty, minX);
            SelectedRectBorder.SetCurrentValue(Canvas.TopProperty, minY);
            _currentRect = new Rect(minX, minY, width, height);
            if (SelectedRectChanged!=null)
            {
                SelectedRectChanged(this, _currentRect);
            }
        }


        public event SelectedRectChangedEventHandler SelectedRectChanged;
    }
    public delegate void SelectedRectChangedEventHandler(object sender, Rect newRect);


}
