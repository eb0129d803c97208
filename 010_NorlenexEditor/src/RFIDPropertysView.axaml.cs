/*
 * Avalonia user control whose layout comes from its paired markup file.
 */
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using Avalonia.Controls;
namespace norlenex.Editor
{
    public partial class RFIDPropertysView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the declared child controls, so it must run first.
        /// </summary>
        public RFIDPropertysView() { InitializeComponent(); }
    }
}
