/*
 * Avalonia user control whose constructor only loads its layout from the paired markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace norlenex.Editor
{
	public partial class StarPropertysView : UserControl
	{
		public StarPropertysView()
		{
			InitializeComponent();
		}
	}
}
