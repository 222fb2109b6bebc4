/*
 * Opens SysalinAPI.SalesMetricsUrl in the web view controller under the title "Sales metrics".
 */
using API;
using ListScreen;
using UI;
using UnityEngine;
using Utils;

namespace Widgets
{
    public class SalesMetricsButton : MonoBehaviour
    {
        [SerializeField] private WebViewController _webViewController;
        
        public void OpenMetrics()
        {
            _webViewController.StartWebView(SysalinAPI.SalesMetricsUrl, "Sales metrics");
        }
    }
}
