namespace bravelia.Comm.LIN
{
    using System.Collections.Generic;

    /// <summary>
    /// Sorted by the combined bus/ID key, so frames list by bus first and then by ID.
    /// </summary>
    public sealed class LINFrameDict : SortedDictionary<ulong, LINFrame>
    {
        public LINFrameDict() { }
    }

    /// <summary>
    /// Set of LIN IDs used as a log filter; duplicates collapse.
    /// </summary>
    public sealed class LINFilterIDs : HashSet<byte>
    {
        public LINFilterIDs() { }
        public LINFilterIDs(IEnumerable<byte> collection) : base(collection) { }
    }
}
