/*
 * Lets a Line be positioned by four separate numeric attached properties, X1, Y1, X2 and Y2,
 * instead of two Point values. The static constructor hooks a class handler onto each property's
 * Changed event. Every handler calls UpdateLine, which rebuilds StartPoint and EndPoint from all
 * four current values.
 */
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace Norlenex.Document.Views.Controls;

public static class LineExtensions
{
    public static readonly AttachedProperty<double> X1Property =
        AvaloniaProperty.RegisterAttached<Line, double>("X1", typeof(LineExtensions));

    public static readonly AttachedProperty<double> Y1Property =
        AvaloniaProperty.RegisterAttached<Line, double>("Y1", typeof(LineExtensions));

    public static readonly AttachedProperty<double> X2Property =
        AvaloniaProperty.RegisterAttached<Line, double>("X2", typeof(LineExtensions));

    public static readonly AttachedProperty<double> Y2Property =
        AvaloniaProperty.RegisterAttached<Line, double>("Y2", typeof(LineExtensions));

    public static double GetX1(Line line) => line.GetValue(X1Property);
    public static void SetX1(Line line, double value) => line.SetValue(X1Property, value);

    public static double GetY1(Line line) => line.GetValue(Y1Property);
    public static void SetY1(Line line, double value) => line.SetValue(Y1Property, value);

    public static double GetX2(Line line) => line.GetValue(X2Property);
    public static void SetX2(Line line, double value) => line.SetValue(X2Property, value);

    public static double GetY2(Line line) => line.GetValue(Y2Property);
    public static void SetY2(Line line, double value) => line.SetValue(Y2Property, value);

    /// <summary>
    /// Static field initialisers run before this body, and touching any of the fields triggers
    /// both. The handlers are therefore in place before any value is set through those fields.
    /// </summary>
    static LineExtensions()
    {
        X1Property.Changed.AddClassHandler<Line>(
            (line, e) => UpdateLine(line));

        Y1Property.Changed.AddClassHandler<Line>(
            (line, e) => UpdateLine(line));

        X2Property.Changed.AddClassHandler<Line>(
            (line, e) => UpdateLine(line));

        Y2Property.Changed.AddClassHandler<Line>(
            (line, e) => UpdateLine(line));
    }

    /// <summary>
    /// Unset coordinates read as 0, so setting only X1 to 10 gives StartPoint (10,0) and EndPoint
    /// (0,0); each later change overwrites both points.
    /// </summary>
    private static void UpdateLine(Line line)
    {
        var x1 = GetX1(line);
        var y1 = GetY1(line);
        var x2 = GetX2(line);
        var y2 = GetY2(line);

        line.StartPoint = new Point(x1, y1);
        line.EndPoint = new Point(x2, y2);
    }
}
