/*
 * Text element holding serial-number settings: prefix, suffix, format, start and end numbers kept
 * as strings, and an integer interval.
 */
using Norlenex.Documents.Elements;
namespace Norlenex.Document.Views.Elements;

public class SerialNumber : TextElement
{
    public string Prefix { get; set; }
    public string Suffix { get; set; }
    public SerialNumberFormat Format { get; set; }
    public string StartNumber { get; set; }
    public string EndNumber { get; set; }
    public int Interval { get; set; }

    public SerialNumber()
    {
      
    }
}
