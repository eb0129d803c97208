/*
 * Looks up resources by key in the running WPF application's resource scope. GetString turns a
 * missing key into an empty string, while GetObject returns null.
 */
using System.Windows;

namespace Utils
{
    public class ResourceUtil
    {
        public static string GetString(string key)
        {
            object value = Application.Current.TryFindResource(key);
            if (value == null) { return string.Empty; }
            return value.ToString();
        }

        public static object GetObject(string key)
        {
            return Application.Current.TryFindResource(key);
        }
    }
}
