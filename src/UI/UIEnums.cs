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
    /// Step of the minute wheel of the time pickers; the value is the number of slots in an hour
    /// (the picker's wheel wraps by it and steps 60 / value minutes).
    /// </summary>
    public enum MinuteMode
    {
        Minute1 = 60,
        Minute5 = 12,
        Minute10 = 6,
        Minute15 = 4
    }

    /// <summary>
    /// Clock of the time picker: 12 hours with AM/PM, or 24 hours; the value is the number of
    /// hours on the wheel.
    /// </summary>
    public enum HourMode
    {
        Hours12 = 12,
        Hours24 = 24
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
