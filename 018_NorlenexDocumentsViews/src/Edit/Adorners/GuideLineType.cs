/*
 * Kinds of guide: edge match, centre-to-centre match, and panel-centre match.
 */
namespace Norlenex.Documents.Views.Edit.Adorners;

public enum GuideLineType
{
    Normal,
    Center,
    Special
}
