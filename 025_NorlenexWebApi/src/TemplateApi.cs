/*
 * Builds query parameters for the template service and sends them through ApiBase's Get and Post.
 * The two classification queries differ only in classification_type_id, and both flatten the
 * returned tree one level, so callers receive the children of the top-level nodes. The four
 * template-list queries all hit the GetTemplateList action and are told apart by is_public,
 * language, classificationType or consumableIdentification; three of them page with page_no and
 * page_size. Adding and updating post a whole Template, while deletion is a GET keyed by
 * template_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlenex.Util;
using Norlenex.WebApi.Model;
using Norlenex.Update;

namespace Norlenex.WebApi
{
    public class TemplateApi : ApiBase
    {
        public static readonly string TubeSeriesID = "15";

        /// <summary>
        /// Substring match, not equality: "15", "115" and "2,15" all return true, and "1" returns
        /// false. Null or blank input returns false before Contains is reached.
        /// </summary>
        public static bool IsTubeSeries(string seriesID)
        {
            return !string.IsNullOrWhiteSpace(seriesID) && seriesID.Contains(TubeSeriesID);
        }
        public static Response<List<Classification>> GetTemplateClassificationList(string language)
        {
            var parameters = new Dictionary<string, string>();
            parameters["language"] = language;
            parameters["t_client_type"] = "1";
            // Type 1 selects this list; GetIndustryTemplateClassificationList sends 2 to the same
            // action.
            parameters["classification_type_id"] = "1";
            var response = Get<List<Classification>>(Actions.GetTemplateClassificationList, parameters);
            var classificationlist = new List<Classification>();

            // On failure or missing data the response comes back untouched. Otherwise Data is
            // replaced by the children of every top-level node, in order, and the top-level nodes
            // are dropped. Each top-level node needs a non-null children list, as AddRange rejects
            // null.
            if (response.IsSuccess && response.Data != null)
            {
                foreach (var classification in response.Data)
                {
                    classificationlist.AddRange(classification.children);
                }

                response.Data = classificationlist;
            }

            return response;
        }

        public static Response<List<Classification>> GetIndustryTemplateClassificationList(string language)
        {
            var parameters = new Dictionary<string, string>();
            parameters["language"] = language;
            parameters["t_client_type"] = "1";
            parameters["classification_type_id"] = "2";
            var response = Get<List<Classification>>(Actions.GetTemplateClassificationList, parameters);
            var classificationlist = new List<Classification>();

            // Same one-level flattening as GetTemplateClassificationList.
            if (response.IsSuccess && response.Data != null)
            {
                foreach (var classification in response.Data)
                {
                    classificationlist.AddRange(classification.children);
                }

                response.Data = classificationlist;
            }

            return response;
        }

        public static Response<List<Template>> GetPrivateTemplateList(int pageNumber, int pageSize)
        {
            var parameters = new Dictionary<string, string>();
            // Takes VersionName from index 11 onward, so it must be at least 11 characters long.
            // Exactly 11 characters yields an empty string, and the fixed default below is then
            // sent as v.
            var localVersion = AppManager.GetLocalAppInfo().VersionName.Substring(11);

            // is_public 0 with no language parameter; the public and industry lists send 1 plus a
            // language.
            parameters["is_public"] = "0";
            parameters["page_no"] = pageNumber.ToString();
            parameters["page_size"] = pageSize.ToString();
            parameters["v"] = string.IsNullOrEmpty(localVersion) ? "3.1.5" : localVersion;
            // Template lists use client type 2, while the classification queries above send 1.
            parameters["t_client_type"] = "2";

            return Get<List<Template>>(Actions.GetTemplateList, parameters);
        }

        public static Response<List<Template>> GetPublicTemplateList(string language, int pageNumber, int pageSize)
        {
            var parameters = new Dictionary<string, string>();
            var localVersion = AppManager.GetLocalAppInfo().VersionName.Substring(11);

            parameters["is_public"] = "1";
            parameters["page_no"] = pageNumber.ToString();
            parameters["page_size"] = pageSize.ToString();
            parameters["language"] = language;
            parameters["v"] = string.IsNullOrEmpty(localVersion) ? "3.1.5" : localVersion;
            parameters["t_client_type"] = "2";

            return Get<List<Template>>(Actions.GetTemplateList, parameters);
        }

        public static Response<List<Template>> GetIndustryTemplateList(string language, int pageNumber, int pageSize)
        {
            var parameters = new Dictionary<string, string>();
            var localVersion = AppManager.GetLocalAppInfo().VersionName.Substring(11);

            parameters["is_public"] = "1";
            parameters["page_no"] = pageNumber.ToString();
            parameters["page_size"] = pageSize.ToString();
            parameters["language"] = language;
            parameters["v"] = string.IsNullOrEmpty(localVersion) ? "3.1.5" : localVersion;
            // The only difference from GetPublicTemplateList: classificationType 2 is added to the
            // same query.
            parameters["classificationType"] = "2";
            parameters["t_client_type"] = "2";

            return Get<List<Template>>(Actions.GetTemplateList, parameters);
        }

        public static Response<Template> AddTemplate(Template newTemplate)
        {
            return Post<Template>(Actions.AddTemplate, newTemplate);
        }

        /// <summary>
        /// The Response&lt;Template&gt; from Post is returned as its base Response, so callers see
        /// no template data.
        /// </summary>
        public static Response UpdateTemplate(Template template)
        {
            return Post<Template>(Actions.UpdateTemplate, template);
        }

        public static Response DeleteTemplate(string id)
        {
            var parameters = new Dictionary<string, string>();
            parameters["template_id"] = id;
            // Deletion is sent as a GET, not a POST.
            return Get(Actions.DeleteTemplate, parameters);
        }

        public static Response<List<Template>> GetRFIDtemplateByConsumableIdentification(string consumableId)
        {
            var parameters = new Dictionary<string, string>();
            var localVersion = AppManager.GetLocalAppInfo().VersionName.Substring(11);

            // Unlike the other list queries, no page_no or page_size is sent; the only filters are
            // is_public and consumableIdentification.
            parameters["is_public"] = "1";
            parameters["consumableIdentification"] = consumableId;
            parameters["v"] = string.IsNullOrEmpty(localVersion) ? "3.1.5" : localVersion;
            parameters["t_client_type"] = "2";

            return Get<List<Template>>(Actions.GetTemplateList, parameters);
        }
    }
}
