using System;
using Avalonia.Controls;
using Avalonia.Input;

namespace norlenex.Editor.Controls;

/// <summary>
/// A text box that puts the caret after the last character when it gets the focus, so typing
/// goes on from the end of the text (the property panels' input boxes).
/// </summary>
public class AutoSelectEndTextBox : TextBox
{
    protected override Type StyleKeyOverride => typeof(TextBox);

    protected override void OnGotFocus(GotFocusEventArgs e)
    {
        base.OnGotFocus(e);
        CaretIndex = Text?.Length ?? 0;
    }
}
