/*
 * Loads pages from the web API's PC banner list and downloads both poster images of each banner
 * before returning the page.
 */
using System;
using norlenex.Util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using System.Collections.Generic;

namespace norlenex.Editor.Models;

public class PCBannerList : DataList<Banner>
{
    public PCBannerList() : base("PCBanner", DataOwner.Public)
    {
        Initialize();
    }

    public override void DeleteCloudData(DataInfo<Banner> info)
    {
        throw new NotImplementedException();
    }

    protected override Response<List<Banner>> GetPageList(int pageIndex, int pageSize)
    {
        // The zero-based page index becomes the API's one-based page: index 2 requests page 3.
        var res = CommonApi.GetPCBannerList(pageIndex + 1, pageSize);
        if (res.IsSuccess && res.Data != null)
        {
            foreach (var item in res.Data)
            {
                // Both downloads block in turn, so a page of n banners waits for 2n sequential
                // downloads.
                new CloudImage(item.poster_image, this.Owner).DownloadAsync().GetAwaiter().GetResult();
                new CloudImage(item.poster_pc_image, this.Owner).DownloadAsync().GetAwaiter().GetResult();
            }
        }
        return res;
    }

    protected override bool Upload(Banner item)
    {
        throw new NotImplementedException();
    }
}
