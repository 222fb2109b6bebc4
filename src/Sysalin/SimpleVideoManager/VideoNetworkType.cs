namespace Sysalin.SimpleVideoManager
{
    /// <summary>
    /// Where the current video is hosted, found from its link.
    /// </summary>
    public enum VideoNetworkType
    {
        None,
        Youtube,
        Bunny,
        Dropbox
    }
}
