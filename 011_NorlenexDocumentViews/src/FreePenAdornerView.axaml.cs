/*
 * Records one freehand stroke at a time from pointer input. A press subscribes the move and
 * release handlers. Each move with the left button held sends the position to the path view model
 * and also keeps it in a local list. A release, or a move without the left button, unsubscribes
 * both handlers and raises DrawCompleted.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Norlenex.Document.Views.ViewModels;
using System;
using System.Collections.Generic;

namespace Norlenex.Document.Views
{
    public partial class FreePenAdornerView : UserControl
    {
        public PathViewModel ViewModel { get; private set; } = null!;
        private List<Point> _points = null!;

        public event EventHandler? DrawCompleted;

        public FreePenAdornerView(DocumentViewModel ownerDocument)
        {
            InitializeComponent();
            _points = new List<Point>();
            ViewModel = new PathViewModel(ownerDocument);
            this.DataContext = ViewModel;
            this.PointerPressed += DrawingCanvas_MouseDown;
        }

        /// <summary>
        /// The press position is not recorded; the stroke's first point comes from the first move.
        /// </summary>
        private void DrawingCanvas_MouseDown(object? sender, PointerPressedEventArgs e)
        {
            // Removing before adding keeps at most one subscription of each handler, even if a
            // press arrives without a release in between.
            this.PointerMoved -= DrawingCanvas_MouseMove;
            this.PointerMoved += DrawingCanvas_MouseMove;
            this.PointerReleased -= DrawingCanvas_MouseLeftButtonUp;
            this.PointerReleased += DrawingCanvas_MouseLeftButtonUp;
        }

        private void OnMouseUp()
        {
            this.PointerMoved -= DrawingCanvas_MouseMove;
            this.PointerReleased -= DrawingCanvas_MouseLeftButtonUp;
            // Both handlers are already detached here, so this event fires once per stroke even if
            // a release and a buttonless move both occur.
            DrawCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void DrawingCanvas_MouseLeftButtonUp(object? sender, PointerReleasedEventArgs e)
        {
            OnMouseUp();
        }

        private void DrawingCanvas_MouseMove(object? sender, PointerEventArgs e)
        {
            var props = e.GetCurrentPoint(this).Properties;
            if (props.IsLeftButtonPressed)
            {
                var mousePos = e.GetPosition(this);
                AddPoint(mousePos);
            }
            else
            {
                // A move without the left button held ends the stroke, so it still completes when
                // no release reaches this view.
                OnMouseUp();
            }
        }

        public List<Point> GetPoints()
        {
            // Returns the live list rather than a copy, so changes by the caller affect this view.
            return _points;
        }

        private void AddPoint(Point point)
        {
            this.ViewModel.AddPoint(point, false);
            _points.Add(point);
        }
    }
}
