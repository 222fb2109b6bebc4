namespace API
{
    /// <summary>
    /// Selection state of the solar map tools.
    /// </summary>
    public static class SysalinData
    {
        /// <summary>
        /// Uuid of the map (project) the user works on; empty when none is open.
        /// </summary>
        public static string SelectedMap = string.Empty;
    }
}
