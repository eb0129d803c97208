/*
 * Shows an SVGElement's path string as an Avalonia PathGeometry for drawing and carving. Setting
 * Data writes the model and reparses the string into a fresh geometry. OnSave does the reverse: it
 * serialises the geometry back into Data with reparsing switched off, so the round trip does not
 * rebuild the geometry. A size change scales the geometry to Width and Height. ActualRect reports
 * the rotated bounding box and reads the geometry bounds on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Threading;
using norlenex.util;
using Norlenex.Document.Views.Elements.Paths;
using Norlenex.Documents.Elements.Paths;
using Norlenex.Documents.ViewModels.Carving;
using Util = norlenex.Util;

namespace Norlenex.Document.Views.ViewModels.Paths;

public class SVGViewModel : PathViewModel, ICarvingViewModel
{
    /// <summary>
    /// Stays false until the constructor has parsed the first geometry. OnSave returns early while
    /// it is false, so an early save cannot write an empty string over Data.
    /// </summary>
    private bool _isInitialized;
    private PathGeometry? _pathGeometry;
    /// <summary>
    /// When this is false, setting Data stores the string without reparsing it. OnSave clears the
    /// flag only for the duration of its own write.
    /// </summary>
    private bool _updatePath = true;

    public SVGViewModel(SVGElement svgElement, DocumentViewModel parent) : base(svgElement, parent)
    {
        Model = svgElement;
        _isInitialized = false;
        InitializePathGeometry();
        _isInitialized = true;

        SaveCurrentValues();
    }

    public SVGElement Model { get; protected set; }

    public PathGeometry? PathGeometry
    {
        get => _pathGeometry;
        set
        {
            // The Changed subscription moves from the old geometry to the new one, so only the
            // current geometry raises ActualRect notifications.
            if (_pathGeometry != value)
            {
                if (_pathGeometry != null) _pathGeometry.Changed -= _pathGeometry_Changed;
                _pathGeometry = value;
                if (_pathGeometry != null) _pathGeometry.Changed += _pathGeometry_Changed;
                OnPropertyChanged();
                // GetGeometry returns this value, so Geometry is announced as well.
                OnPropertyChanged(nameof(Geometry));
            }
        }
    }

    public override bool IsCarvePropertyEnabled => true;

    private void _pathGeometry_Changed(object? sender, EventArgs e)
    {
      // Edits inside the geometry can change its bounds, so ActualRect is re-announced.
      OnPropertyChanged(nameof(ActualRect));
    }

    public string? Data
    {
        get => Model.Data;
        set
        {
            if (Model.Data != value)
            {
                Model.Data = value;

                OnPropertyChanged();

                // This is skipped while OnSave writes Data, because that string came from the
                // current geometry.
                if (!_updatePath) return;

                InitializePathGeometry();
            }
        }
    }

    /// <summary>
    /// Blank or whitespace data clears the geometry. A parse failure is logged and leaves the
    /// previous geometry in place.
    /// </summary>
    public virtual void InitializePathGeometry()
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(Data))
                PathGeometry = StringToPathGeometry(Data);
            else
                PathGeometry = null;
        }
        catch (Exception ex)
        {
            Util.Log.Error($"Error:{ex}");
        }
    }

    /// <summary>
    /// Parses path markup and rebuilds it figure by figure. Each PolyLineSegment is split into one
    /// LineSegment per point, and other segments are added unchanged. For example, a polyline with
    /// three points becomes three LineSegments in the same figure.
    /// </summary>
    private static PathGeometry StringToPathGeometry(string data)
    {
        var pathGeometry = PathGeometry.Parse(data);
        if (pathGeometry == null)
            pathGeometry = Avalonia.Media.PathGeometry.Parse(data);
        var newPathGeometry = new PathGeometry();
        foreach (var figure in pathGeometry.Figures)
        {
            PathFigure newFigure = new PathFigure
            {
                IsClosed = figure.IsClosed,
                StartPoint = figure.StartPoint
            };
            newPathGeometry.Figures.Add(newFigure);

            foreach (var segment in figure.Segments)
                if (segment is PolyLineSegment polyLineSegment)
                {
                    foreach (var point in (segment as PolyLineSegment).Points)
                    {
                        var newSegment = new LineSegment
                        {
                            Point = point
                        };
                        newFigure.Segments.Add(newSegment);
                    }
                }
                else
                {
                    newFigure.Segments.Add(segment);
                }
        }

        return newPathGeometry;
    }

    protected override Geometry? GetGeometry()
    {
        return PathGeometry;
    }

    public override void OnSizeChanged()
    {
        // The path is rescaled to the new size before the base class handles the change.
        OnStretch();
        base.OnSizeChanged();
    }

    /// <summary>
    /// Returns the axis-aligned box of the path bounds, offset by Left and Top, after rotating it
    /// about (Left + w/2, Top + h/2). If anything fails, it returns the unrotated element box.
    /// </summary>
    public override Rect ActualRect
    {
        get
        {
            try
            {
                if (PathGeometry == null) return base.ActualRect;

                var bounds = new Rect();
                // Bounds are read on the UI thread. From any other thread the read is dispatched
                // at Send priority with a five-second timeout.
                if (!Dispatcher.UIThread.CheckAccess())
                    Dispatcher.UIThread.Invoke(() => { bounds = PathGeometry.Bounds; }, DispatcherPriority.Send,
                        default, TimeSpan.FromSeconds(5));
                else
                    bounds = PathGeometry.Bounds;

                var w = bounds.Width;
                var h = bounds.Height;

                // A non-finite or negative size counts as zero, so the rect stays valid.
                if (double.IsNaN(w) || double.IsInfinity(w) || w < 0) w = 0;
                if (double.IsNaN(h) || double.IsInfinity(h) || h < 0) h = 0;
              
                var rect = new Rect(Left + bounds.Left, Top + bounds.Top, w, h);
                var cx = Left + w / 2;
                var cy = Top + h / 2;
                // Converts degrees to radians and negates the angle. The matrix rotates about (cx,
                // cy), and mx and my are the translation that keeps that centre fixed. For
                // example, at RotateAngle 90 a 10 by 4 box becomes a 4 by 10 box around the same
                // centre.
                var angle = -RotateAngle * (Math.PI / 180.0);

                var cosAngle = Math.Cos(angle);
                var sinAngle = Math.Sin(angle);
                var sinNAngle = -Math.Sin(angle);

                double mx = cx * (1 - Math.Cos(angle)) + cy * Math.Sin(angle);
                double my = cy * (1 - Math.Cos(angle)) - cx * Math.Sin(angle);
                
                rect = rect.TransformToAABB(new Matrix(cosAngle, sinAngle, sinNAngle, 
                    cosAngle, mx, my));
                return rect;
            }
            catch (Exception e)
            {
                Util.Log.Error($"Error:{e}");
                return new Rect(Left,Top,Width,Height);
            }
        }
    }

    /// <summary>
    /// Scales the path so its bounds match Width and Height. For example, bounds of 50 by 20 with a
    /// size of 100 by 20 give scales of 2 and 1. Empty or flat bounds are left alone, which avoids
    /// dividing by zero.
    /// </summary>
    private void OnStretch()
    {
        if (PathGeometry == null) return;

        var bounds = PathGeometry.Bounds;
        if (bounds.Width <= 0 || bounds.Height <= 0) return;

        var scaleX = Width / bounds.Width;
        var scaleY = Height / bounds.Height;

        PathGeometry =
            PathGeometryExtensions.Scale(PathGeometry, scaleX, scaleY);

        OnPropertyChanged(nameof(Geometry));
    }

    /// <summary>
    /// Writes the geometry's string form to Data, or an empty string when there is no geometry, and
    /// then runs the base save.
    /// </summary>
    public override void OnSave()
    {
        try
        {
            if (!_isInitialized) return;
            // Reparsing is turned off so the string just produced does not replace the geometry.
            // The finally block turns it back on even if serialising throws.
            _updatePath = false;
            if (PathGeometry == null)
            {
                Data = string.Empty;
            }
            else
            {
                PathGeometry? tempPathGeometry = null;
                // Clone and ToString run on the UI thread and are dispatched there when this is
                // called from another thread.
                if (Dispatcher.UIThread.CheckAccess())
                {
                    tempPathGeometry = (PathGeometry)PathGeometry.Clone();
                    Data = tempPathGeometry.ToString();
                }
                else
                {
                    Dispatcher.UIThread.Invoke(() =>
                    {
                        tempPathGeometry = (PathGeometry)PathGeometry.Clone();
                        Data = tempPathGeometry.ToString();
                    });
                }
            }
        }
        catch (Exception ex)
        {
            Util.Log.Error($"Error:{ex}");
        }
        finally
        {
            _updatePath = true;
        }

        base.OnSave();
    }

    public override Dictionary<string, object?>? GetCurrentValues()
    {
        if (Model == null) return null;

        var dic = base.GetCurrentValues();

        // OnSave runs first, so the Data added to the base snapshot matches the current geometry,
        // including any stretch.
        OnSave();
        dic[nameof(Data)] = Data;

        return dic;
    }

    /// <summary>
    /// Wraps the property name in event args, taking the caller's member name by default.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
