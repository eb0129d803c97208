using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace norlenex.Util
{
    /// <summary>
    /// The copies made during one DeepCopier.Copy call: an object reached twice is copied once,
    /// and cycles end.
    /// </summary>
    public sealed class CopyContext
    {
        private readonly Dictionary<object, object> _copies = new Dictionary<object, object>(ReferenceEqualsComparer.Instance);

        public bool TryGetCopy(object original, out object copy)
        {
            return _copies.TryGetValue(original, out copy);
        }

        public void RecordCopy(object original, object copy)
        {
            _copies[original] = copy;
        }

        public void Reset()
        {
            _copies.Clear();
        }
    }

    /// <summary>
    /// Which types are shared instead of copied: those whose values can't change.
    /// </summary>
    internal sealed class CopyPolicy
    {
        private readonly ConcurrentDictionary<Type, bool> _isImmutable = new ConcurrentDictionary<Type, bool>();

        public bool IsImmutable(Type type)
        {
            return _isImmutable.GetOrAdd(type, t => t.IsPrimitive || t.IsEnum || t.IsPointer
                || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset)
                || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(Uri)
                || typeof(MemberInfo).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)
                || t.IsDefined(typeof(ImmutableAttribute), false));
        }
    }

    /// <summary>
    /// Reflection handles the copier uses.
    /// </summary>
    internal sealed class MethodInfos
    {
        public readonly MethodInfo MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }

    /// <summary>
    /// Copies a value: immutable values are shared, arrays are copied element by element, any
    /// other object is cloned member-wise and each of its fields copied in turn.
    /// </summary>
    internal static class CopierGenerator<T>
    {
        public static T Copy(T original, CopyContext context)
        {
            return (T)CopyObject(original, context);
        }

        private static object CopyObject(object original, CopyContext context)
        {
            if (original == null)
            {
                return null;
            }

            Type type = original.GetType();
            if (DeepCopier.CopyPolicy.IsImmutable(type))
            {
                return original;
            }
            if (context.TryGetCopy(original, out object existing))
            {
                return existing;
            }

            if (original is Array array)
            {
                Array arrayCopy = (Array)array.Clone();
                context.RecordCopy(original, arrayCopy);
                if (!DeepCopier.CopyPolicy.IsImmutable(type.GetElementType()))
                {
                    int[] index = new int[array.Rank];
                    for (int i = 0; i < array.Length; i++)
                    {
                        // Turns the flat position into one index per dimension.
                        for (int d = array.Rank - 1, rest = i; d >= 0; rest /= array.GetLength(d), d--)
                        {
                            index[d] = array.GetLowerBound(d) + rest % array.GetLength(d);
                        }
                        arrayCopy.SetValue(CopyObject(array.GetValue(index), context), index);
                    }
                }
                return arrayCopy;
            }

            object copy = DeepCopier.MethodInfos.MemberwiseClone.Invoke(original, null);
            context.RecordCopy(original, copy);
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!DeepCopier.CopyPolicy.IsImmutable(field.FieldType))
                    {
                        field.SetValue(copy, CopyObject(field.GetValue(original), context));
                    }
                }
            }
            return copy;
        }
    }
}
