/*
 * Keeps one owner's private logos in step with the cloud through LogoApi. Pages are fetched by
 * number, and uploads send the image first and then the logo record. Deletions reach the cloud
 * only for logos that have a cloud id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlenex.WebApi.Model;
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Norlenex.WebApi;

namespace Norlenex.Templates
{
    public class PrivateLogoList : DataList<Logo>
    {
        public PrivateLogoList(string owner)
            : base("Logo", owner)
        {
            this.Initialize();

        }

        public override void DeleteCloudData(DataInfo<Logo> info)
        {
            if (!string.IsNullOrWhiteSpace(info.Detail.logo_id))
                LogoApi.DeleteLogo(info.Detail);
        }

        protected override  Response<List<Logo>> GetPageList(int pageIndex, int pageSize)
        {
           // The API counts pages from 1, so zero-based pageIndex 0 asks for page 1.
           return LogoApi.GetPrivateLogoList(pageIndex + 1, pageSize);
        }

        protected override bool Upload(Logo item)
        {
            if (ApiBase.IsLogined)
            {   
                // If more than one entry has this name, for example two named "Box", this item is
                // renamed to "Box." plus a yyyyMMddHHmmssfff timestamp before sending.
                if(this.Infos.Count(i=>i.Detail.logo_name==item.logo_name)>1)
                    item.logo_name = item.logo_name + "." + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                var image = new CloudImage(item.logo_image, Owner);
                // Sync uploads a local image or fetches a cloud one. The record then carries the
                // image's RelativeUrl, which is null if no upload succeeded.
                image.Sync();
                item.logo_image = image.RelativeUrl;
                var response = LogoApi.AddLogo(item);
                // The new cloud id is kept on the item (as a template's is), so deleting it
                // right after reaches the cloud too.
                if (response.IsSuccess)
                    item.logo_id = response.Data?.logo_id;
                return response.IsSuccess;
            }
            return false;
        }

        public override DataInfo<Logo> TryGetInfo(Logo item)
        {
            // Looks up by GUID first, then by an equal image URL over a snapshot of Infos. Returns
            // null when neither matches.
            if (!string.IsNullOrWhiteSpace(item.GetGuid()))
            {
               var info= this.GetDataInfoByGuid(item.GetGuid());
               if (info != null)
                   return info;
            }
            var all = this.Infos.ToList();
            if (!string.IsNullOrWhiteSpace(item.logo_image))
            {
                foreach (var i in all)
                {
                    if (i.Detail.logo_image == item.logo_image)
                        return i;
                }
            }
            return null;
        }

        protected override void UpdateInfo(Logo data, DataInfo<Logo> localInfo)
        {
            base.UpdateInfo(data, localInfo);
            localInfo.Detail = data;
            var d = data.GetLastUpdateTime();
            // When the logo carries no update time, LastUpdateTime is left as the base update set
            // it.
            if (d != null)
                localInfo.LastUpdateTime = d.Value;
            
        }
    }
}
