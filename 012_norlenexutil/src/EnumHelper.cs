/*
 * Reads an enum member's Description attribute, lists all values of an enum type in sorted order,
 * and formats a value together with its type name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace norlenex.Util
{
    public static class EnumHelper
    {

        public static string GetDescription(this Enum enumeration)
        {
            // The member is looked up by the ToString name, so a combined flags value or an
            // undefined number matches nothing and yields an empty string, as does a member
            // without the attribute.
            MemberInfo[] memberInfos = enumeration.GetType().GetMember(enumeration.ToString());
            if (memberInfos != null && memberInfos.Length > 0)
            {
                var attrs = memberInfos[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            return string.Empty;
        }

        public static List<T> GetValueList<T>() where T : Enum
        {
            Type type = typeof(T);
            var list = new List<T>();
            var items = System.Enum.GetValues(type).OfType<T>();
            foreach (var value in items)
            {
                list.Add(value);
            }
            // Sort uses the enum's own comparison, which orders by underlying value rather than by
            // declaration order.
            list.Sort();
            return list;
        }

        public static string ToStringExt<T>(this T t) where T : Enum
        {
            // For example, the value Red of enum Color gives Color.Red.
            return $"{t.GetType().Name}.{t}";
        }
    }
}
