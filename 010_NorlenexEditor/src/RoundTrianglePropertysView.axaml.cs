/*
 * Avalonia content control whose visuals come from its paired markup.
 */
using Avalonia.Controls;
namespace norlenex.Editor;

public partial class RoundTrianglePropertysView : ContentControl
{
	public RoundTrianglePropertysView()
	{
		// Loads the markup's controls; without this call the view stays empty.
		InitializeComponent();
	}
}
