namespace My_Day.Widget.Dashboard
{
    /// <summary>
    /// The lists of the My Day dashboard.
    /// </summary>
    public enum DashboardFilterType
    {
        APPOINTMENTS,
        NEEDS_UPDATE,
        TASKS,
        FOLLOW_UP
    }
}
