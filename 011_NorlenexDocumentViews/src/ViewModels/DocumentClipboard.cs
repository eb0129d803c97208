/*
 * Holds one process-wide set of copied document elements for copy and paste inside the canvas.
 * Copy replaces the held list with fresh copies made by XmlUtil.Copy. Clear empties that list.
 * Both raise a change notification for HasCopyedObjects. GetCopyedObjects hands back a new list
 * that refers to the same copies, or null when nothing is held.
 */
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using Norlenex.Document.Views.Image;
using norlenex.Util;
using norlenex.util;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using System;
using System.Collections.Generic;
using System.IO;

namespace Norlenex.Document.Views.ViewModels
{
    /// <summary>
    /// 画布内的复制控制器
    /// </summary>
    public class DocumentClipboard : ObservableObject
    {
        ClipboardMonitor clipboardMonitor;
        /// <summary>
        /// Creates the single shared instance before Instance is first read. The private
        /// constructor stops any other instance from being made.
        /// </summary>
        static DocumentClipboard()
        {
            DocumentClipboard.Instance = new DocumentClipboard();
        }

        private DocumentClipboard()
        {
            
        }

        /// <summary>
        /// Only tells bindings to read HasCopyedObjects again. The held objects are not changed.
        /// </summary>
        private void ClipboardMonitor_OnClipboardChange(IAsyncDataTransfer? dataObject)
        {
            this.OnPropertyChanged(nameof(HasCopyedObjects));
        }

        public static DocumentClipboard Instance { get; private set; }

        private List<DocumentElement> _copyedObjects;

        /// <summary>
        /// 获取粘贴的对象集合
        /// </summary>
        public List<DocumentElement> GetCopyedObjects()
        {
            // The new list protects the stored list's membership from callers. The elements
            // themselves are shared, so a paste that changes them changes the held copies.
            if (_copyedObjects != null && _copyedObjects.Count > 0)
                return new List<DocumentElement>(_copyedObjects);

            return null;
        }

        /// <summary>
        /// 清除复制的内容
        /// </summary>
        public void Clear()
        {
            // Empties the list but keeps it, so HasCopyedObjects becomes false.
            if (_copyedObjects != null)
                _copyedObjects.Clear();
            OnPropertyChanged(nameof(this.HasCopyedObjects));
        }

        public bool HasCopyedObjects
        {
            get { return _copyedObjects != null && _copyedObjects.Count > 0; }
        }

        private string SaveImage(Bitmap imageSource)
        {
            if (imageSource != null)
            {
                // Uses a new GUID file name in the temp folder, so each save gets its own path.
                // Returns null when there is no image or saving fails.
                string filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                if (norlenex.util.ImageUtil.SaveImage(filePath, imageSource))
                {
                    return filePath;
                }
            }
            return null;
        }

        /// <summary>
        /// 复制对象
        /// </summary>
        public void Copy(List<DocumentElement> selectedObjects)
        {
            // Empty or null input leaves the earlier copy in place.
            if (selectedObjects == null || selectedObjects.Count == 0)
                return;

            //对于图像的特殊处理
            if (selectedObjects.Count == 1 && selectedObjects[0] is ImageElement)
            {
                ImageElement imageElement = selectedObjects[0] as ImageElement;
                if (!string.IsNullOrWhiteSpace(imageElement.Base64String))
                {
                    using (var imageStream = new MemoryStream(Convert.FromBase64String(imageElement.Base64String)))
                    {
                        imageStream.Seek(0, SeekOrigin.Begin);
                    }
                }
              
                // A single image is still deep-copied through XmlUtil.Copy, like any other
                // element.
                var instance = norlenex.Util.XmlUtil.Copy(imageElement) as DocumentElement;
                _copyedObjects = new List<DocumentElement>();
                _copyedObjects.Add(instance);
                
            }
            else
            {
                // Replaces rather than appends, so each copy overwrites the previous clipboard
                // contents.
                _copyedObjects = new List<DocumentElement>();
                foreach (var item in selectedObjects)
                {
                    var instance = norlenex.Util.XmlUtil.Copy(item) as DocumentElement;
                    _copyedObjects.Add(instance);
                }
            }
            
            OnPropertyChanged(nameof(this.HasCopyedObjects));
        }
    }
}
