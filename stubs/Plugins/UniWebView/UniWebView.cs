// Stand-in of UniWebView (onevcat): UniWebView component and UniWebViewMessage, plain state.
// A desktop without an embedded web view: Load only records the URL and no event fires on its own.
using System;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void PageStartedDelegate(UniWebView webView, string url);
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate bool ShouldCloseDelegate(UniWebView webView);
    public delegate void FileDownloadStarted(UniWebView webView, string remoteUrl, string fileName);
    public delegate void FileDownloadFinished(UniWebView webView, int errorCode, string remoteUrl, string diskPath);

    public event PageStartedDelegate OnPageStarted;
    public event PageFinishedDelegate OnPageFinished;
    public event MessageReceivedDelegate OnMessageReceived;
    public event ShouldCloseDelegate OnShouldClose;
    public event FileDownloadStarted OnFileDownloadStarted;
    public event FileDownloadFinished OnFileDownloadFinished;

    /// <summary>The last URL given to Load.</summary>
    public string Url { get; private set; }

    public void Load(string url) => Url = url;

    /// <summary>No page runs here: answers at once with a failed result.</summary>
    public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null) =>
        completionHandler?.Invoke(new UniWebViewNativeResultPayload { resultCode = "-1", data = "" });
}

public class UniWebViewNativeResultPayload
{
    public string resultCode;
    public string data;
}

public struct UniWebViewMessage
{
    public UniWebViewMessage(string rawMessage)
    {
        RawMessage = rawMessage ?? "";
        var scheme = RawMessage.IndexOf("://", StringComparison.Ordinal);
        var rest = scheme < 0 ? RawMessage : RawMessage.Substring(scheme + 3);
        var query = rest.IndexOf('?');
        Path = query < 0 ? rest : rest.Substring(0, query);
    }

    public string RawMessage { get; }
    public string Path { get; }
}
