namespace Sysalin.Maps
{
    /// <summary>
    /// Marks the map's pan, zoom and rotation inertia components.
    /// </summary>
    public interface IInertiaEffect
    {
    }
}
