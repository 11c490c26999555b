namespace bravelia.Helpers
{
    using System;

    public static class Extensions
    {
        /// <summary>
        /// Entry-assembly names that CAN providers are licensed to; this repository ships no
        /// licensed program, so it is empty.
        /// </summary>
        internal static readonly string[] ___ = Array.Empty<string>();
    }
}
