/*
 * Describes a stored label template: page size and offsets, print settings, paper and tail
 * geometry, RFID and Excel data sources, and its elements as JSON text in tContents. It implements
 * the cloud, ageing and GUID interfaces. GetGuid and SetGuid map to id, and the last-update time
 * comes from updateTime or createTime. TemplateUpgrade compares Version against the constants
 * here, rewrites tContents, and then stamps CurrentVersion.
 */
using Newtonsoft.Json;
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using Utils;

namespace Norlenex.Templates.Mobile
{
    public class Template : ICloudData, IAgeingData, IGuidData
    {
        /// <summary>
        /// TemplateUpgrade.Upgrade writes this into Version once the element list has been
        /// rewritten. It equals VersionHistory310.
        /// </summary>
        public static readonly string CurrentVersion = "3.1.0";

        /// <summary>
        /// 2.0系列兼容点分版本号
        /// </summary>
        public const String VersionHistory200Series = "2.0";

        public const string VersionHistory302 = "3.0.2";

        public const string VersionHistory310 = "3.1.0";

        /// <summary>
        /// Three string properties start empty instead of null, so a fresh template never holds
        /// null in them.
        /// </summary>
        public Template()
        {
            this.adaptationModel = string.Empty;
            this.tTemplateIdentification = string.Empty;
            this.series = string.Empty;
        }

        /// <summary>
        /// This is a public field, not a property, and Json.NET still serializes public fields by
        /// default.
        /// </summary>
        public String distinguish;

        public string id { get; set; }

        /// <summary>
        /// Holds the element list as JSON text. TemplateUpgrade parses it as a list of key/value
        /// dictionaries and writes it back.
        /// </summary>
        public string tContents { get; set; }

        public string tName { get; set; }

        public string tBackgroundImage { get; set; }

        public string tBackgroundImageBase64 { get; set; }

        public double tWidth { get; set; }

        public double tHeight { get; set; }

        public double tOffsetX { get; set; }

        public double tOffsetY { get; set; }

        public string tPreviewImage { get; set; }

        public int tPrintDirection { get; set; }

        public int tPrintConcentration { get; set; }

        public int tPrintSpeed { get; set; }

        public int tPaperType { get; set; }

        public string tGapLength { get; set; }

        public string tClassificationId { get; set; }

        public int tClientType { get; set; }

        public int tDownloadNum { get; set; }

        public int paperDirection { get; set; }

        public int tailDirection { get; set; }

        public double tailLength { get; set; }

        public int proportion { get; set; }

        public string adaptationModel { get; set; }

        public string arrayModel { get; set; }

        public int cableLabel { get; set; }

        public string specificationType { get; set; }

        public string tTemplateIdentification { get; set; }

        public string tExcelContent { get; set; }

        public int tExcelState { get; set; }

        public string tExcelName { get; set; }

        public String wdfcab { get; set; }

        public string ExtentInfo { get; set; }

        public int mirrorLabelType { get; set; }

        public int rfidMode { get; set; }

        public int rfidDataMode { get; set; }

        public int rfidDataStep { get; set; }

        public String rfidContent { get; set; }

        public int rfidDataSourceColIndex { get; set; }

        public String rfidDataSourceColName { get; set; }

        public string series { get; set; }

        public int fixedLength { get; set; }

        public string updateTime { get; set; }

        public int alignment { get; set; }

        public int blankArea { get; set; }

        public int orderNum { get; set; }

        public string tLanguageId { get; set; }

        public string createTime { get; set; }

        public int tAutoIncreaseCount { get; set; }

        /// <summary>
        /// Tries updateTime first, then createTime, using DateTime.TryParse with the current
        /// culture. Blank or unparsable values fall through, and null means neither one parsed.
        /// </summary>
        public DateTime? GetLastUpdateTime()
        {
            DateTime lastUpdateTime;
            if (!string.IsNullOrWhiteSpace(this.updateTime))
            {
                if (DateTime.TryParse(this.updateTime, out lastUpdateTime))
                {
                    return lastUpdateTime;
                }
            }
            if (!string.IsNullOrWhiteSpace(this.createTime))
            {
                if (DateTime.TryParse(this.createTime, out lastUpdateTime))
                {
                    return lastUpdateTime;
                }
            }
            return null;
        }

        /// <summary>
        /// The cloud GUID is just id, so SetGuid overwrites the template id.
        /// </summary>
        public string GetGuid()
        {
            return id;
        }

        public void SetGuid(string guid)
        {
            id = guid;
        }

        public string LocalGuid { get; set; }

        /// <summary>
        /// Local path only; JsonIgnore keeps it out of the serialized JSON.
        /// </summary>
        [JsonIgnore]
        public string FilePath { get; set; }

        /// <summary>
        /// Dotted version string. In DotVersionCompare a blank value counts as older than any
        /// non-blank version.
        /// </summary>
        public String Version { get; set; }

        public int isCreateQrcode { get; set; }
        public string tenant { get; set; }
        public int companyType { get; set; }
        /// <summary>
        /// Null unless set; the constructor does not create this list.
        /// </summary>
        public List<ParagraphInfo> templateTubeParagraph { get; set; }
        public string consumablesSpecId { get; set; }
        public int repeatNum { get; set; }
        public int? fullParagraphLength { get; set; }
        public int? fullParagraphBlankArea { get; set; }
        public double upLowBlankArea { get; set; }
        public string templateVersion { get; set; }
    }

}
