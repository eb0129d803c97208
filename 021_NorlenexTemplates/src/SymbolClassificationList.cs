/*
 * Serves a read-only, per-language list of symbol classifications owned publicly. Items are
 * fetched page by page from SymbolApi, and a JSON file named after the language is used. Deleting
 * and uploading throw NotSupportedException.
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
    public class SymbolClassificationList : DataList<SymbolClassification>
    {

        public SymbolClassificationList(string language)
            : base("SymbolClassification", DataOwner.Public)
        { 
            // Set before Initialize because the fetch and the file path below both read it.
            this.Language = language;
            Initialize();
        }

        public string Language { get; protected set; }

        public override void DeleteCloudData(DataInfo<SymbolClassification> info)
        {
            throw new NotSupportedException();
        }

        protected override Response<List<SymbolClassification>> GetPageList(int pageIndex, int pageSize)
        {
            // A fresh response receives the server's Code, Desc, Total and Data.
            Response<List<SymbolClassification>> response = new Response<List<SymbolClassification>>();
            // pageIndex is zero-based, but the API is called with one-based pages, so index 0 asks
            // for page 1.
            var serverResponse = SymbolApi.GetSymbolClassificationList(Language, pageIndex + 1, pageSize);
            response.Code = serverResponse.Code;
            response.Desc = serverResponse.Desc;
            response.Total = serverResponse.Total;
            response.Data = serverResponse.Data;

            if (serverResponse.Data != null)
            {
                // The server's Total is replaced by this page's item count, e.g. a page of 20
                // gives Total 20. The server's value survives only when Data is null.
                response.Total = serverResponse.Data.Count;
            }
            return response;
        }

        protected override string GetInfoListFilePath()
        {
            // The language sits in the file name, e.g. List.en.json, which keeps each language's
            // data apart.
            return Path.Combine(EnvironmentUtil.GetDocDataDir(true), Owner, DataType + "List." + Language + ".json");
        }

        protected override bool Upload(SymbolClassification item)
        {
            throw new NotSupportedException();
        }
    }
}
