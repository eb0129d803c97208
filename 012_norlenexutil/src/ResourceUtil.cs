/*
 * Looks up application resources by key. GetString turns a missing or unset resource into an empty
 * string, while GetObject returns the raw lookup result.
 */
using Avalonia;
using Avalonia.Controls;

namespace norlenex.Util;

public class ResourceUtil
{
    public static string GetString(string key)
    {
        var res = Application.Current?.FindResource(key);
        if (res == null || res == AvaloniaProperty.UnsetValue)
            return string.Empty;
        return res.ToString();
    }

    public static object GetObject(string key)
    {
        return Application.Current.FindResource(key);
    }
}
