/*
 * Backs an Avalonia ContentControl view whose content and layout come from its paired AXAML
 * markup; the code-behind adds no behaviour beyond loading that markup on construction.
 */
using System.ComponentModel;
using Avalonia.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Media.TextFormatting.Unicode;
using Avalonia.Controls.ApplicationLifetimes;
using norlenex.Editor.Controls;
using norlenex.Editor.Converters;
using norlenex.Editor.ViewModels;
using norlenex.Editor;

namespace norlenex.Editor
{
	public partial class TextPathElementPropertysView : ContentControl
	{
		public TextPathElementPropertysView()
		{
			// Loads the markup here, so the control's content exists once construction returns.
			InitializeComponent(true);
		}
	}
}
