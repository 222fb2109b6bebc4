// Stand-in of Android Goodies (DeadMosquito.AndroidGoodies.Internal): CommonUtils.ToMillisSinceEpoch.
using System;

namespace DeadMosquito.AndroidGoodies.Internal
{
    public static class CommonUtils
    {
        /// <summary>Milliseconds since 1970-01-01 UTC; a time that is not marked UTC counts as local.</summary>
        public static long ToMillisSinceEpoch(this DateTime dateTime) =>
            (long)(dateTime.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
    }
}
