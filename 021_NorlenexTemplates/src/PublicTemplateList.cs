/*
 * Keeps a local cache of public templates for one language, downloaded page by page from the cloud
 * and never uploaded or deleted there. A template listed under several classifications gets one
 * SimpleTemplateInfo per classification id. All of these share the template's Guid and therefore
 * one data file. Refresh pages through GetPageList, adds or updates infos, and then drops local
 * entries the cloud no longer lists. Language is part of both the request and the list file name.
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
using System.Threading;
using Utils;

namespace Norlenex.Templates
{
    public class PublicTemplateList : DataList<Mobile.Template, SimpleTemplateInfo>
    {
        /// <summary>
        /// Uses "Template" as the data type; the owner is always the public owner.
        /// </summary>
        public PublicTemplateList(string language)
            : this("Template", language)
        {
        }

        public PublicTemplateList(string dataType, string language)
            : base(dataType, DataOwner.Public)
        {
            // Language is set before Initialize, so any override called during initialization
            // already sees it.
            this.Language = language;
            Initialize();
        }

        public string Language { get; private set; }

        /// <summary>
        /// 创建数据信息
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override List<SimpleTemplateInfo> CreateDataInfos(Mobile.Template item)
        {
            var infos = new List<SimpleTemplateInfo>();
            // All infos made below share this Guid, either the cloud id or one fresh random value.
            var guid = item.GetGuid();
            if (string.IsNullOrWhiteSpace(guid))
            {
                guid = System.Guid.NewGuid().ToString();
            }

            // Each comma part becomes its own info: "3,7" gives two infos with TemplateType 3 and
            // 7. Any part that is not an integer makes int.Parse throw.
            var types = item.tClassificationId.Split(',');
            foreach (var type in types)
            {
                var info = new SimpleTemplateInfo()
                {
                    BackgroundImage = item.tBackgroundImage,
                    PreviewImage = item.tPreviewImage,
                    Name = item.tName,
                    Guid = guid,
                    Width = item.tWidth,
                    Height = item.tHeight,
                    TemplateType = int.Parse(type),
                    PrinterSeries = item.series
                };

                // For tube series each info's width is the first paragraph length instead of
                // tWidth.
                if (TemplateApi.IsTubeSeries(item.series))
                {
                    if (item.templateTubeParagraph != null && item.templateTubeParagraph.Count > 0)
                    {
                        info.Width = item.templateTubeParagraph.First().paragraphLength;
                    }
                }

                infos.Add(info);
            }

            return infos;
        }
        
        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool Upload(Mobile.Template item)
        {
            // Public templates are never sent to the cloud, so every upload reports false.
            return false;
        }

        public override void Refresh()
        {
		    try
            {
                // A refresh already running makes this call return at once.
                if (_isRefreshing)
                {
                    return;
                }

                _isRefreshing = true;

                var waitTime = 0;
                // Waits in 100 ms steps while an update runs, and gives up with the flag cleared
                // once more than 30000 ms have passed.
                while (_isUpdating)
                {
                    Thread.Sleep(100);
                    waitTime += 100;
                    if (waitTime > 30000)
                    {
                        //等了30秒,强制退出
                        _isRefreshing = false;
                        return;
                    }
                }

                try
                {
                    
                    var startTime = System.DateTime.Now;

                    int pageIndex = 0;
                    // A page size below 1 is raised to 1 so each request asks for at least one
                    // item.
                    int pageSize = base.PageSize;
                    if (pageSize < 1)
                    {
                        pageSize = 1;
                    }
                    int total = 0;
                    int totalDownload = 0;
                    Dictionary<string, SimpleTemplateInfo> dict = new Dictionary<string, SimpleTemplateInfo>();

                    do
                    {
                        var response = GetPageList(pageIndex, pageSize);
                        // A failed page ends the refresh with no cleanup and no save.
                        if (!response.IsSuccess)
                        {
                            _isRefreshing = false;
                            return;
                        }

                        // An empty page ends paging even if Total reports more.
                        if (response.Data == null || response.Data.Count <= 0)
                        {
                            break;
                        }
                        total = response.Total;

                        // start is the position of the page's first item: with page size 20, page
                        // index 2 starts at 40.
                        int start = pageIndex * pageSize;

                        pageIndex += 1;
                        totalDownload += response.Data.Count;

                        foreach (var item in response.Data)
                        {
                            // Series "40" is kept only when tClientType is 2; skipped items still
                            // count toward totalDownload.
                            if (item.series == "40" && item.tClientType != 2)
                            {
                                continue;
                            }

                            var info = this.TryGetInfo(item);
                            //info不存在则添加
                            if (info == null)
                            {
                                // A template with several classification ids yields several infos,
                                // which get consecutive indexes; start still moves by one per
                                // cloud item.
                                var i = start;
                                var infos = this.GetDataInfo(item);
                                foreach (var info1 in infos)
                                {
                                    info1.Index = i;
                                    this.SaveLocalData(item, info1);
                                    dict[info1.Guid] = info1;
                                    info1.IsChanged = false;
                                    this.AddInfo(info1, true);
                                    i += 1;
                                }
                                start += 1;
                                continue;
                            }

                            //info存在，判断是否有更新
                            info.Index = start;
                            // dict records each Guid seen in the cloud; the cleanup below removes
                            // entries missing from it.
                            dict[info.Guid] = info;
                            var ltime = item.GetLastUpdateTime();
                            if (ltime != null)
                            {
                                // Changed cloud content replaces the local file and sets the
                                // info's time from the cloud.
                                if (this.IsCloudDataChanged(item, info))
                                {
                                    info.LastUpdateTime = ltime.Value;
                                    info.IsChanged = false;
                                    SaveLocalData(item, info);
                                }
                                else
                                {
                                    // Same content but a newer local time marks the info as
                                    // changed.
                                    if (ltime.Value < info.LastUpdateTime)
                                    {
                                        info.IsChanged = true;
                                    }
                                    else
                                    {
                                        info.IsChanged = false;
                                    }
                                }
                            }
                            else
                            {
                                // With no cloud time, the cloud copy is saved and stamped now.
                                info.LastUpdateTime = System.DateTime.Now;
                                info.IsChanged = false;
                                SaveLocalData(item, info);
                            }

                            // Cloud fields such as names, images and size are copied into the info
                            // even when nothing changed.
                            UpdateInfo(item, info);

                            info.Index = start;
                            start += 1;
                        }
                    }
                    while (totalDownload < total);
				
				    //删除本地不存在云端的数据
                    var list = this.Infos.ToList();
                    foreach (var info in list)
                    {
                        // Entries not seen by Guid are checked again by CloudGuid before any
                        // removal.
                        if (!dict.ContainsKey(info.Guid))
                        {
                            if (string.IsNullOrEmpty(info.CloudGuid) || !dict.ContainsKey(info.CloudGuid))
                            {
                                //本地数据不在云端,检查本地是否有模板数据未同步到服务器,如果有模板数据则同步; 否则,如果本地比较旧则删除它
                                var data = ReadLocalData(info);
                                // Data that is missing or carries a cloud id is removed only if
                                // stamped before this refresh started.
                                if (data == null || !string.IsNullOrWhiteSpace(data.GetGuid()))
                                {
                                    //本地数据有云id,证明数据已经同步
                                    if (info.LastUpdateTime < startTime)
                                    {
                                        this.RemoveInfo(info);
                                    }                                
                                    continue;
                                }
                                else
                                {
                                    //本地数据没有云guid,执行同步
                                    Add(data, info);
                                }
                            }
                        }

                        //本地数据有更新,修改云端数据
                        if (info.IsChanged)
                        {
                            // Entries flagged as changed are passed to Update with their local
                            // data.
                            var data = ReadLocalData(info);
                            Update(data, info);
                        }
                    }
                    // One save at the end stores the indexes, flags and removals together.
                    SaveInfoList();
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex);
                }

                _isRefreshing = false;
            }
            catch (Exception ex)
            {
                LogUtil.Log(ex);
            }
		    
        }

        /// <summary>
        /// 更新基本数据信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="localInfo"></param>
        protected override void UpdateInfo(Mobile.Template data, SimpleTemplateInfo localInfo)
        {
            // Each comma part must parse as an integer. A TemplateType already listed is kept;
            // otherwise it becomes the first listed id.
            var types = data.tClassificationId.Split(',');
            foreach (var type in types)
            {
                // Every pass writes the same values into the other fields; only the first pass can
                // change TemplateType.
                base.UpdateInfo(data, localInfo);
                localInfo.PrinterSeries = data.series;
                localInfo.Name = data.tName;
                localInfo.BackgroundImage = data.tBackgroundImage;
                localInfo.PreviewImage = data.tPreviewImage;
                localInfo.Width = data.tWidth;
                localInfo.Height = data.tHeight;
                // With an info of type 7 and id "3,7", the type stays 7; with id "3,5", it becomes
                // 3.
                if (!types.Any(t => int.Parse(t) == localInfo.TemplateType))
                {
                    localInfo.TemplateType = int.Parse(type);
                }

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
            // With no info, one is built only to supply the Guid for the file name; it is not
            // added to the list here.
            if (info == null)
            {
                info = CreateDataInfo(item);
            }
            else
            {
                UpdateInfo(item, info);
            }
            
            // All infos of one template share its Guid, so saving any of them writes the same
            // file.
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
            // Page index 0 becomes page number 1 for the API.
            var pageNumber = pageIndex + 1;
            var response = TemplateApi.GetPublicTemplateList(Language, pageNumber, pageSize);
            var result = new Response<List<Mobile.Template>>()
            {
                Code = response.Code,
                Desc = response.Desc,
                Total = response.Total
            };
            // Data is converted whenever the response carries data, regardless of IsSuccess.
            if (response != null && response.Data != null)
            {
                var templates = new List<Mobile.Template>();
                foreach (var item in response.Data)
                {
                    var t = TemplateConvert.ToTemplate(item);
                    templates.Add(t);
                }
                result.Data = templates;
                return result;
            }
            return result;
        }

        protected override string GetInfoListFilePath()
        {
            // With Language "en" and the default data type, the list file is TemplateList.en.json
            // in the public owner folder of the documents data directory.
            return Path.Combine(EnvironmentUtil.GetDocDataDir(true), this.Owner, this.DataType + "List." + Language + ".json");
        }
    }
}
