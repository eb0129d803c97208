/*
 * Compares strings in natural order: digit runs compare by numeric value and other characters by
 * char code, so "a2" sorts before "a10".
 */
using System.Collections.Generic;

namespace norlenex.Util
{
    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string? x, string? y)
        {
            if (x == y)
                return 0;

            // null sorts before any non-null string; two nulls are already equal above.
            if (x is null)
                return -1;

            if (y is null)
                return 1;

            int i = 0, j = 0;

            while (i < x.Length && j < y.Length)
            {
                bool chunkXIsDigit = char.IsDigit(x[i]);
                bool chunkYIsDigit = char.IsDigit(y[j]);

                // Each digit run is consumed whole into a long; equal values such as "007" and "7"
                // fall through and comparison continues after both runs.
                if (chunkXIsDigit && chunkYIsDigit)
                {
                    long numX = 0, numY = 0;

                    while (i < x.Length && char.IsDigit(x[i]))
                        numX = numX * 10 + (x[i++] - '0');

                    while (j < y.Length && char.IsDigit(y[j]))
                        numY = numY * 10 + (y[j++] - '0');

                    if (numX != numY)
                        return numX.CompareTo(numY);
                }
                else
                {
                    if (x[i] != y[j])
                        return x[i].CompareTo(y[j]);

                    i++;
                    j++;
                }
            }

            // The string with characters left sorts later; if both ended together they are equal,
            // so "a01" and "a1" give 0.
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
