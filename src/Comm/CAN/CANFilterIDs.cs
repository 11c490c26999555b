/*
 * Set of CAN IDs, each kept once, for filtering frames.
 */
namespace bravelia.Comm.CAN
{
    using System.Collections.Generic;

    public sealed class CANFilterIDs : HashSet<uint>
    {
        public CANFilterIDs() { }
        public CANFilterIDs(IEnumerable<uint> collection) : base(collection) { }
    }
}
