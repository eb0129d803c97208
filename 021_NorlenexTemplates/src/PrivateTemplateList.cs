/*
 * Keeps one owner's private templates in a local cache and syncs them both ways with the cloud
 * template service. The constructor first copies the default owner's list and data files from the
 * old application data folder, then initializes the list. Refresh first moves templates saved
 * under the default owner into a non-default owner. It then downloads every cloud page and matches
 * each template to a local info through TryGetInfo. Finally it removes, uploads or updates the
 * local entries that the cloud lacks or that changed locally. Upload sends the images and the
 * template data, using the caller's quota check and storage refresh delegates.
 */
using Newtonsoft.Json;
using Norlenex.Templates.Cloud;
using norlenex.Util;
using norlenex.util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils;

namespace Norlenex.Templates
{
    public class PrivateTemplateList : DataList<Mobile.Template, SimpleTemplateInfo>
    {
        /// <summary>
        /// Upgrade runs before Initialize so the copied list and data files are already in place
        /// when the list is set up.
        /// </summary>
        public PrivateTemplateList(string ownerID,  Func<bool> canUploadTemplate, Action refreshUserCloudStorageAsync) 
            : base("Template", ownerID)
        {
            _dCanUploadTemplate = canUploadTemplate;
            _dRefreshUserCloudStorageAsync = refreshUserCloudStorageAsync;
            Upgrade();
            Initialize();
        }

        /// <summary>
        /// Static, so instances for different owners never run the one-time migration at the same
        /// moment.
        /// </summary>
        private static readonly object _upgradeLock = new object();

        /// <summary>
        /// Optional check made before a new template is added to the cloud; if it returns false,
        /// the upload stops and reports false.
        /// </summary>
        private Func<bool> _dCanUploadTemplate;

        /// <summary>
        /// Optional callback run after each attempt to add a template to the cloud; its exceptions
        /// are logged and do not change the upload result.
        /// </summary>
        private Action _dRefreshUserCloudStorageAsync;

        /// <summary>
        /// Optional builder that returns a preview image path for a template that has none; Upload
        /// calls it before sending images.
        /// </summary>
        public Func<Mobile.Template, string> BuildPreviewImage;

        /// <summary>
        /// 升级
        /// </summary>
        protected void Upgrade()
        {
            lock (_upgradeLock)
            {
                try
                {
                    //检查并兼容旧数据
                    //1 检查是否有旧列表，只有有旧列表时才要兼容 --2.3版本
                    string ownerID = DataOwner.Default;
                    // The migration always concerns the default owner, whatever owner this list
                    // has. If a list already exists in the documents data folder, the migration
                    // counts as done and nothing is copied.
                    string curInfoPath = CombineInfoListFilePath(EnvironmentUtil.GetDocDataDir(true), ownerID, DataType);
                    if (File.Exists(curInfoPath))
                    {
                        return ;
                    }

                    //获取原列表
                    var oldInfoPath = CombineInfoListFilePath(EnvironmentUtil.GetAppDataDir(false), ownerID, DataType);
                    // With no old list in the application data folder there is nothing to migrate.
                    if (!File.Exists(oldInfoPath))
                    {
                        return ;
                    }

                    //加载原列表
                    var items = JsonUtil.Read<List<SimpleTemplateInfo>>(oldInfoPath);
                    // An old list that cannot be read ends the migration before any file is
                    // copied.
                    if (items == null)
                    {
                        return ;
                    }

                    //复制列表
                    FileUtil.CopyFile(oldInfoPath, curInfoPath,false, true);

                    //复制具体数据
                    foreach(var item in items)
                    {
                        // A data file is copied only when the old one exists and no new one
                        // exists, so data already in the new folder is not replaced.
                        var oldDataPath = GetOldDataFilePath(ownerID, DataType, item.Guid);
                        var curDataPath = GetDataFilePath(ownerID, DataType, item.Guid);
                        if (File.Exists(oldDataPath) && !File.Exists(curDataPath))
                        {
                            FileUtil.CopyFile(oldDataPath, curDataPath, false, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is only logged; files copied so far stay, and construction goes
                    // on to Initialize.
                    LogUtil.Log(ex);
                }
            }         
        }

        /// <summary>
        /// 创建数据信息
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override SimpleTemplateInfo CreateDataInfo(Mobile.Template item)
        {
            var guid = item.GetGuid();
            if (string.IsNullOrWhiteSpace(guid))
            {
                guid = System.Guid.NewGuid().ToString();
            }
            // Here the whole classification id is parsed as one integer, with an empty or null id
            // giving 0; the client type is cast straight from tClientType.
            var result = new SimpleTemplateInfo() 
            { 
                BackgroundImage = item.tBackgroundImage, 
                PreviewImage = item.tPreviewImage, 
                Name = item.tName ,
                Guid = guid,
                Width = item.tWidth,
                Height = item.tHeight,
                TemplateType = int.Parse(string.IsNullOrEmpty(item.tClassificationId) ? "0" : item.tClassificationId),
                FilePath = item.FilePath,
                PrinterSeries = item.series,
                ClientType = (ClientType)item.tClientType
            };
            // For tube series the stored width is the first paragraph length instead of tWidth.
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
        /// 读取本地数据
        /// </summary>
        /// <param name="dataInfo"></param>
        /// <returns></returns>
        public override Mobile.Template ReadLocalData(SimpleTemplateInfo dataInfo)
        {
            // The loaded template takes the FilePath kept in the info, so callers see the path
            // recorded in the list rather than the one saved with the data.
            var result = base.ReadLocalData(dataInfo);
            if (result != null)
            {
                result.FilePath = dataInfo.FilePath;
            }
            return result;
        }

        public override void Refresh()
        {
            try
            {
                // Only a non-default owner pulls in templates kept under the default owner; the
                // default owner's own refresh skips this step.
                if (this.Owner != DataOwner.Default)
                {
                    //检查默认用户下是否有本地数据，如果有则上传到当前登录用户下
                    var defTemplates = new PrivateTemplateList( DataOwner.Default, _dCanUploadTemplate, this._dRefreshUserCloudStorageAsync);
                    // The default owner's list is built as a second instance, whose constructor
                    // also runs Upgrade and Initialize. Its infos are copied to a list because
                    // entries may be deleted inside the loop.
                    var infos = defTemplates.Infos.ToList();
                    foreach (var info in infos)
                    {
                        var template = defTemplates.ReadLocalData(info);
                        if (template != null)
                        {
                            // TryGetInfo looks for the same template in this owner's list by cloud
                            // id, local guid, preview image or file path.
                            var myInfo = TryGetInfo(template);
                            if (myInfo == null)
                            {
                                //论文不存在则添加
                                var myInfos = AddSync(template);
                                // Each info returned by AddSync takes the default owner's Guid.
                                // The default copy is deleted only when a cloud id came back, so a
                                // failed upload keeps it for the next refresh.
                                foreach (var myInfo1 in myInfos)
                                {
                                    myInfo1.Guid = info.Guid;
                                    if (myInfo1 != null && !string.IsNullOrWhiteSpace(myInfo1.CloudGuid))
                                    {
                                        //同步成功则删除本地默认用户数据
                                        defTemplates.DeleteLocalData(info);
                                    }
                                }
                                
                            }
                            else
                            {
                                //论文存在，更新文件名，上传，删除
                                if (!string.IsNullOrWhiteSpace(myInfo.CloudGuid))
                                {
                                    // The matched template is sent with this owner's cloud id, so
                                    // UpdateSync changes that cloud record instead of creating a
                                    // new one.
                                    template.id = myInfo.CloudGuid;
                                }
                                // Stamping the current time marks the local copy as newer than
                                // anything fetched before this refresh.
                                myInfo.LastUpdateTime = System.DateTime.Now;
                                if (!string.IsNullOrWhiteSpace(info.FilePath))
                                {
                                    //为了保证上面没有同步成功，下面可以继续同步
                                    //会丢数据
                                    myInfo.FilePath = info.FilePath;
                                }
                                // The default copy is deleted only when the info ends up holding a
                                // cloud id after the update.
                                this.UpdateSync(template, myInfo);
                                if (myInfo != null && !string.IsNullOrWhiteSpace(myInfo.CloudGuid))
                                {
                                    //同步成功则删除本地默认用户数据
                                    defTemplates.DeleteLocalData(info);
                                }
                            }
                        }
                    }

                    // Both lists are saved so that the removals from the default list and the new
                    // entries in this list are kept.
                    defTemplates.SaveInfoList();
                    SaveInfoList();
                }

                // A refresh already running makes this call return at once; the flag is cleared
                // again on every later exit except an exception in the merge above.
                if (_isRefreshing)
                {
                    return;
                }
                _isRefreshing = true;

                var waitTime = 0;
                // Waits in 100 ms steps while an update is running. Once more than 30000 ms have
                // passed, it clears the refresh flag and gives up.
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
                    // startTime separates entries stamped during this refresh from older ones in
                    // the cleanup below.
                    var startTime = System.DateTime.Now;

                    int pageIndex = 0;
                    int pageSize = base.PageSize;
                    // A page size below 1 is raised to 1 so each request asks for at least one
                    // item.
                    if (pageSize < 1)
                    {
                        pageSize = 1;
                    }
                    int total = 0;
                    int totalDownload = 0;
                    // dict collects the Guid of each info matched or created from the cloud; the
                    // cleanup below treats entries missing from it as gone from the cloud.
                    Dictionary<string, SimpleTemplateInfo> dict = new Dictionary<string, SimpleTemplateInfo>();

                    do
                    {
                        var response = GetPageList(pageIndex, pageSize);
                        // A failed page ends the whole refresh with no cleanup and no save of the
                        // list.
                        if (!response.IsSuccess)
                        {
                            _isRefreshing = false;
                            return;
                        }

                        // An empty page ends paging even when Total reports more items.
                        if (response.Data == null || response.Data.Count <= 0)
                        {
                            break;
                        }
                        total = response.Total;

                        // start is the list position of the page's first item: with page size 20,
                        // the second page (index 1) starts at 20.
                        var start = pageIndex * pageSize;

                        pageIndex += 1;

                        totalDownload += response.Data.Count;

                        foreach (var item in response.Data)
                        {
                            // Templates of series "40" are taken only when tClientType is 2;
                            // skipped ones still count toward totalDownload, so paging still ends.
                            if (item.series == "40" && item.tClientType != 2)
                            {
                                continue;
                            }

                            var info = this.TryGetInfo(item);
                            //info不存在则添加
                            if (info == null)
                            {
                                // The infos made for a new cloud template get consecutive indexes
                                // from start, while start itself moves on by one per cloud item.
                                var i = start;
                                var infos = this.GetDataInfo(item);
                                foreach (var info1 in infos)
                                {
                                    info1.Index = i;
                                    this.SaveLocalData(item, info1);
                                    dict[info1.Guid] = info1;
                                    // IsChanged is cleared because the local copy was just written
                                    // from the cloud.
                                    info1.IsChanged = false;
                                    this.AddInfo(info1, true);
                                    i += 1;
                                }
                                start += 1;
                                continue;
                            }

                            //info存在，判断是否有更新
                            info.Index = start;
                            dict[info.Guid] = info;
                            var ltime = item.GetLastUpdateTime();
                            if (ltime != null)
                            {
                                // When the cloud content differs, the cloud copy replaces the
                                // local file and its time becomes the info's time.
                                if (this.IsCloudDataChanged(item, info))
                                {
                                    info.LastUpdateTime = ltime.Value;
                                    info.IsChanged = false;
                                    SaveLocalData(item, info);
                                }
                                else
                                {
                                    // Equal content but a newer local time marks the info for
                                    // upload in the cleanup loop.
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
                                // With no cloud time, the cloud copy is stored and stamped with
                                // the current time.
                                info.LastUpdateTime = System.DateTime.Now;
                                info.IsChanged = false;
                                SaveLocalData(item, info);
                            }

                            // UpdateInfo also runs for unchanged items, so the info picks up the
                            // cloud id, images, size and name from the cloud.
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
                        // An entry not found by Guid is checked again by CloudGuid; one found that
                        // way is not removed or added.
                        if (!dict.ContainsKey(info.Guid))
                        {
                            if (string.IsNullOrEmpty(info.CloudGuid) || !dict.ContainsKey(info.CloudGuid))
                            {
                                //本地数据不在云端,检查本地是否有模板数据未同步到服务器,如果有模板数据则同步; 否则,如果本地比较旧则删除它
                                var data = ReadLocalData(info);
                                // A missing data file, or data that already has a cloud id, is
                                // treated as deleted in the cloud. It is removed only if its time
                                // is older than startTime, so entries stamped by the merge above
                                // survive.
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
                            // Local edits flagged during paging are pushed with Update; this also
                            // covers entries kept by the checks above.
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
        /// 尝试获取信息
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override SimpleTemplateInfo TryGetInfo(Mobile.Template item)
        {
            SimpleTemplateInfo info = null;
            // Matching tries in order the cloud id, the local guid, an unsynced entry with the
            // same preview image, then the same file path; the first hit wins.
            if (!string.IsNullOrWhiteSpace(item.GetGuid()))
            {
                info = GetDataInfoByGuid(item.GetGuid());
                if (info != null)
                {
                    return info;
                }
            }

            if (!string.IsNullOrWhiteSpace(item.LocalGuid))
            {
                info = GetDataInfoByGuid(item.LocalGuid);
                if (info != null)
                {
                    return info;
                }
            }

            var infos = this.Infos.ToList();

            if (!string.IsNullOrWhiteSpace(item.tPreviewImage))
            {
                foreach (var info1 in infos)
                {
                    // A preview match also links that entry to this cloud id, so this lookup
                    // changes the info it returns.
                    if (info1.PreviewImage == item.tPreviewImage && string.IsNullOrWhiteSpace(info1.CloudGuid) && !string.IsNullOrWhiteSpace(item.id))
                    {
                        info1.CloudGuid = item.id;
                        return info1;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(item.FilePath))
            {
                foreach (var info1 in infos)
                {
                    if (info1.FilePath == item.FilePath)
                    {
                        return info1;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 上传论文模板
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool Upload(Mobile.Template item)
        {
            // Nothing is sent without login; false leaves the template unsynced so a later call
            // can try again.
            if (!ApiBase.IsLogined)
            {
                return false;
            }

            //没有预览图片给生成一个预览图
            if (string.IsNullOrWhiteSpace(item.tPreviewImage) && BuildPreviewImage != null)
            {
                // A generated preview is stored on the template, so the upload step below sends
                // it.
                item.tPreviewImage = BuildPreviewImage(item);
            }

            //上传预览图片
            if (!string.IsNullOrWhiteSpace(item.tPreviewImage))
            {
                // A path starting with "/" that is no local file is taken as already uploaded and
                // is sent as is.
                if (!item.tPreviewImage.StartsWith("/") || File.Exists(item.tPreviewImage))
                {
                    var img = new CloudImage(item.tPreviewImage, this.Owner);
                    // A failed preview upload aborts the whole upload, and the preview keeps its
                    // local path.
                    if (img.Upload(3))
                    {
                        item.tPreviewImage = img.RelativeUrl; 
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            //上传背景图片
            if (!string.IsNullOrWhiteSpace(item.tBackgroundImage))
            {
                // The background follows the same path rule as the preview, but a failed upload
                // only clears it and the template is still sent.
                if (!item.tBackgroundImage.StartsWith("/") || File.Exists(item.tBackgroundImage))
                {
                    var img = new CloudImage(item.tBackgroundImage, this.Owner);
                    if (img.Upload(3))
                    {
                        item.tBackgroundImage = img.RelativeUrl; 
                    }
                    else
                    {
                        item.tBackgroundImage = string.Empty;
                    }
                }
            }

            // The converted copy is made after the image paths were replaced by their cloud URLs,
            // so those URLs are what gets sent.
            var t = TemplateConvert.ToTemplate(item);
            if (string.IsNullOrWhiteSpace(item.GetGuid()))
            {
                //论文没有云端id加
                if (_dCanUploadTemplate != null && !_dCanUploadTemplate())
                {
                    return false;
                }
                // A template without a cloud id is added. On success the new id is written to
                // item.id, so later uploads update it instead of adding it again.
                var response = TemplateApi.AddTemplate(t);
                if (response.IsSuccess)
                {
                    item.id = response.Data.template_id;
                }
                try
                {
                    if (_dRefreshUserCloudStorageAsync != null)
                    {
                        _dRefreshUserCloudStorageAsync();
                    }
                }
                catch(Exception ex)
                {
                    LogUtil.Log(ex);
                }
                
                return response.IsSuccess;
            }
            else
            {
                //论文有云端id，更新
                var response = TemplateApi.UpdateTemplate(t);
                return response.IsSuccess;
            }
        }

        /// <summary>
        /// 删除云数据
        /// </summary>
        /// <param name="info"></param>
        public override void DeleteCloudData(SimpleTemplateInfo info)
        {
            // Deletion is skipped without login or without a cloud id.
            if (!ApiBase.IsLogined)
            {
                return ;
            }

            if (string.IsNullOrWhiteSpace(info.CloudGuid))
            {
                return;
            }

            // The delete call runs on a task that is not awaited, so this method returns before it
            // ends and its result is not checked.
            Task.Factory.StartNew(() =>
            {
                TemplateApi.DeleteTemplate(info.CloudGuid);                                             
            });
        }

        /// <summary>
        /// 更新基本数据信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="localInfo"></param>
        protected override void UpdateInfo(Mobile.Template data, SimpleTemplateInfo localInfo)
        {
            base.UpdateInfo(data, localInfo);

            // CloudGuid is overwritten with the template's id on every update.
            localInfo.CloudGuid = data.GetGuid();
            // A FilePath kept in the info wins and is copied onto the template; the template's
            // path is used only when the info has none.
            if (string.IsNullOrWhiteSpace(localInfo.FilePath) && !string.IsNullOrWhiteSpace(data.FilePath))
            {
                localInfo.FilePath = data.FilePath;
            }
            else if(!string.IsNullOrWhiteSpace(localInfo.FilePath))
            {
                data.FilePath = localInfo.FilePath;
            }
            localInfo.PreviewImage = data.tPreviewImage;
            localInfo.BackgroundImage = data.tBackgroundImage;
            localInfo.Height = data.tHeight;
            localInfo.Width = data.tWidth;
            // For tube series the width is replaced by the first paragraph length, after the plain
            // width was set above.
            if (TemplateApi.IsTubeSeries(data.series))
            {
                if (data.templateTubeParagraph != null && data.templateTubeParagraph.Count > 0)
                {
                    localInfo.Width = data.templateTubeParagraph.First().paragraphLength;
                }
            }
            localInfo.Name = data.tName;
            localInfo.PrinterSeries = data.series;
            localInfo.ClientType = (ClientType)data.tClientType;
        }

        /// <summary>
        /// 获取分页数据列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        protected override Response<List<Mobile.Template>> GetPageList(int pageIndex, int pageSize)
        {
            // Data is converted whenever the response carries data, even if IsSuccess is false;
            // the page number starts at 1.
            var response = TemplateApi.GetPrivateTemplateList(pageIndex + 1, pageSize);
            var result = new Response<List<Mobile.Template>>()
            {
                Code = response.Code,
                Desc = response.Desc,
                Total = response.Total
            };
            if (response != null && response.Data != null)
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
    }
}
