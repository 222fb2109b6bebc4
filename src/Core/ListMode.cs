namespace Core
{
    /// <summary>
    /// What the list screen shows: server results or what is on the map (Local), for pins or
    /// areas. ListController casts ints to it, so the order is fixed.
    /// </summary>
    public enum ListMode
    {
        Marker,
        MarkerLocal,
        Area,
        AreaLocal,
        All
    }
}
