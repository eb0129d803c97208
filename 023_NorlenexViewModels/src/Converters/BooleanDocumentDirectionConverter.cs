/*
 * Maps a DocumentDirection to a checked state and back. Convert is true only when the bound value
 * equals the parameter parsed as a DocumentDirection. ConvertBack returns the parameter's
 * direction when checked, otherwise the opposite of AspireLeft and AspireRight, with AspireLeft as
 * the fallback.
 */
using Norlenex.Documents;
using System;
using System.Globalization;

namespace Norlenex.ViewModels.Converters
{
    public class BooleanDocumentDirectionConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return (false);

            if (!(value is DocumentDirection))
                return (false);

            DocumentDirection bl = (DocumentDirection)value;
            DocumentDirection direction;
            // The parameter must be non-null here, and a string that does not parse as a
            // DocumentDirection yields false.
            if (Enum.TryParse(parameter.ToString(), out direction))
            {
                return bl == direction;
            }

            return (false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return DocumentDirection.AspireLeft;

            bool val = (bool)value;
            DocumentDirection direction;
            if (Enum.TryParse(parameter.ToString(), out direction))
            {
                if (val)
                    return direction;

                // When unchecked, AspireLeft flips to AspireRight, and any other parsed value,
                // including AspireRight, yields AspireLeft.
                if (direction == DocumentDirection.AspireLeft)
                    return DocumentDirection.AspireRight;

                return DocumentDirection.AspireLeft;
            }

            return DocumentDirection.AspireLeft;
        }
    }
}
