/*
 * Loads cursor images packaged as PNG resources in this assembly and turns them into Cursor
 * objects. Each cursor is cached by name in a static dictionary, so every later request for the
 * same name returns the same instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using Utils;
using WPF.Controls;

namespace Norlenex.Documents.Views
{
    /// <summary>
    /// 光标创建工厂。
    /// </summary>
    public class CursorFactory
    {
        /// <summary>
        /// Keyed only by resource name and shared by both GetCursor overloads.
        /// </summary>
        private static Dictionary<string, Cursor> _cursorsCache = new Dictionary<string, Cursor>();
        /// <summary>
        /// 获取光标对象
        /// </summary>
        public static Cursor GetCursor(string key)
        {
            if (_cursorsCache.ContainsKey(key))
            {
                return _cursorsCache[key];
            }

            var cursor = CreateCursor(key);
            _cursorsCache[key] = cursor;
            return cursor;
        }

        /// <summary>
        /// 获取光标对象
        /// </summary>
        public static Cursor GetCursor(string key, int width, int height)
        {
            // The size is not part of the key. Once a key is cached at one size, later calls with
            // any width and height return that first cursor, and so does the single-argument
            // overload.
            if (_cursorsCache.ContainsKey(key))
            {
                return _cursorsCache[key];
            }

            var cursor = CreateCursor(key, width, height);
            _cursorsCache[key] = cursor;
            return cursor;
        }

        private static Cursor CreateCursor(string key)
        {
            // The key becomes the PNG file name under Themes/Images/Cursors in the component
            // resources.
            var pwBmp = new Bitmap(Application.GetResourceStream(new Uri("pack://application:,,,/Norlenex.Documents.Views;component/Themes/Images/Cursors/" + key + ".png")).Stream);
            return CustomCursor.CreateBmpCursor(pwBmp);
        }

        private static Cursor CreateCursor(string key, int width, int height)
        {
            var pwBmp = new Bitmap(Application.GetResourceStream(new Uri("pack://application:,,,/Norlenex.Documents.Views;component/Themes/Images/Cursors/" + key + ".png")).Stream);
            var dstBmp = ImageUtil.Resize(pwBmp, width, height);
            // The original-sized bitmap is disposed once the resized copy exists; only the resized
            // copy goes into the cursor.
            pwBmp.Dispose();
            return CustomCursor.CreateBmpCursor(dstBmp);
        }
    }
}
