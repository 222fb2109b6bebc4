/*
 * Opens CRM pages built from the API base addresses and closes the web view panel. The Load
 * methods join an API prefix with a uuid or relative path and pass the result to StartWebView.
 * StartWebView sets the window caption, using "CRM" when none is given, and opens the URL through
 * Application.OpenURL, or shows "No url" for a blank one. The web view handlers close the panel on
 * a "close_tab" URL or message, or when the view asks to close. OnCloseButtonClick clears the
 * view, hides the panel, unloads unused assets and raises OnWebViewClose.
 */
using System;
using Core;
using API;
using TMPro;
using UI;
using UnityEngine;

namespace ListScreen
{
    public class WebViewController : MonoBehaviour
    {
        [SerializeField] private UniWebView webView;
        [SerializeField] private TMP_Text windowLabel;

        public static event Action OnWebViewClose;

        /// <summary>
        /// Opens the CRM page of a lead
        /// </summary>
        /// <param name="uuid">uuid of lead</param>
        public void LoadLeadCrm(string uuid)
        {
            StartWebView(SysalinAPI.CRM_LeadUrl + uuid, label: "Lead");
        }

        public void LoadOpportunityCrm(string uuid)
        {
            // No label is passed, so the caption falls back to "CRM".
            StartWebView(SysalinAPI.CRM_OpportunityUrl + uuid);
        }

        /// <summary>
        /// Loads the general CRM page
        /// </summary>
        public void LoadSysalinCrm(string click)
        {
            StartWebView(SysalinAPI.BaseUrl + "/" + click, label: "CRM");
        }

        /// <summary>
        /// Loads the general CRM page
        /// </summary>
        public void LoadSysalinCrm(string click, string label)
        {
            StartWebView(SysalinAPI.BaseUrl + "/" + click, label);
        }

        public void StartWebView(string webViewURL, string label = "")
        {
            // The caption is set before the URL check, so a blank URL still changes it.
            if (string.IsNullOrWhiteSpace(label))
            {
                windowLabel.text = "CRM";
            }
            else
            {
                windowLabel.text = label;
            }

            if (string.IsNullOrWhiteSpace(webViewURL))
            {
                Notification.Instance.ShowMessage("No url");
                return;
            }

            Application.OpenURL(webViewURL);
        }

        void OnDestroy()
        {
            webView.OnPageFinished -= OnPageFinish;
            webView.OnPageStarted -= TryClose;
            webView.OnMessageReceived -= OnMessageRecieved;
            webView.OnShouldClose -= OnShuldColse;
        }

        void TryClose(UniWebView webview, string url)
        {
            Debug.Log(url);

            if (url.Contains("close_tab=1"))
            {
                OnCloseButtonClick();
            }
        }

        void OnMessageRecieved(UniWebView webview, UniWebViewMessage message)
        {
            Debug.Log("Path---" + message.Path);
            Debug.Log("RawMessage---" + message.RawMessage);
            Debug.Log("close_tab - Path -" + message.Path.Contains("close_tab=1"));
            Debug.Log("close_tab - Raw -" + message.RawMessage.Contains("close_tab=1"));

            // The raw message is checked for "close_tab" alone, while TryClose needs "close_tab=1"
            // in the URL.
            if (message.RawMessage.Contains("close_tab"))
            {
                OnCloseButtonClick();
            }
        }

        bool OnShuldColse(UniWebView webview)
        {
            OnCloseButtonClick();
            // Returning true tells the view it may close after the panel is hidden.
            return true;
        }

        void OnPageFinish(UniWebView webview, int statuscode, string url)
        {
            string js = "window.close = () => location.href = 'uniwebview://close'; ";
            webView.EvaluateJavaScript(js, payload =>
            {
                if (payload.resultCode.Equals("0"))
                    Debug.Log("[OnPageFinished]->[EvaluateJS] Function window.close was overrided successfully!");
                else
                    Debug.Log("Something goes wrong: " + payload.data);
            });
        }

        public void OnCloseButtonClick()
        {
            // Loading an empty address clears the current page before the panel is deactivated.
            webView.Load("");
            gameObject.SetActive(false);
            Resources.UnloadUnusedAssets();
            // Subscribers are notified last, after the panel is hidden and assets are unloaded.
            OnWebViewClose?.Invoke();
        }
    }
}
