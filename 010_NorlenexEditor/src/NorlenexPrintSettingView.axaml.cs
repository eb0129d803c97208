/*
 * Code-behind for the print settings view, which holds no logic beyond loading its layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using norlenex.Editor.Controls;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace norlenex.Editor;

/// <summary>
/// プリント設定ビュー
/// </summary>
public partial class NorlenexPrintSettingView : UserControl
{
	public NorlenexPrintSettingView()
	{
		// Builds the child controls from the matching XAML markup; without this call the view
		// stays empty.
		InitializeComponent();
	}
}
