/*
 * Keeps a local cache of industry templates for one language under the public owner, filled page
 * by page from the template web service and never written back to the cloud. GetPageList fetches
 * and converts each page. CreateDataInfo and UpdateInfo turn each downloaded template into a
 * SimpleTemplateInfo, and SaveLocalData stores the template JSON in a file named by that info's
 * Guid. The language is part of both the web request and the list file name, so each language
 * keeps its own cached list.
 */
using Newtonsoft.Json;
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils;

namespace Norlenex.Templates
{
    /// <summary>
    /// 行业模板库
    /// </summary>
    public class IndustryTemplateList : DataList<Mobile.Template, SimpleTemplateInfo>
    {
        /// <summary>
        /// Uses "IndustryTemplate" as the data type, which also begins the list file name.
        /// </summary>
        public IndustryTemplateList(string language)
            : this("IndustryTemplate", language)
        {
        }

        public IndustryTemplateList(string dataType, string language)
            : base(dataType, DataOwner.Public)
        {
            // Language is set before Initialize runs, so any override called during
            // initialization, such as GetInfoListFilePath, already sees it.
            this.Language = language;
            Initialize();
        }

        public string Language { get; private set; }

        /// <summary>
        /// 创建数据信息
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override SimpleTemplateInfo CreateDataInfo(Mobile.Template item)
        {
            // A template without a cloud id gets a fresh random Guid, so its info and data file
            // still have a unique key.
            var guid = item.GetGuid();
            if (string.IsNullOrWhiteSpace(guid))
            {
                guid = System.Guid.NewGuid().ToString();
            }
            // TemplateType comes from the last comma part of the classification id: "2,15" gives
            // 15. An empty or non-numeric last part makes int.Parse throw.
            var result = new SimpleTemplateInfo()
            {
                BackgroundImage = item.tBackgroundImage,
                PreviewImage = item.tPreviewImage,
                Name = item.tName,
                Guid = guid,
                Width = item.tWidth,
                Height = item.tHeight,
                TemplateType = int.Parse(item.tClassificationId.Split(',').Last()),
                PrinterSeries = item.series
            };
            // For tube series the stored width is the first paragraph length instead of tWidth;
            // with no paragraphs, tWidth stays.
            if (TemplateApi.IsTubeSeries(item.series))
            {
                if (item.templateTubeParagraph != null && item.templateTubeParagraph.Count > 0)
                {
                    result.Width = item.templateTubeParagraph.First().paragraphLength;
                }
            }

            return result;
        }

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool Upload(Mobile.Template item)
        {
            // Industry templates are never sent to the cloud, so every upload reports false.
            return false;
        }

        /// <summary>
        /// 更新基本数据信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="localInfo"></param>
        protected override void UpdateInfo(Mobile.Template data, SimpleTemplateInfo localInfo)
        {
            // Each pass rewrites the same fields, so after the loop TemplateType holds the last
            // comma part, as in CreateDataInfo: an id of "4,9" ends at 9.
            var types = data.tClassificationId.Split(',');
            foreach (var type in types)
            {
                base.UpdateInfo(data, localInfo);
                localInfo.PrinterSeries = data.series;
                localInfo.Name = data.tName;
                localInfo.BackgroundImage = data.tBackgroundImage;
                localInfo.PreviewImage = data.tPreviewImage;
                localInfo.Width = data.tWidth;
                localInfo.Height = data.tHeight;
                localInfo.TemplateType = int.Parse(type);

                if (TemplateApi.IsTubeSeries(data.series))
                {
                    if (data.templateTubeParagraph != null && data.templateTubeParagraph.Count > 0)
                    {
                        localInfo.Width = data.templateTubeParagraph.First().paragraphLength;
                    }
                }
            }
            
        }

        /// <summary>
        /// 删除云数据
        /// </summary>
        /// <param name="info"></param>
        public override void DeleteCloudData(SimpleTemplateInfo info)
        {
            
        }

        /// <summary>
        /// 保存本地数据
        /// </summary>
        /// <param name="item"></param>
        /// <param name="info"></param>
        public override void SaveLocalData(Mobile.Template item, SimpleTemplateInfo info)
        {
            // With no info, one is built only to supply a Guid for the file name; it is not added
            // to the list here.
            if (info == null)
            {
                info = CreateDataInfo(item);
            }
            else
            {
                UpdateInfo(item, info);
            }
            
            // The data file is keyed by the info's Guid, so saving again for the same template
            // overwrites the same file.
            string dataFilePath = GetDataFilePath(this.Owner, this.DataType, info.Guid);

            JsonUtil.Save(dataFilePath, item);
        }

        /// <summary>
        /// 获取分页数据列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        protected override Response<List<Mobile.Template>> GetPageList(int pageIndex, int pageSize)
        {
            // Paging here counts from 0, while the API takes page numbers from 1, so page index 0
            // requests page 1.
            var pageNumber = pageIndex + 1;
            var response = TemplateApi.GetIndustryTemplateList(Language, pageNumber, pageSize);
            var result = new Response<List<Mobile.Template>>()
            {
                Code = response.Code,
                Desc = response.Desc,
                Total = response.Total
            };
            // Templates are converted and filled in only on success; otherwise the caller gets the
            // code, description and total with no data.
            if (response != null && response.IsSuccess && response.Data != null)
            {
                var templates = new List<Mobile.Template>();
                foreach (var item in response.Data)
                {
                    var t = TemplateConvert.ToTemplate(item);
                    templates.Add(t);
                }
                result.Data = templates;
            }
            return result;
        }

        protected override string GetInfoListFilePath()
        {
            // With Language "en" and the default data type, the list file is
            // IndustryTemplateList.en.json in the owner folder of the documents data directory.
            return Path.Combine(EnvironmentUtil.GetDocDataDir(true), this.Owner, this.DataType + "List." + Language + ".json");
        }
    }
}
