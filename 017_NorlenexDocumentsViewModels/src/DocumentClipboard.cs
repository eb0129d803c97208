/*
 * Process-wide copy and paste store for document elements, created once in the static constructor,
 * which also starts the system clipboard monitor. Copy clears the system clipboard and deep-copies
 * the selection into a private list. For a single image element it also puts the image on the
 * system clipboard as a PNG file in the temp folder. GetCopyedObjects prefers an image found on
 * the system clipboard over the private list, and HasCopyedObjects checks in the same order. Every
 * system clipboard change raises a HasCopyedObjects change notification.
 */
namespace Norlenex.Documents.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using Norlenex.Documents.Elements;
    using Norlenex.Documents.Elements.Image;
    using Utils;
    using Utils.MVVM;

    /// <summary>
    /// 剪贴板。
    /// </summary>
    public class DocumentClipboard : ObservableObject
    {
        /// <summary>
        /// Holds copies made at copy time, so later edits to the originals do not change what is
        /// pasted.
        /// </summary>
        private List<DocumentElement> _copyedObjects;

        /// <summary>
        /// Instance is created before ClipboardMonitor.Start, so its handler is already subscribed
        /// when monitoring begins.
        /// </summary>
        static DocumentClipboard()
        {
            Instance = new DocumentClipboard();
            ClipboardMonitor.Start();
        }

        /// <summary>
        /// Initializes a new instance of the DocumentClipboard class.
        /// </summary>
        DocumentClipboard()
        {
            ClipboardMonitor.OnClipboardChange += this.ClipboardMonitor_OnClipboardChange;
        }

        /// <summary>
        /// Format and data are ignored because any clipboard change may alter HasCopyedObjects.
        /// </summary>
        private void ClipboardMonitor_OnClipboardChange(ClipboardFormat format, object data)
        {
            this.OnPropertyChanged(() => this.HasCopyedObjects);
        }

        /// <summary>
        /// Gets the Instance.
        /// </summary>
        public static DocumentClipboard Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a new list on each call, so callers may add or remove entries without touching
        /// the stored copies, though the elements themselves are shared. Returns null when there is
        /// neither a clipboard image nor any stored object.
        /// </summary>
        public List<DocumentElement> GetCopyedObjects()
        {
            try
            {
                //在剪切板中的情况：
                var image = System.Windows.Clipboard.GetImage();
                // A clipboard image is saved to a temp PNG and read back as base64 into a new
                // image element. Any exception is logged, and the method falls through to the
                // stored list.
                if (image != null)
                {
                    String imagePath = this.SaveImage(image);
                    if (!string.IsNullOrWhiteSpace(imagePath))
                    {
                        ImageElement element = new ImageElement()
                        {
                            Base64String = Utils.ImageUtil.ImageToBase64(imagePath)
                        };
                        
                        var list = new List<DocumentElement>()
                        {
                            element
                        };

                       return list;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }

            if (this._copyedObjects != null && this._copyedObjects.Count > 0)
            {
                return new List<DocumentElement>(this._copyedObjects);
            }

            return null;
        }

        /// <summary>
        /// Empties only the stored list; an image still on the system clipboard keeps
        /// HasCopyedObjects true.
        /// </summary>
        public void Clear()
        {
            if (this._copyedObjects != null)
            {
                this._copyedObjects.Clear();
            }

            this.OnPropertyChanged(() => this.HasCopyedObjects);
        }

        public bool HasCopyedObjects
        {
            get
            {
                //是剪贴板里有图片的时候判断为true
                if (System.Windows.Clipboard.ContainsImage())
                {
                    return true;
                }

                return this._copyedObjects != null && this._copyedObjects.Count > 0;
            }
        }

        /// <summary>
        /// Writes to a unique temp path; returns null for a null source or when the save reports
        /// failure.
        /// </summary>
        private string SaveImage(BitmapSource imageSource)
        {
            if (imageSource != null)
            {
                String imagePath = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    Guid.NewGuid().ToString() + ".png");
                if (Utils.ImageUtil.SaveImage(imagePath, imageSource))
                {
                    return imagePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Puts the image on the clipboard as a file drop list naming a PNG in the temp folder, not
        /// as bitmap data.
        /// </summary>
        private void SetImage(System.Drawing.Image bitmap)
        {
            String imagePath = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                Guid.NewGuid().ToString() + ".png");
            bitmap.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);

            System.Windows.Forms.Clipboard.SetFileDropList(
                new System.Collections.Specialized.StringCollection()
                {
                    imagePath
                });
        }

        public void Copy(List<DocumentElement> selectedObjects)
        {
            // Cleared first so that an image from an earlier copy cannot take precedence over this
            // selection when pasting.
            System.Windows.Clipboard.Clear();
            // A lone image element is also exported to the system clipboard; an empty base64
            // string skips only that export, and the element is still stored.
            if (selectedObjects.Count == 1 && selectedObjects[0] is ImageElement)
            {
                ImageElement imageElement = selectedObjects[0] as ImageElement;
                if (!string.IsNullOrWhiteSpace(imageElement.Base64String))
                {
                    using (System.IO.MemoryStream stream = new MemoryStream(Convert.FromBase64String(imageElement.Base64String)) as System.IO.MemoryStream)
                    {
                        stream.Seek(0, System.IO.SeekOrigin.Begin);
                        using (System.Drawing.Image bitmap = System.Drawing.Image.FromStream(stream))
                        {
                            SetImage(bitmap);
                        }
                    }
                }

                var element = Utils.XmlUtil.Copy(imageElement) as DocumentElement;
                this._copyedObjects = new List<DocumentElement>();
                this._copyedObjects.Add(element);
            }
            else
            {
                // Each selected element, duplicates included, becomes its own deep copy in a new
                // list that replaces the previous one.
                this._copyedObjects = new List<DocumentElement>();

                foreach (var item in selectedObjects)
                {
                    var element = Utils.XmlUtil.Copy(item) as DocumentElement;
                    this._copyedObjects.Add(element);
                }
            }

            this.OnPropertyChanged(() => this.HasCopyedObjects);
        }
    }
}
