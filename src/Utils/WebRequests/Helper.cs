using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;

namespace Utils.WebRequests
{
    /// <summary>
    /// Builds GET requests whose parameters travel in the query string, escaped.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The request is returned unsent. With authorized set, the token goes in a bearer
        /// Authorization header; otherwise the session cookie alone identifies the user.
        /// </summary>
        public static UnityWebRequest Get(string token, string url, bool authorized = true, string contentType = null,
            List<(string, string)> parameters = null)
        {
            if (parameters != null && parameters.Count > 0)
            {
                var query = string.Join("&", parameters.Select(p =>
                    UnityWebRequest.EscapeURL(p.Item1) + "=" + UnityWebRequest.EscapeURL(p.Item2 ?? string.Empty)));
                url += (url.Contains("?") ? "&" : "?") + query;
            }

            var request = UnityWebRequest.Get(url);
            if (!string.IsNullOrEmpty(contentType))
            {
                request.SetRequestHeader("Content-Type", contentType);
            }
            if (authorized && !string.IsNullOrEmpty(token))
            {
                request.SetRequestHeader("Authorization", "Bearer " + token);
            }
            return request;
        }
    }
}
