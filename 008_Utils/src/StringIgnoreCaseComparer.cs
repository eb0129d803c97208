/*
 * Compares strings by ordinal value while ignoring case. Two nulls are equal, and null is unequal
 * to any string.
 */
using System.Collections.Generic;

namespace Utils
{
    public class StringIgnoreCaseComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }

            return x.Equals(y, System.StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            if (obj == null)
            {
                return 0;
            }
            // Hashing with the same OrdinalIgnoreCase comparer keeps the hashes equal for any
            // strings Equals treats as equal, e.g. "ABC" and "abc".
            return System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
