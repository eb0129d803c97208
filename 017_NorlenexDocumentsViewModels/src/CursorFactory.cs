/*
 * Maps document elements and image names to WPF cursors loaded from this assembly's resources.
 * GetCursor derives a .cur resource name from the element's concrete type and builds a new cursor
 * on every call. GetImageCursor loads a PNG, scales it to 24x24 and keeps the result in a static
 * cache keyed by name. Image failures are logged and answered with the standard arrow cursor.
 */
using System;
using System.Collections.Generic;

namespace Norlenex.Documents.ViewModels
{
    /// <summary>
    /// 游标工厂
    /// </summary>
    public static class CursorFactory
    {
        /// <summary>
        /// 根据绘图元素类型获取游标
        /// </summary>
        /// <param name="drawingElement">绘图元素</param>
        /// <returns>返回游标</returns>
        public static System.Windows.Input.Cursor GetCursor(DocumentElement drawingElement)
        {
            // The name chosen below becomes the file name under Cursors/ in the pack URI.
            string cursorName = "";
            if (drawingElement is Norlenex.Documents.Elements.Paths.ArrowElement)
            {
                if (((Norlenex.Documents.Elements.Paths.ArrowElement)drawingElement).Direction == Norlenex.Documents.Elements.Paths.ArrowDirection.LeftArrow)
                {
                    cursorName = "Arrow";
                }
                else
                {
                    cursorName = "RightArrow";
                }
            }
            else if (drawingElement is Norlenex.Documents.Elements.TextPathElement)
            {
                cursorName = "Text";
            }
            else
            {
                // Every "Element" substring is removed from the type name, so a type named
                // RectangleElement maps to Rectangle.cur.
                cursorName = drawingElement.GetType().Name.Replace("Element", "");
            }
            return Utils.CursorUtil.CreateResourceCursor("pack://application:,,,/Norlenex.Documents.ViewModels;component/Cursors/" + cursorName + ".cur");
        }

        private static Dictionary<string, System.Windows.Input.Cursor> _cursorsCached = new Dictionary<string, System.Windows.Input.Cursor>();

        /// <summary>
        /// 根据图片文件名获取图片光标
        /// </summary>
        /// <param name="imageName">图片文件名</param>
        /// <returns></returns>
        public static System.Windows.Input.Cursor GetImageCursor(string imageName)
        {
            try
            {
                // Only successful loads enter the cache; a name whose load throws is not stored,
                // so it is tried again on the next call.
                if (!_cursorsCached.ContainsKey(imageName))
                {
                    using (System.IO.Stream stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Norlenex.Documents.ViewModels;component/ImageCursors/" + imageName + ".png", UriKind.RelativeOrAbsolute)).Stream)
                    {
                        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
                        {
                            // The bitmap is resized to 24 by 24 pixels before conversion, and the
                            // intermediate bitmaps are disposed once the cursor exists.
                            using (System.Drawing.Bitmap bitmapTemp2 = Utils.ImageUtil.Resize2(bitmap, 24, 24))
                            {
                                _cursorsCached[imageName] = WPF.Controls.CustomCursor.CreateBmpCursor(bitmapTemp2);
                            }
                        }
                    }
                }
                return _cursorsCached[imageName];
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log(ex, "");
            }
            return System.Windows.Input.Cursors.Arrow;
        }

    }
}
