/*
 * Declares CompanySearchRowTransform, an empty class in the templates namespace.
 */
using Avalonia.Metadata;
namespace Norlenex.Screen.Views.Templates;

public class CompanySearchRowTransform
{
	
}
