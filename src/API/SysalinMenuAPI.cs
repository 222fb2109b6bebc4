/*
 * Builds the web service URLs for the mobile menu, its search dropdown and paged list screens,
 * then hands the GET requests to NetworkManager.GetRequest with the caller's success and failure
 * callbacks. All members are static, so they are called without an instance of the component.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using SimpleJSON;
using System.Text;

namespace API
{
    public class SysalinMenuAPI : MonoBehaviour
    {
        /// <summary>
        /// Page size sent as rp, so page 3 covers entries 41 to 60.
        /// </summary>
        private const int k_EnteriesPerPage = 20;  /* The number of entries requested per page */

        /* This cmd is used to get the list of custom search drop down  */
        private const string k_CustomSearchDropdownAPI = "mobile/menu_dropdown.jsp";

        /*
         * This below cmd list the search items  
		 */
        public const string SearchItemCmd = "modules/crm/allcustomers_cmd.jsp?cmd=list&mobile=1&quick=1";

        /* To get the Menu URL */
        private const string k_GetMenuCmd = "mobile/menu.jsp";

        public static string GetMenuUrl()
        {
            return $"{SysalinAPI.BaseUrl}/{k_GetMenuCmd}";
        }

        /// <summary>
        /// The endpoint must be a path without its own query string, since cmd=list is appended
        /// after a question mark.
        /// </summary>
        public static void GetListData(string endPoint, 
                                        int pageNo = 1,
                                        bool isQuickSearch = false,
                                        string qType = "",
                                        string query = "",
                                        string sortName = "",
                                        string sortOrder = "",
                                        string extraQuery = "",
                                        System.Action<JSONNode> callback = null,
                                        System.Action failCallback = null)
        {
            StringBuilder _extraParams = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(query))
            {
                // qtype is sent only together with a non-blank query, because it only says which
                // field the query searches.
                if (!string.IsNullOrWhiteSpace(qType))
                {
                    _extraParams.Append($"&qtype={qType}");
                }

                // Query and sortName are percent-escaped; qType, sortOrder and extraQuery are
                // inserted raw, so extraQuery must already start with an ampersand and be encoded.
                _extraParams.Append($"&query={Uri.EscapeDataString(query)}");

            }

            if (!string.IsNullOrWhiteSpace(sortName))
            {
                _extraParams.Append($"&sortname={Uri.EscapeDataString(sortName)}");
            }

            if (!string.IsNullOrWhiteSpace(sortOrder))
            {
                _extraParams.Append($"&sortorder={sortOrder}");
            }

            // For endPoint "x.jsp", pageNo 2 and query "a b" the URL ends in
            // x.jsp?cmd=list&mobile=1&page=2&rp=20&query=a%20b.
            NetworkManager.GetRequest(
                                    $"{SysalinAPI.BaseUrl}/{endPoint}?cmd=list&mobile=1{(isQuickSearch ? "&quick=1" : "")}" +
                                    $"&page={pageNo}&rp={k_EnteriesPerPage}" + _extraParams.ToString() + extraQuery,
                                    callback,
                                    failCallback);
        }

        public static void GetDropdownData(System.Action<JSONNode> OnActionComplete, System.Action OnActionFailure)
        {
            NetworkManager.GetRequest(
                                        $"{SysalinAPI.BaseUrl}/{k_CustomSearchDropdownAPI}",
                                        OnActionComplete,
                                        OnActionFailure);
        }
    }
}
