using ZXing;
using ZXing.OneD;

namespace norlenex.Tests.Codes
{
    /// <summary>
    /// Reads encoded modules back with a ZXing row reader: the parts stand left to right with 9
    /// light modules between them and 12 on either side.
    /// </summary>
    internal static class Bars
    {
        public static Result Read(OneDReader reader, params bool[][] parts)
        {
            var row = new ZXing.Common.BitArray();
            row.appendBits(0, 12);
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) row.appendBits(0, 9);
                foreach (var module in parts[i]) row.appendBit(module);
            }
            row.appendBits(0, 12);
            return reader.decodeRow(0, row, null);
        }
    }
}
