/*
 * Builds variant-specific resource paths and keys by inserting a prefix plus
 * AppConfigManager.CurrentAppInfo.Code, so the first call here also triggers the one-time app
 * resolution. Failures are logged. The failing method then returns its input unchanged, except
 * CombinePathWithAttachAppCode, which returns null.
 */
using System;
using System.IO;
using norlenex.Util;

namespace norlenex.Util
{
    public class AppResHelper
    {
        /// <summary>
        /// Inserts "&lt;prefix&gt;/&lt;Code&gt;" before the file name. For example,
        /// "Images/logo.png" becomes "Images/App/NorlenexEditor/logo.png". A bare "logo.png"
        /// becomes "App/NorlenexEditor/logo.png".
        /// </summary>
        public static string AttachAppCodeForPath(string srcPath, string additionalPrefixDir = "App", bool useSlash = true)
        {
            try
            {
                // GetDirectoryName gives "" for a bare file name, so the result begins with the
                // prefix; a null srcPath makes Path.Combine throw, and the catch then returns
                // null.
                var dir = Path.GetDirectoryName(srcPath);
                var file = Path.GetFileName(srcPath);

                var path = Path.Combine(dir, additionalPrefixDir, AppConfigManager.CurrentAppInfo.Code, file);
                // On Windows Path.Combine joins with backslashes; this converts them so the result
                // uses '/' as in the examples.
                if (useSlash) path = path.Replace("\\", "/");
                return path;
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
                return srcPath;
            }
        }

        public static string CombinePathWithAttachAppCode(string dir, string fileName = "",
            string additionalPrefixDir = "App", bool useSlash = true)
        {
            try
            {
                // With the default empty fileName, Path.Combine ignores the empty segment and the
                // path ends at the app code folder, e.g. "Res/App/NorlenexEditor".
                var path = Path.Combine(dir, additionalPrefixDir, AppConfigManager.CurrentAppInfo.Code, fileName);
                if (useSlash) path = path.Replace("\\", "/");
                return path;
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
                // Callers get null here rather than their input, so they must check the result
                // before using it.
                return null;
            }
        }

        /// <summary>
        /// For example, "Banner" becomes "Banner.App.NorlenexEditor".
        /// </summary>
        public static string AttachAppCodeForKey(string srcKey, string additionalPrefixDir = "App")
        {
            try
            {
                // No separator normalisation is done, and a null srcKey simply yields
                // ".App.<Code>".
                return $"{srcKey}.{additionalPrefixDir}.{AppConfigManager.CurrentAppInfo.Code}";
            }
            catch (Exception e)
            {
                Log.Error($"Error:{e}");
                return srcKey;
            }
        }
    }
}
