/*
 * Code-behind for a custom user control whose only behaviour is building its declared layout when
 * constructed.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels.Regions;

namespace norlenex.Editor;

public partial class RegionBox: Controls.CustomUserControl
{
	public RegionBox()
	{
		// Builds the control's layout from its markup, so its child controls exist only after this
		// call.
		this.InitializeComponent();
	}
}
