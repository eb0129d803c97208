/*
 * Turns a path geometry into an editable canvas overlay: each anchor of each figure becomes a
 * point view, and each pair of neighbouring anchors becomes a line view. Assigning PathData
 * rebuilds the whole overlay. Pressing a line splits it by inserting a straight segment at the
 * press position. Dragging a point sets IsChanged.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Norlenex.Document.Views.Edit;
using Norlenex.Document.Views.ViewModels;
using Norlenex.Document.Views.ViewModels.Paths;
using Norlenex.Document.Views.VectorElements;

namespace Norlenex.Document.Views;

public partial class PathEditView : Canvas
{
    /// <summary>
    /// The rebuild of the overlay is triggered in the PathData setter.
    /// </summary>
    public static readonly StyledProperty<PathGeometry?> PathDataProperty =
        AvaloniaProperty.Register<PathEditView, PathGeometry?>(nameof(PathData));
    public PathEditView()
    {
        InitializeComponent();
    }

    public Avalonia.Media.PathGeometry? PathData
    {
        get => GetValue(PathDataProperty);
        set
        {
            SetCurrentValue(PathDataProperty, value);
            OnPathDataChanged();
        }
    }

    /// <summary>
    /// Every existing point and line view is discarded before reloading, so no views from an
    /// earlier geometry remain.
    /// </summary>
    public virtual void OnPathDataChanged()
    {
        Children.Clear();
        Load(PathData);
    }
    
    protected virtual void Load(PathGeometry? pathGeometry)
    {
        if (pathGeometry == null)
        {
            return;
        }

        foreach (var figure in pathGeometry.Figures)
        {
            // The start point has no segment of its own. It is therefore kept in startPoint for
            // the closing line.
            var startAnchor = new AnchorViewModel(new StartAnchor(figure)) { IsFirstPoint = true };
            var startPoint = startAnchor;
            SVGEditPointView point = new SVGEditPointView(startAnchor);
            point.PositionChanged += new EventHandler(this.EditPointView_PositionChanged);
            Children.Add(point);
            AnchorViewModel? preAnchor = startAnchor;
            foreach (var segment in figure.Segments)
            {
                // Each segment yields one anchor and a line back to the previous anchor. A figure
                // with n segments gets n+1 points and n lines.
                var ep = new AnchorViewModel(AnchorFactory.GetAnchorPoint(segment));
                point = new SVGEditPointView(ep);
                point.PositionChanged += new EventHandler(this.EditPointView_PositionChanged);
                Children.Add(point);
                EditLineView editLineView = new EditLineView(new EditLineViewModel(preAnchor, ep, figure));
                editLineView.PointerPressed += new EventHandler<Avalonia.Input.PointerPressedEventArgs>(this.EditLineView_MouseLeftButtonDown);
                Children.Add(editLineView);
                preAnchor = ep;
            }

            // A closed figure gets one more line, from the last anchor back to the start. For
            // example, three segments give four points and four lines.
            if (figure.IsClosed)
            {
                EditLineView newEditLineView = new EditLineView(new EditLineViewModel(preAnchor, startPoint, figure));
                newEditLineView.PointerPressed += new EventHandler<Avalonia.Input.PointerPressedEventArgs>(this.EditLineView_MouseLeftButtonDown);
                Children.Add(newEditLineView);
            }
        }
    }

    /// <summary>
    /// The press is ignored unless the data context is a DocumentElementViewModel and the sender is
    /// an EditLineView.
    /// </summary>
    private void EditLineView_MouseLeftButtonDown(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        if (this.DataContext is not DocumentElementViewModel vm)
        {
            return;
        }

        if (sender is not EditLineView currentLine)
        {
            return;
        }

        var pt = e.GetPosition(this);
        LineSegment newLineSegment = new LineSegment() { Point = pt };
        _ = currentLine.EditLineViewModel.OwnerPathFigure;
        AnchorViewModel ep = new AnchorViewModel(AnchorFactory.GetAnchorPoint(newLineSegment));
        int index = 0;
        // The new segment goes in at the index of the end anchor's segment, which puts the new
        // point between the line's ends. With segments [A, B] and a press on line A–B, B is at
        // index 1, so the result is [A, new, B]. If the end anchor's source is not a segment, the
        // new segment is appended.
        if (currentLine.EditLineViewModel.EndPoint.Anchor.Source is PathSegment)
        {
            index = currentLine.EditLineViewModel.OwnerPathFigure.Segments.IndexOf(
                currentLine.EditLineViewModel.EndPoint.Anchor.Source as PathSegment);
            currentLine.EditLineViewModel.OwnerPathFigure.Segments.Insert(index, newLineSegment);
        }
        else
        {
            index = currentLine.EditLineViewModel.OwnerPathFigure.Segments.Count;
            currentLine.EditLineViewModel.OwnerPathFigure.Segments.Add(newLineSegment);
        }

        // The pressed line is replaced by two lines that meet at the new point. Both are wired to
        // this handler, so they can be split again.
        EditLineViewModel editLineViewModel = new EditLineViewModel(
            currentLine.EditLineViewModel.StartPoint, 
            ep, 
            currentLine.EditLineViewModel.OwnerPathFigure);
        EditLineViewModel newEditLineViewModel = new EditLineViewModel(
            ep,
            currentLine.EditLineViewModel.EndPoint,
            currentLine.EditLineViewModel.OwnerPathFigure);
        EditLineView editLineView1 = new EditLineView(editLineViewModel);
        editLineView1.PointerPressed += new EventHandler<Avalonia.Input.PointerPressedEventArgs>(this.EditLineView_MouseLeftButtonDown);
        EditLineView editLineView2 = new EditLineView(newEditLineViewModel);
        editLineView2.PointerPressed += new EventHandler<Avalonia.Input.PointerPressedEventArgs>(this.EditLineView_MouseLeftButtonDown);
        Children.Add(editLineView1);
        Children.Add(editLineView2);
        Children.Remove(currentLine);
        SVGEditPointView pv = new SVGEditPointView(ep);
        pv.PositionChanged += new EventHandler(this.EditPointView_PositionChanged);
        Children.Add(pv);
        // Notifies the view model once the figure's segments have changed.
        vm.OnPropertyChanged();
    }

    public bool IsChanged { get; set; }

    /// <summary>
    /// Records the edit and announces an ActualRect change on the SVGViewModel data context.
    /// </summary>
    private void EditPointView_PositionChanged(object? sender, EventArgs e)
    {
        this.IsChanged = true;
        (DataContext as SVGViewModel)!.OnPropertyChanged(nameof(SVGViewModel.ActualRect));
    }
}
