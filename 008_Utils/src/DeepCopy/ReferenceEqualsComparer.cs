/*
 * Equality comparer that treats two objects as equal only when they are the same instance,
 * whatever Equals override they carry.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DeepCopy
{
    /// <summary>
    /// Compares objects by reference identity.
    /// </summary>
    internal sealed class ReferenceEqualsComparer : IEqualityComparer<object>
    {
        public static ReferenceEqualsComparer Instance { get; } = new ReferenceEqualsComparer();

        bool IEqualityComparer<object>.Equals(object x, object y)
        {
            return ReferenceEquals(x, y);
        }

        int IEqualityComparer<object>.GetHashCode(object obj)
        {
            // Null hashes to 0. RuntimeHelpers.GetHashCode ignores overridden GetHashCode, which
            // keeps hashes consistent with reference equality.
            if (obj == null) return 0;
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
