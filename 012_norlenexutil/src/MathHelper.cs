using System;

namespace norlenex.util;

/// <summary>
/// Provides static utility methods for common mathematical calculations, including vectors and angles, for mainly vector angle calcuation.
/// </summary>
/// <remarks>MathHelper includes functions for calculating the angle between vectors, signed angles, and
/// vector rotations, as well as constants for converting between radians and degrees. All methods are thread-safe and
/// intended for double-precision floating-point values. This class is suitable for use in geometry, graphics, and
/// transformation scenarios where precise angular and vector operations are required.</remarks>
public static class MathHelper
{
    public const Double Deg2Rad = Math.PI / 180.0;
    public const Double Rad2Deg = 180.0 / Math.PI;

    public static Double AngleBetween(Avalonia.Vector v1, Avalonia.Vector v2)
    {
        Double dot = v1.X * v2.X + v1.Y * v2.Y;
        Double len1 = v1.Length;
        Double len2 = v2.Length;

        // A zero-length vector would make the division below undefined, so 0 is returned instead.
        if (len1 < Double.Epsilon || len2 < Double.Epsilon)
            return 0;

        // Rounding can push the ratio slightly past ±1, where Acos returns NaN. The result runs
        // from 0 to 180, and (1,0) with (0,1) gives 90.
        return Math.Acos(Math.Clamp(dot / (len1 * len2), -1.0, 1.0)) * Rad2Deg;
    }

    public static Double SignedAngleBetween(Avalonia.Vector from, Avalonia.Vector to)
    {
        Double dot = from.X * to.X + from.Y * to.Y;
        Double cross = from.X * to.Y - from.Y * to.X;
        // The result lies between -180 and 180, with the sign taken from the cross product. From
        // (1,0) to (0,1), cross is 1 and dot is 0, giving 90.
        return Math.Atan2(cross, dot) * Rad2Deg;
    }

    public static Avalonia.Vector Rotate(Avalonia.Vector vector, Double angleInDegrees)
    {
        Double angleInRadians = angleInDegrees * Deg2Rad;
        Double cos = Math.Cos(angleInRadians);
        Double sin = Math.Sin(angleInRadians);

        return new Avalonia.Vector(
            vector.X * cos - vector.Y * sin,
            vector.X * sin + vector.Y * cos
        );
    }
}
