/*
 * Handles template folders and one template lookup. Add and update post the folder object as a
 * JSON body, while delete sends the folder ID as a query parameter. The lookup asks for public
 * templates matching a consumable.
 */
using System.Collections.Generic;
using norlenex.Util;
using Norlenex.WebApi.Model;

namespace Norlenex.WebApi
{
    /// <summary>
    /// 模版文件夹
    /// </summary>
    public class TemplateFolderApi : ApiBase
    {
        /// <summary>
        /// 增加用户模版文件夹
        /// </summary>
        public static Response<TemplateFolder> AddTemplateFolder(TemplateFolder newTemplateFolder)
        {
            return Post<TemplateFolder>(Actions.AddTemplateFolder, newTemplateFolder);
        }

        /// <summary>
        /// 更改用户模版文件夹
        /// </summary>
        public static Response UpdateTemplateFolder(TemplateFolder templateFolder)
        {
            // The typed reply is returned as a plain Response, so callers of update see only code
            // and description.
            return Post<TemplateFolder>(Actions.UpdateTemplateFolder, templateFolder);
        }

        /// <summary>
        /// 删除用户模版文件夹
        /// </summary>
        public static Response DeleteTemplateFolder(string id)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["template_folder_id"] = id;

            return Get(Actions.DeleteTemplateFolder, args);
        }

        /// <summary>
        /// C1的RFID专用模版，通过耗材型号获取模版列表
        /// </summary>
        /// <param name="consumableId"></param>
        /// <returns></returns>
        public static Response<List<Template>> GetRFIDtemplateByConsumableIdentification(string consumableId)
        {
            var args = new Dictionary<string, string>();
            args["is_public"] = "1";
            args["consumableIdentification"] = consumableId;
            args["t_client_type"] = "2";//t_client_type（模板类型） 可选值：2平台模板，1工具模板
            // Reuses the general template list action, narrowed by consumableIdentification.
            return Get<List<Template>>(Actions.GetTemplateList, args);
        }
    }
}
