/*
 * Text element that also carries date and time format choices, a DateTimeType, and Date and Time
 * strings.
 */
using Norlenex.Document.Views.Elements;
using Norlenex.Documents.Elements.DateTimes;

namespace Norlenex.Document.Views.DateTimes;

public class DateTimeElement : TextElement
{
    /// <summary>
    /// Defaults are the yyyy_MM_dd and HHmmss formats and type Now, with both Date and Time set to
    /// "0".
    /// </summary>
    public DateTimeElement()
    {
        DateFormat = DateFormat.yyyy_MM_dd;
        TimeFormat = TimeFormat.HHmmss;
        DateTimeType = DateTimeType.Now;
        Date = "0";
        Time = "0";
    }
    public DateFormat DateFormat { get; set; }
    public TimeFormat TimeFormat { get; set; }
    public DateTimeType DateTimeType { get; set; }
    public string Date { get; set; }
    public string Time { get; set; }
}
