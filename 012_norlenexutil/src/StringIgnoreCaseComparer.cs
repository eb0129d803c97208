/*
 * Case-insensitive ordinal string comparer. It treats two nulls as equal and hashes null to zero.
 */
using System;
using System.Collections.Generic;

namespace norlenex.Util
{
    public class StringIgnoreCaseComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            if (x == null && y == null)
                return true;

            if (x == null || y == null)
                return false;
            
            return x.Equals(y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
          if (obj == null)
              return 0;
          
          // The hash uses the same OrdinalIgnoreCase rule as Equals, so "Abc" and "ABC" hash
          // alike.
          return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
