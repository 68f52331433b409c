/*
 * The current time as seconds since 1970-01-01 UTC, the unit of the portals' EPG timestamps.
 */
using System;

namespace BelreRen.Extensions
{
    public static class UnixtimeExtensions
    {
        public static long UnixTimestamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
