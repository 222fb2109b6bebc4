namespace Core
{
    /// <summary>
    /// A component that saves its state when ExitManager reports a pause or the app's end.
    /// </summary>
    public interface IExitable
    {
        void OnExit();
        void OnPause();
    }
}
