/*
 * Declares an internal model type that has no members.
 */
namespace norlenex.Editor.Models;

class TemplateModel
{
}
