/*
 * Avalonia Border subclass that repaints itself whenever its background or border styling changes.
 */
namespace Norlenex.Document.Views;

using Avalonia;
using Avalonia.Controls;

public class ElementLayoutRoot : Border
{
    static ElementLayoutRoot()
    {
        // Registered once for the type, so changing these properties on any instance invalidates
        // its visual.
        AffectsRender<ElementLayoutRoot>(
            BackgroundProperty,
            BorderBrushProperty,
            BorderThicknessProperty);
    }
}
