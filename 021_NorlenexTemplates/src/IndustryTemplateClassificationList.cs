/*
 * Serves a read-only, per-language list of industry template classifications owned publicly. Items
 * come from TemplateApi, and a JSON file named after the language is used. Deleting and uploading
 * throw NotSupportedException.
 */
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using System.IO;
using Utils;

namespace Norlenex.Templates
{
    public class IndustryTemplateClassificationList : DataList<Classification>
    {

        public IndustryTemplateClassificationList(string language)
            : base("IndustryIndustryTemplateClassification", DataOwner.Public)
        {
            // Assigned before Initialize because GetPageList and GetInfoListFilePath both read
            // Language.
            this.Language = language;
            Initialize();
        }

        public string Language { get; protected set; }

        public override void DeleteCloudData(DataInfo<Classification> info)
        {
            throw new NotSupportedException();
        }

        protected override Response<List<Classification>> GetPageList(int pageIndex, int pageSize)
        {
            // pageIndex and pageSize are ignored, since the API takes only the language, so every
            // call returns the full list.
            Response<List<Classification>> response = TemplateApi.GetIndustryTemplateClassificationList(Language);

            if (response != null && response.Data != null)
            {
                // Total becomes the received count, e.g. 12 items give Total 12.
                response.Total = response.Data.Count;
            }
            return response;
        }

        protected override bool Upload(Classification item)
        {
            throw new NotSupportedException();
        }

        protected override string GetInfoListFilePath()
        {
            // With Language "en" the name ends in List.en.json, so each language has its own file.
            return Path.Combine(EnvironmentUtil.GetDocDataDir(true), Owner, DataType + "List." + Language + ".json");
        }
    }
}
