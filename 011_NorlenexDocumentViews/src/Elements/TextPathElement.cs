/*
 * Text element with a widen thickness of 2 and the inherited IsCarve flag switched on by default.
 */
namespace Norlenex.Document.Views.Elements;

public class TextPathElement : TextElement
{
    public TextPathElement()
    {
        WidenThickness = 2;
        IsCarve = true;
    }
    public double WidenThickness { get; set; }
   
}
