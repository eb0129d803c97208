/*
 * Records a freehand stroke. A press on the control starts listening for moves, and each move with
 * the left button held appends the pointer position both to a PathViewModel built for the owner
 * document and to a local list. Releasing the button, or moving with it up, stops listening and
 * raises DrawCompleted. GetPoints returns that same list rather than a copy, so callers see any
 * later additions.
 */
using System;
using System.Collections.Generic;
using Norlenex.Documents.RepeatableOperations;
using Norlenex.Documents.ViewModels;
using Norlenex.Documents.Elements;
using System.Windows.Controls;
using System.Windows;
using Norlenex.Documents.Views.Edit.ViewModels;
using System.Windows.Input;

namespace Norlenex.Documents.Views.Edit.AdornerViews
{
    public partial class FreePenAdornerView:UserControl
    {
        /// <summary>
        /// Points collect across strokes; nothing in this class clears them.
        /// </summary>
        private List<Point> _points = new List<Point>();
        public FreePenAdornerView(DocumentViewModel ownerDocument)
        {
            InitializeComponent();
           
            ViewModel = new PathViewModel(ownerDocument);
            this.DataContext = ViewModel;
            this.MouseDown += DrawingCanvas_MouseDown;
           
        }

        public PathViewModel ViewModel
        {
            get;
            private set;
        }
        
        private void DrawingCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Removing each handler before adding it keeps exactly one subscription when presses
            // repeat, so a move never appends the same point twice.
            this.MouseMove -= DrawingCanvas_MouseMove;
            this.MouseMove += DrawingCanvas_MouseMove;
            
            this.MouseLeftButtonUp -= DrawingCanvas_MouseLeftButtonUp;
            this.MouseLeftButtonUp += DrawingCanvas_MouseLeftButtonUp;
        }

        private void DrawingCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnMouseUp();
        }
        private void OnMouseUp()
        {
            this.MouseMove -= DrawingCanvas_MouseMove;
            this.MouseLeftButtonUp -= DrawingCanvas_MouseLeftButtonUp;
            if (DrawCompleted!=null)
            {
                DrawCompleted(this, new EventArgs());
            }
        }
        private void DrawingCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePoint = e.GetPosition(this);
                AddPoint(mousePoint);
            }
            else
            {
                // A move with the button already up counts as the release, so the stroke still
                // ends when the up event was not received here.
                OnMouseUp();
            }
        }

        public event EventHandler DrawCompleted;

        public List<Point> GetPoints()
        {
            return _points;
        }

        private void AddPoint(Point point)
        {
            ViewModel.AddPoint(point, false);
            _points.Add(point);
        }
    }
}
