/*
 * This user control shows a message; the string constructor runs the default constructor first so
 * the markup exists before the text is set.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using norlenex.Util;
using System.Diagnostics.CodeAnalysis;

namespace norlenex.Editor.Controls;

public partial class MessageText : CustomUserControl
{
    public MessageText() : base()
    {
        InitializeComponent();
    }
    public MessageText(string msg):this()
    {
        MessageTextBlock.Text = msg;
    }
}
