/*
 * Border classification node. Its id serves as the cloud GUID through GetGuid and SetGuid, and
 * parentId links it to a parent node. It carries a sort value and string timestamps, and it holds
 * its BorderInfo items in frameList.
 */
using System;
using System.Collections.Generic;
using Norlenex.Templates.Cloud;

namespace Norlenex.WebApi.Model
{
    public class BorderClassification : ICloudData, IAgeingData, IGuidData
    {
        public string id { get; set; }

        public string GetGuid()
        {
            return id;
        }

        public void SetGuid(string id)
        {
            this.id = id;
        }

        public string classificationName
        {
            get;
            set;
        }
        public string parentId
        {
            get;
            set;
        }
        public int sort
        {
            get;
            set;
        }
        public string createTime
        {
            get;
            set;
        }

        public string updateTime
        {
            get;
            set;
        }

        public List<BorderInfo> frameList { get; set; }

        /// <summary>The size of the classification's icon outline (RootClassificationToGeometry).</summary>
        public double Width { get; set; }
        public double Height { get; set; }


        /// <summary>
        /// Reports the current clock time on every call; the createTime and updateTime strings are
        /// not consulted.
        /// </summary>
        public DateTime? GetLastUpdateTime()
        {
            return DateTime.Now;
        }
    }
}
