/*
 * Code-behind for the preset templates view, holding no logic.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor.Views
{
	public partial class TemplatesFromPreset : UserControl
	{
		public TemplatesFromPreset()
		{
			// Loads the XAML layout into this control.
			InitializeComponent();
		}
	}
}
