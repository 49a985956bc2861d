// Stand-in for HighPrecision.HighResolutionDateTime, which reads the Windows precise system time
// (GetSystemTimePreciseAsFileTime); here it is the system clock.
using System;

namespace HighPrecision
{
    public static class HighResolutionDateTime
    {
        public static bool IsAvailable
        {
            get { return true; }
        }

        public static DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }
    }
}
