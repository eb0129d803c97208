/*
 * Image element holding a source, type, base64 data, inversion and aspect-lock flags, and an
 * integer threshold that defaults to 128. Base64String starts empty.
 */
using Norlenex.Documents.Elements.Image;

namespace Norlenex.Document.Views.Image;

public class ImageElement : DocumentElement
{
    public ImageElement()
    {
        Threshold = 128;
        Base64String = string.Empty;
    }

    public string Source { get; set; }
    public ImageType ImageType { get; set; }
    public int Threshold { get; set; }
    public string Base64String { get; set; }
    public bool IsInverseColors { get; set; }
    public bool LockAspectRatio { get; set; }
}
