/*
 * Serves the border classification list for one language as read-only data. Pages come from
 * BorderApi, and cloud deletion and upload both throw. The cached list file is named per language,
 * so each language keeps its own copy.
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
    public class BorderClassificationList : DataList<BorderClassification>
    {
        public BorderClassificationList(string language)
            : base("BorderClassification", DataOwner.Public)
        {
            // Assigned before Initialize, so the language is already set for the per-language file
            // path and the page requests below.
            this.Language = language;
            this.Initialize();
        }

        public string Language { get; protected set; }

        public override void DeleteCloudData(DataInfo<BorderClassification> info)
        {
            throw new System.NotSupportedException();
        }

        protected override bool Upload(BorderClassification item)
        {
            throw new System.NotSupportedException();
        }

        protected override Response<List<BorderClassification>> GetPageList(int pageIndex, int pageSize)
        {
            var response = new Response<List<BorderClassification>>();
            // The API counts pages from 1, so the zero-based pageIndex is shifted by one. When
            // rows come back, Total is replaced by their count: 20 rows gives Total 20, whatever
            // the server reported.
            var result = BorderApi.GetBorderClassificationList(Language, pageSize, pageIndex + 1);
            response.Code = result.Code;
            response.Desc = result.Desc;
            response.Total = result.Total;
            response.Data = result.Data;
            if(result.Data!=null)
                response.Total = result.Data.Count;
            return response;
        }

        protected override string GetInfoListFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetDocDataDir(),
                this.Owner, this.DataType + "List." + Language + ".json");
        }
    }
}
