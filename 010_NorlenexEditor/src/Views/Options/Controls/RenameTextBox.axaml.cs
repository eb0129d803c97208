/*
 * A user control that shows a name and switches into inline editing, driven by the IsEditing
 * styled property. Getting focus or a double tap sets IsEditing true, and losing focus or
 * releasing Enter sets it false. A class handler sends every change of IsEditing through
 * OnIsEditingChanged, which keeps the starting text on entry and runs RenameCommand on exit.
 * Escape puts the kept text back and sets a flag that skips the command for that one exit.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using norlenex.Editor.Controls;
using norlenex.util;
using System.Windows.Input;

namespace norlenex.Editor.Views.Options.Controls;

public partial class RenameTextBox : UserControl
{
	private string _originalText;
	/// <summary>
	/// Set only by Escape, and cleared on each entry and each exit, so it affects a single exit.
	/// </summary>
	private bool _isCancelEdit;
	public static readonly StyledProperty<string> TextProperty;

	public static readonly StyledProperty<bool> IsEditingProperty;

	public static readonly StyledProperty<ICommand> RenameCommandProperty;
	public string Text
	{
		get
		{
			return GetValue(TextProperty);
		}
		set
		{
			SetValue(TextProperty, value);
		}
	}

	public bool IsEditing
	{
		get
		{
			return GetValue(IsEditingProperty);
		}
		set
		{
			SetValue(IsEditingProperty, value);
		}
	}

	public ICommand RenameCommand
	{
		get
		{
			return GetValue(RenameCommandProperty);
		}
		set
		{
			SetValue(RenameCommandProperty, value);
		}
	}

	static RenameTextBox()
	{
		TextProperty = AvaloniaProperty.Register<RenameTextBox, string>("Text", string.Empty);
		IsEditingProperty = AvaloniaProperty.Register<RenameTextBox, bool>("IsEditing");
		RenameCommandProperty = AvaloniaProperty.Register<RenameTextBox, ICommand>("RenameCommand");
		IsEditingProperty.Changed.AddClassHandler(delegate(RenameTextBox x, AvaloniaPropertyChangedEventArgs e)
		{
			x.OnIsEditingChanged();
		});
	}

	public RenameTextBox()
	{
		InitializeComponent();
		GotFocus += RenameTextBox_GotFocus;
		LostFocus += RenameTextBox_LostFocus;
		DoubleTapped += RenameTextBox_DoubleTapped;
		// Tunnel routing lets this handler see Escape and arrow keys before the inner text box
		// handles them.
		editTextBox.AddHandler(KeyDownEvent, EditTextBox_PreviewKeyDown, RoutingStrategies.Tunnel);
		editTextBox.KeyUp += EditTextBox_KeyUp;
	}

	/// <summary>
	/// Entering edit mode keeps the name to go back to and focuses the box; leaving it, unless
	/// Escape cancelled, runs RenameCommand.
	/// </summary>
	private void OnIsEditingChanged()
	{
		if (IsEditing)
		{
			_originalText = Text;
			_isCancelEdit = false;
			// Posted to the dispatcher, so focusing and selecting run after the current property
			// change has finished.
			Avalonia.Threading.Dispatcher.UIThread.Post(FocusEditTextBox);
			return;
		}
		if (!_isCancelEdit && RenameCommand?.CanExecute(null) == true)
		{
			RenameCommand.Execute(null);
		}
		_isCancelEdit = false;
	}

	private void RenameTextBox_GotFocus(object sender, RoutedEventArgs e)
	{
		IsEditing = true;
	}

	private void RenameTextBox_LostFocus(object sender, RoutedEventArgs e)
	{
		IsEditing = false;
	}

	private void RenameTextBox_DoubleTapped(object sender, TappedEventArgs e)
	{
		if (!IsEditing)
		{
			IsEditing = true;
			e.Handled = true;
		}
	}

	private void EditTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Escape)
		{
			// The flag must be set before IsEditing turns false, because that change runs the
			// handler that checks it.
			_isCancelEdit = true;
			Text = _originalText;
			IsEditing = false;
			e.Handled = true;
		}
		else
		{
			if (e.KeyModifiers != KeyModifiers.None)
			{
				return;
			}
			if (e.Key == Key.Left || e.Key == Key.Right)
			{
				string text = editTextBox.Text ?? string.Empty;
				// When the whole text is selected, as after entering edit mode, Left moves the
				// caret to 0 and Right to the end. For example, with "abc" fully selected, Right
				// puts the caret at 3.
				if (text.Length > 0 && editTextBox.SelectionStart == 0 && editTextBox.SelectionEnd == text.Length)
				{
					editTextBox.SelectionStart = (editTextBox.SelectionEnd = ((e.Key == Key.Left) ? 0 : text.Length));
					e.Handled = true;
				}
			}
		}
	}

	private void EditTextBox_KeyUp(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Enter)
		{
			// Leaving edit mode this way runs RenameCommand, because the cancel flag is not set.
			IsEditing = false;
		}
	}

	private void FocusEditTextBox()
	{
		editTextBox.Focus();
		if (editTextBox.Text != null)
		{
			// The caret is moved to the end and scrolled there before SelectAll, so the view shows
			// the end of a long name while all of it is selected.
			editTextBox.CaretIndex = editTextBox.Text.Length;
		}
		editTextBox.ScrollToEnd();
		editTextBox.SelectAll();
	}
}
