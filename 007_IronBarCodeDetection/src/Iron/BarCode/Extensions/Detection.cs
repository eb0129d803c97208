using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using SixLabors.ImageSharp;

namespace Iron.BarCode.Extensions;

/// <summary>
/// A box of a barcode
/// </summary>
internal class Detection : IEquatable<Detection?>
{
    /// <summary>
    /// The type used to compare two detections for equality
    /// </summary>
    protected virtual Type EqualityContract => typeof(Detection);

    /// <summary>
    /// A barcode
    /// </summary>
    public cembjb Result { get; init; }

    /// <summary>
    /// The confidence of the detection
    /// </summary>
    public float Confidence { get; init; }

    /// <summary>
    /// The corner points of a detected barcode
    /// </summary>
    public PointF[] CornerPoints { get; init; }

    /// <summary>
    /// A box of a barcode
    /// </summary>
    /// <param name="result">The barcode</param>
    /// <param name="confidence">The confidence of the detection</param>
    /// <param name="cornerPoints">The corner points of a detected barcode</param>
    public Detection(cembjb result, float confidence, PointF[] cornerPoints)
    {
        Result = result;
        Confidence = confidence;
        CornerPoints = cornerPoints;
    }

    /// <summary>
    /// A box of a detected barcode
    /// </summary>
    /// <param name="result">The barcode</param>
    /// <param name="confidence">The confidence of the detection</param>
    /// <param name="centerX">The center of the barcode (x)</param>
    /// <param name="centerY">The center of the barcode (y)</param>
    /// <param name="width">The width of the barcode</param>
    /// <param name="height">The height of the barcode</param>
    /// <param name="maxRotation">The max rotation of the barcode (radians)</param>
    public Detection(cembjb result, float confidence, float centerX, float centerY, float width, float height, float maxRotation) : this(result, confidence, getCornerPoints(centerX, centerY, width, height, maxRotation))
    {
        // Do nothing
    }

    /// <summary>
    /// Calculate the corner points of a detected barcode
    /// </summary>
    /// <param name="centerX">The center of the barcode (x)</param>
    /// <param name="centerY">The center of the barcode (y)</param>
    /// <param name="width">The width of the barcode</param>
    /// <param name="height">The height of the barcode</param>
    /// <param name="maxRotation">The max rotation of the barcode (radians)</param>
    /// <returns>The four corner points of the detected barcode (top right, top left, bottom left, bottom right)</returns>
    private static PointF[] getCornerPoints(float centerX, float centerY, float width, float height, float maxRotation)
    {
        var cos = (float)Math.Cos(maxRotation);
        var sin = (float)Math.Sin(maxRotation);

        // p is the half-width vector turned by the angle, and q is the half-height vector pointing
        // up, since image y grows downward. For a rotation of 0, width 4 and height 2, p = (2, 0)
        // and q = (0, -1).
        var p = new PointF(width / 2 * cos, -width / 2 * sin);
        var q = new PointF(-height / 2 * sin, -height / 2 * cos);

        // Each corner is the centre plus or minus p and q. Neighbouring entries differ in one
        // sign, so the points go round the outline in order.
        return new PointF[]
        {
            new PointF(centerX + p.X + q.X, centerY + p.Y + q.Y), // top right
            new PointF(centerX - p.X + q.X, centerY - p.Y + q.Y), // top left
            new PointF(centerX - p.X - q.X, centerY - p.Y - q.Y), // bottom left
            new PointF(centerX + p.X - q.X, centerY + p.Y - q.Y)  // bottom right
        };
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new StringBuilder();

        builder.Append(cembjm.nslphn(34522));
        builder.Append(cembjm.nslphn(34598));

        // The space is added only when members were printed, so the text closes as "... }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// If printing members is successful
    /// </summary>
    /// <param name="builder">The string builder to add to</param>
    /// <returns>If printing members is successful</returns>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        // Deep nesting in a derived type throws InsufficientExecutionStackException here rather
        // than overflowing the stack.
        RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Result = ");
        builder.Append((object)Result);
        builder.Append(", Confidence = ");
        builder.Append(Confidence.ToString());
        builder.Append(", CornerPoints = ");
        // An array appended as an object prints its type name, not the points.
        builder.Append((object)CornerPoints);

        return true;
    }

    /// <summary>
    /// Compares two detections for inequality
    /// </summary>
    /// <param name="left">The left arm</param>
    /// <param name="right">The right arm</param>
    /// <returns>Is a left value not the same as a right value</returns>
    public static bool operator !=(Detection? left, Detection? right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Compares two detections for equality
    /// </summary>
    /// <param name="left">The left arm</param>
    /// <param name="right">The right arm</param>
    /// <returns>Is a left value the same as a right value</returns>
    public static bool operator ==(Detection? left, Detection? right)
    {
        // Two nulls are equal, and a null never equals a non-null.
        return (left is not null && left.Equals(right)) || left is null && right is null;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        unchecked
        {
            // unchecked lets the multiply-and-add wrap around on overflow instead of throwing in a
            // checked build. The same four members as Equals feed the hash, so equal detections
            // hash equally.
            var hash = (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<cembjb>.Default.GetHashCode(Result)) * -1521134295 + EqualityComparer<float>.Default.GetHashCode(Confidence);
            return hash * -1521134295 + EqualityComparer<PointF[]>.Default.GetHashCode(CornerPoints);
        }
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        return Equals(obj as Detection);
    }

    /// <inheritdoc/>
    public virtual bool Equals(Detection? other)
    {
        // CornerPoints is compared with the default array comparer, which checks references. Two
        // detections holding the same points in different arrays are not equal, while a clone
        // shares the array and so equals its original. EqualityContract keeps a derived type from
        // ever equalling a plain Detection.
        return ReferenceEquals(this, other) || (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<cembjb>.Default.Equals(Result, other.Result) && EqualityComparer<float>.Default.Equals(Confidence, other.Confidence) && EqualityComparer<PointF[]>.Default.Equals(CornerPoints, other.CornerPoints));
    }

    /// <summary>
    /// Creates a copy of this detection
    /// </summary>
    /// <returns>A clone of this which is not the same reference but has the same value</returns>
    public virtual Detection Clone()
    {
        return new Detection(this);
    }

    /// <summary>
    /// Copies another detection
    /// </summary>
    /// <param name="original">The original which is being cloned</param>
    protected Detection(Detection original)
    {
        Result = original.Result;
        Confidence = original.Confidence;
        // This is a shallow copy: the clone shares the CornerPoints array, so changing an element
        // through one is seen by the other.
        CornerPoints = original.CornerPoints;
    }

    /// <summary>
    /// Deconstruct a Detection
    /// </summary>
    /// <param name="result">The barcode</param>
    /// <param name="confidence">The confidence of the detection</param>
    /// <param name="cornerPoints">The corner points of a detected barcode</param>
    public void Deconstruct(out cembjb result, out float confidence, out PointF[] cornerPoints)
    {
        result = Result;
        confidence = Confidence;
        cornerPoints = CornerPoints;
    }
}
