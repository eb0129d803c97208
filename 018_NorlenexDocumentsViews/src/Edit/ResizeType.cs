/*
 * Names the eight resize directions: four sides and four corners.
 */
namespace Norlenex.Documents.Views.Edit;

public enum ResizeType
{
    Left, Right, Top, Bottom,
    LeftTop, LeftBottom, RightTop, RightBottom,
}
