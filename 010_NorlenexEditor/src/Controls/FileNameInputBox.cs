using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// A text box for a file name: characters that a file name can't hold are not taken.
    /// </summary>
    public class FileNameInputBox : TextBox
    {
        protected override Type StyleKeyOverride => typeof(TextBox);

        protected override void OnTextInput(TextInputEventArgs e)
        {
            if (e.Text != null)
            {
                e.Text = new string(e.Text.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
            }
            base.OnTextInput(e);
        }

        /// <summary>Puts the caret, and so the view, at the end of the text.</summary>
        public void ScrollToEnd()
        {
            CaretIndex = Text?.Length ?? 0;
        }
    }
}
