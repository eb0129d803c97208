namespace norlenex.Editor.Controls
{
    /// <summary>
    /// When EasyColorComboBox writes IsDropDownOpen back: only where the value differs from the one
    /// wanted, and on disabling only while the list is open.
    /// </summary>
    internal static class ComboBoxDropDownSync
    {
        public static bool NeedsCloseSync(bool isDropDownOpen, bool wanted) => isDropDownOpen != wanted;

        public static bool NeedsCloseOnDisabled(bool isEnabled, bool isDropDownOpen) => !isEnabled && isDropDownOpen;
    }
}
