namespace Sysalin.UI.Animations
{
    /// <summary>
    /// A window that opens and closes with an animation; the Force methods skip it.
    /// </summary>
    public interface IModalAnimationPlayer
    {
        void Open();
        void Close();
        void ForceOpen();
        void ForceClose();
    }
}
