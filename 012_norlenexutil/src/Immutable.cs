using System;

namespace norlenex.Util {
	/// <summary>
	/// Provides a static <see cref="Create{T}(T)"/> method for allowing type inference when constructing
	/// read-only instances of <see cref="Immutable{T}"/>.
	/// </summary>
	public static class Immutable {
		/// <summary>
		/// Initializes a new instance of the <see cref="Immutable{T}"/> struct.
		/// </summary>
		/// <typeparam name="T">The type of value to store inside the struct.</typeparam>
		/// <param name="value">The value to store inside the struct.</param>
		/// <returns>An initialized <see cref="Immutable{T}"/> struct containing the specified value.</returns>
		public static Immutable<T> Create<T>(T value) {
			return new Immutable<T>(value);
		}
	}

	/// <summary>
	/// Provides definition for immutable types.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct)]
	public sealed class ImmutableAttribute : System.Attribute { }

	/// <summary>
	/// A marker only; the attribute carries no logic of its own.
	/// </summary>
	[Immutable]
	public struct Immutable<T> {
		public Immutable(T value) {
			Value = value;
		}

		/// <summary>
		/// Value is get-only, but when T is a reference type the referenced object can still
		/// change. default(Immutable&lt;T&gt;) holds default(T).
		/// </summary>
		public T Value { get; }
	}
}
