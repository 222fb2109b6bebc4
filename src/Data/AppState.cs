namespace Data
{
    /// <summary>
    /// Imported with "using static" by SysalinAPI.SavesAndUpdates.cs. The session state that file reads
    /// (HasInit, CanSkipLogin, Timeout, the URLs) belongs to API.SysalinAPI, whose own members
    /// take precedence inside that class, so this class declares no members.
    /// </summary>
    public static class AppState
    {
    }
}
