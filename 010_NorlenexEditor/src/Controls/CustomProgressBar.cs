using System;
using Avalonia.Controls;

namespace norlenex.Editor.Controls
{
    /// <summary>The progress bar the Home page's cloud space usage shows (styled by its theme).</summary>
    public class CustomProgressBar : ProgressBar
    {
        protected override Type StyleKeyOverride => typeof(ProgressBar);
    }
}
