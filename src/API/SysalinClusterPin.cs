/*
 * Holds a map position together with a zip code string.
 */
namespace API
{
    public class SysalinClusterPin
    {
        public double latitude;
        public double longitude;
        public string zip;
    }
}
