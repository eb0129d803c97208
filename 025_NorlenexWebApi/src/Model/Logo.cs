/*
 * Logo record whose logo_id serves as the cloud GUID via GetGuid and SetGuid. It is tied to a
 * classification id and an integer client type.
 */
using Norlenex.Templates.Cloud;
using System;

namespace Norlenex.WebApi.Model
{
    public class Logo : ICloudData, IAgeingData, IGuidData
    {

        public string logo_name { get; set; }

        public string logo_id { get; set; }

        public string logo_image { get; set; }

        public string classification_id { get; set; }

        public int client_type { get; set; }

        public string GetGuid()
        {
            return logo_id;
        }

        public void SetGuid(string id)
        {
            logo_id = id;
        }

        /// <summary>
        /// Always reports no update time, unlike Banner, which reports the current time.
        /// </summary>
        public DateTime? GetLastUpdateTime()
        {
            return null;
        }
    }
}
