/*
 * Renders a byte sequence as uppercase hexadecimal text, two digits per byte with leading zeros
 * kept, so {10, 255} gives "0AFF". Null input gives null and an empty sequence gives an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Utils
{
    public static class ExtensionUtils
    {
        public static string ToHexString(this IEnumerable<byte> array)
        {
            if (array == null)
                return null;
            StringBuilder result = new StringBuilder();
            foreach (var b in array)
            {
                var bStr = Convert.ToString(b, 16).PadLeft(2, '0').ToUpper();
                result.Append(bStr);
            }
            return result.ToString();
        }
    }
}
