using Core;

namespace API
{
    /// <summary>
    /// A server list record that can be shown as a list row.
    /// </summary>
    public interface IScrollData : IScrollBase
    {
        TScroll GetScrollData();
    }

    /// <summary>
    /// A record of a pull-to-refresh list, found again by its uuid.
    /// </summary>
    public interface IScrollBase
    {
        string Uuid { get; }
    }
}
