namespace UI
{
    /// <summary>
    /// Pull-to-refresh state of a PullToUpdateList: pulled far enough (WaitRelease), released and
    /// loading (WaitLoad), done (Loaded).
    /// </summary>
    public enum LoadingStatus
    {
        None,
        WaitRelease,
        WaitLoad,
        Loaded
    }

    /// <summary>
    /// Step of the minute wheel of the time pickers.
    /// </summary>
    public enum MinuteMode
    {
        Minute1,
        Minute5,
        Minute10,
        Minute15
    }

    /// <summary>
    /// Clock of the time picker: 12 hours with AM/PM, or 24 hours.
    /// </summary>
    public enum HourMode
    {
        Hours12,
        Hours24
    }

    /// <summary>
    /// Marker a user row shows in a user picker.
    /// </summary>
    public enum UserSelectStatus
    {
        NONE,
        SELECTED,
        ADD,
        REMOVE
    }

    /// <summary>
    /// How a drawer follows the finger: it snaps between fixed states, or slides with the drag.
    /// </summary>
    public enum DrawerType
    {
        Fixed,
        SlideBased
    }

    /// <summary>
    /// What a drawer can do: only open and close, or also stop at a point and go full screen.
    /// </summary>
    public enum DrawerFunctionType
    {
        OpenClose,
        TillPointAndFullScreen
    }
}
