/*
 * Loads pages of banners from a public web API and downloads each banner's poster image before the
 * page is returned.
 */
using System;
using norlenex.Util;
using Norlenex.WebApi;
using Norlenex.WebApi.Model;
using Norlenex.Templates;
using Norlenex.Templates.Cloud;
using System.Collections.Generic;

namespace norlenex.Editor.Models;

public class BannerList : DataList<Banner>
{
    public BannerList() : base("Banner", DataOwner.Public)
    {
        Initialize();
    }

    public override void DeleteCloudData(DataInfo<Banner> info)
    {
        throw new NotImplementedException();
    }

    protected override Response<List<Banner>> GetPageList(int pageIndex, int pageSize)
    {
        // The caller's page index is zero-based and the API's is one-based: index 0 requests page
        // 1.
        var res = CommonApi.GetBannerList(pageIndex + 1, pageSize);
        if (res.IsSuccess && res.Data != null)
        {
            foreach (var item in res.Data)
            {
                // Downloads run one at a time and block the calling thread until each finishes.
                new CloudImage(item.poster_image, this.Owner).DownloadAsync().GetAwaiter().GetResult();
            }
        }
        return res;
    }

    protected override bool Upload(Banner item)
    {
        throw new NotImplementedException();
    }
}
