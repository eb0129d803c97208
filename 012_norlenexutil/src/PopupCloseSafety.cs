namespace norlenex.Util;

/// <summary>
/// Avalonia Popup close 的业务层安全策略（X11 下 pointer-capture 问题的绕过）。
/// </summary>
public static class PopupCloseSafety
{
    /// <summary>
    /// Both rules act only after a normal close has failed, and only while something is still there
    /// to hide or close.
    /// </summary>
    public static bool ShouldForceHideHost(bool closeFailed, bool hostAvailable)
        => closeFailed && hostAvailable;

    public static bool ShouldForceDropDownClosed(bool closeFailed, bool isDropDownOpen)
        => closeFailed && isDropDownOpen;
}
