/*
 * Keeps a local cache of the public logo list from the logo web service, read-only: uploads report
 * false and cloud deletion does nothing.
 */
using Norlenex.Templates.Cloud;
using norlenex.Util;
using Norlenex.WebApi;
using Models = Norlenex.WebApi.Model;
using System.Collections.Generic;

namespace Norlenex.Templates
{
    public class PublicLogoList : DataList<Models.Logo>
    {
        public PublicLogoList() 
            : base("Logo", DataOwner.Public)
        {
            Initialize();
        }

        /// <summary>
        /// 删除云数据
        /// </summary>
        /// <param name="info"></param>
        public override void DeleteCloudData(DataInfo<Models.Logo> info)
        {
            //不主动删除公共数据
        }

        /// <summary>
        /// 获取分页数据列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        protected override Response<List<Models.Logo>> GetPageList(int pageIndex, int pageSize)
        {
            // The page index counted from 0 becomes the API's page number counted from 1, and the
            // response is passed back unchanged.
            return LogoApi.GetPublicLogoList(pageIndex + 1, pageSize);
        }

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool Upload(Models.Logo item)
        {
            return false;
        }
    }
}
