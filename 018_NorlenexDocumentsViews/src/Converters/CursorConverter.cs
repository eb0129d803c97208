/*
 * Converts a bound angle into a cursor. OriginalCursor comes back unchanged unless the angle is
 * exactly 90 or 270 and the cursor is one of four sizing cursors, which are then swapped for their
 * perpendicular partner.
 */
using System;
using System.Windows.Data;
using System.Windows.Input;

namespace Norlenex.Documents.Views.Converters
{
    public class CursorConverter : IValueConverter
    {
        public Cursor OriginalCursor { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return OriginalCursor;

            // Only boxed double or int values count as angles; any other type falls through to
            // OriginalCursor.
            if (value is double || value is int)
            {
                var angle = System.Convert.ToDouble(value);

                // The comparison is exact, so 90 and 270.0 swap but 89.9, -90 or 450 keep the
                // original cursor.
                if (angle == 90 || angle == 270)
                {
                    if (OriginalCursor == Cursors.SizeNS) return Cursors.SizeWE;
                    else if (OriginalCursor == Cursors.SizeWE) return Cursors.SizeNS;
                    else if(OriginalCursor==Cursors.SizeNWSE) return Cursors.SizeNESW;
                    else if (OriginalCursor == Cursors.SizeNESW) return Cursors.SizeNWSE;
                }
            }
            
            return OriginalCursor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
