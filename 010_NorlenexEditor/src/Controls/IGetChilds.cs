using System.Collections.Generic;
using Avalonia.Controls;

namespace norlenex.Editor.Controls
{
    /// <summary>
    /// A control that lists its item containers (the label tabs), which SimTabItemDropDownButton
    /// offers in its drop-down.
    /// </summary>
    public interface IGetChilds
    {
        List<Control> GetChilds();

        /// <summary>The control beside the items (the new-label button), whose width stays reserved.</summary>
        Control AssistElement { get; }
    }
}
