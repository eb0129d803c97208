/*
 * Banner record whose poster_id doubles as the cloud GUID through GetGuid and SetGuid.
 * poster_pc_image sits beside the general poster_image.
 */
using System;
using Norlenex.Templates.Cloud;

namespace Norlenex.WebApi.Model
{
    public class Banner : ICloudData, IAgeingData, IGuidData
    {
        public string poster_id { get; set; }
        public string poster_title { get; set; }
        public string poster_image { get; set; }
        public string poster_content { get; set; }
        public string poster_url { get; set; }
        /// <summary>
        /// pc端的图片
        /// </summary>
        public string poster_pc_image { get; set; }

        public string GetGuid()
        {
            return poster_id;
        }

        public void SetGuid(string guid)
        {
            poster_id = guid;
        }

        /// <summary>
        /// Returns the current clock time rather than any stored value, so each call reports a
        /// newer timestamp.
        /// </summary>
        public DateTime? GetLastUpdateTime()
        {
            return DateTime.Now;
        }
    }
}
