/*
 * Serves the logo classification list for one language as read-only public data. LogoApi supplies
 * the rows, and cloud deletion and upload both throw. The cache file name carries the language.
 */
using System.Collections.Generic;
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Norlenex.WebApi.Model;
using Norlenex.WebApi;
using System.IO;
using Utils;

namespace Norlenex.Templates
{
    public class LogoClassificationList : DataList<Classification>
    {
        public LogoClassificationList(string language)
            : base("LogoClassification", DataOwner.Public)
        {
            this.Language = language;
            this.Initialize();
        }

        public string Language { get; protected set; }

        public override void DeleteCloudData(DataInfo<Classification> info)
        {
            throw new System.NotSupportedException();
        }

        protected override bool Upload(Classification item)
        {
            throw new System.NotSupportedException();
        }

        protected override Response<List<Classification>> GetPageList(int pageIndex, int pageSize)
        {
            var response = new Response<List<Classification>>();
            // Only the language goes to the API; pageIndex and pageSize are not used. When rows
            // come back, Total is reset to their count.
            var result = LogoApi.GetLogoClassificationList(Language);
            response.Code = result.Code;
            response.Desc = result.Desc;
            response.Total = result.Total;
            response.Data = result.Data;
            if (result.Data != null)
                response.Total = result.Data.Count;
            return response;
        }

        protected override string GetInfoListFilePath()
        {
            // The language is part of the file name, so each language has its own cached list file
            // under the owner folder.
            return Path.Combine(EnvironmentUtil.GetDocDataDir(),
                 this.Owner, this.DataType + "List." + Language + ".json");
        }
    }
}
