namespace norlenex.Util;

/// <summary>
/// Helper methods for keeping nullable decimal input fields in sync with property values.
/// Centralizes check mode behavior so settings pages and task editors share identical logic.
/// </summary>
public static class NullableDecimalValueSync
{
    /// <summary>
    /// Determines whether an empty text box should clear a nullable property to <c>null</c>.
    /// Returns true when null values are allowed, false when they are not.
    /// </summary>
    public static bool ShouldClearValueOnEmptyText(bool allowNullValue)
    {
        return allowNullValue;
    }

    /// <summary>
    /// Determines whether an empty text box should restore the last display value.
    /// Returns true when null values are not allowed and the property currently has a value.
    /// </summary>
    public static bool ShouldRestoreTextFromValueOnEmpty(bool allowNullValue, bool hasValue)
    {
        // Restores only when null is not allowed and a value exists. When null is not allowed and
        // there is no value, neither this method nor ShouldClearValueOnEmptyText returns true.
        return !allowNullValue && hasValue;
    }
}
