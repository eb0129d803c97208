/*
 * Equality comparer that matches objects by identity only, ignoring overridden Equals. A single
 * shared Instance serves callers.
 */
namespace norlenex.Util;

using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// 基于对象引用比较的 <see cref="IEqualityComparer{T}"/> 实现。
/// 用于 <see cref="System.Diagnostics.Process"/> 等需要按对象引用查找键值的场景。
/// </summary>
internal sealed class ReferenceEqualsComparer : IEqualityComparer<object>
{
	public static ReferenceEqualsComparer Instance { get; } = new();

	bool IEqualityComparer<object>.Equals(object? x, object? y)
		=> ReferenceEquals(x, y);

	/// <summary>
	/// RuntimeHelpers.GetHashCode gives the identity hash even for types that override GetHashCode,
	/// which keeps it consistent with ReferenceEquals.
	/// </summary>
	int IEqualityComparer<object>.GetHashCode(object obj)
		=> obj is null ? 0 : RuntimeHelpers.GetHashCode(obj);
}
