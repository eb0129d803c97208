/*
 * Loads cursors and images from application resources by URI and turns any failure into null.
 * CreateResourceCursor falls back to the standard arrow cursor.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Utils
{
    public class CursorUtil
    {
        public static Cursor LoadCursor(string fileName)
        {
            try
            {
                return new Cursor(Application.GetResourceStream(new Uri(fileName, UriKind.RelativeOrAbsolute)).Stream);
            }
            catch
            {
                return null;
            }
        }

        public static ImageSource LoadImage(string fileName)
        {
            try
            {
                // Unlike LoadCursor, this accepts only relative URIs; an absolute one makes the
                // Uri constructor throw, which ends in null.
                return BitmapFrame.Create(Application.GetResourceStream(new Uri(fileName, UriKind.Relative)).Stream);
            }
            catch
            {
                return null;
            }           
        }
        /// <summary>
        /// 加载Create时所使用的光标资源文件
        /// 保存在资源文件中
        /// </summary>
        public static Cursor CreateResourceCursor(string fileName)
        {
            try
            {
                Cursor cursor = LoadCursor(fileName);
                // LoadCursor catches its own errors, so null is its only failure signal, and null
                // leads to Cursors.Arrow.
                if (cursor != null) return cursor;
            }
            catch
            {

            }
            return Cursors.Arrow;                                           
        }
    }
}
