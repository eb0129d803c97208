/*
 * Closes the window hosting the button. Base click handling and the close are caught and logged
 * separately, so a failure in the first does not prevent the close.
 */
using System;
using norlenex.Util;
using Avalonia.Controls;

namespace norlenex.Editor.Controls.WindowButtons;

public class CloseButton : WindowButton
{
    protected override void OnClick()
    {
        try
        {
            base.OnClick();
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
        try
        {
            var window = ParentWindow;
            window?.Close();
        }
        catch (Exception ex)
        {
            Log.Error($"Error:{ex}");
        }
    }
}
