namespace bravelia.Helpers
{
    using System.Diagnostics;

    /// <summary>
    /// One Stopwatch-based time base for the process; frame timestamps and busload queries read it.
    /// </summary>
    public static class TimeBase
    {
        private static readonly Stopwatch mStopwatch = Stopwatch.StartNew();

        /// <summary>Ticks since the time base started, in Stopwatch.Frequency units.</summary>
        public static long ElapsedTicks => mStopwatch.ElapsedTicks;
    }
}
