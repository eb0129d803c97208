/*
 * Exposes an Avalonia Geometry along with a flag that marks it as a carving path.
 */
using Avalonia.Media;

namespace Norlenex.Documents.ViewModels.Carving
{
    public interface ICarvingViewModel
    {
        bool IsCarvingPath { get; }

        Geometry Geometry { get; }
    }
}
