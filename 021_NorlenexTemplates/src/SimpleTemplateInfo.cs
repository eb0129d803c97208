/*
 * A lightweight list entry for a template that holds the name, images, size, printer series, file
 * path, client type and template type shown in template lists. SyncImage downloads the preview and
 * background images into the local cache for a given owner.
 */
using Newtonsoft.Json;
using Norlenex.WebApi.Model;

namespace Norlenex.Templates
{
    public class SimpleTemplateInfo : norlenex.Util.DataInfo
    {
        public string Name { get; set; }

        public string PreviewImage { get; set; }

        public string BackgroundImage { get; set; }

        /// <summary>
        /// For tube series, the template lists store the first paragraph length here instead of the
        /// template width.
        /// </summary>
        public double Width { get; set; }

        public string PrinterSeries { get; set; }

        public double Height { get; set; }

        public string FilePath { get; set; }

        public ClientType? ClientType { get; set; }

        public int TemplateType { get; set; }

        /// <summary>
        /// 缓存用户下的图片到本地
        /// </summary>
        /// <param name="ownerID"></param>
        public void SyncImage(string ownerID)
        {
            if (!string.IsNullOrWhiteSpace(this.PreviewImage))
            {
                CacheImage(this.PreviewImage, ownerID);
            }

            if (!string.IsNullOrWhiteSpace(this.BackgroundImage))
            {
                CacheImage(this.BackgroundImage, ownerID);
            }
        }

        private void CacheImage(string url, string ownerID)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            // The image is looked up by its URL under the given owner and downloaded; the result
            // of the download is not checked.
            var img = new CloudImage(url, ownerID);
            img.Download();
        }
    }
}
