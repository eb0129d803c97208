/*
 * Lists the public template classifications for one language. It fetches them all in one API call
 * and caches them in a JSON file named per language. Deleting and uploading throw
 * NotImplementedException.
 */
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace Norlenex.Templates
{
    /// <summary>
    /// 模板分类列表
    /// </summary>
    public class TemplateClassificationList : DataList<Classification>
    {
        public string Language { get; protected set; }

        /// <summary>
        /// Language is assigned before Initialize, so it is already set whenever GetPageList or
        /// GetInfoListFilePath read it.
        /// </summary>
        public TemplateClassificationList(string language) : base("TemplateClassification", DataOwner.Public)
        {
            Language = language;
            Initialize();
        }

        public override void DeleteCloudData(DataInfo<Classification> info)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores pageIndex and pageSize and fetches the whole list. Total becomes the count of
        /// returned items, e.g. 7 classifications give Total 7.
        /// </summary>
        protected override Response<List<Classification>> GetPageList(int pageIndex, int pageSize)
        {
            var result = new Response<List<Classification>>();
            var response = TemplateApi.GetTemplateClassificationList(Language);

            result.Code = response.Code;
            result.Desc = response.Desc;
            result.Total = response.Total;
            result.Data = response.Data;
            if (response.Data != null)
            {
                result.Total = response.Data.Count;
            }
            return result;
        }

        protected override bool Upload(Classification item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// For example, language en gives TemplateClassificationList.en.json under the owner
        /// folder.
        /// </summary>
        protected override string GetInfoListFilePath()
        {
            return Path.Combine(EnvironmentUtil.GetDocDataDir(true), Owner, DataType + "List." + Language + ".json");
        }
    }
}
