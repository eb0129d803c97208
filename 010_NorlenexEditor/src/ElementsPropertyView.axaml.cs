/*
 * Avalonia user control whose visual content is defined in its paired XAML markup.
 */
using Avalonia.Controls;

namespace norlenex.Editor
{
	public partial class ElementsPropertyView : UserControl
	{
		public ElementsPropertyView()
		{
			// Loads the markup-defined controls; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
