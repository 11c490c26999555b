/*
 * CAN frames kept in ascending order of a ulong key.
 */
namespace bravelia.Comm.CAN
{
    using System.Collections.Generic;

    public sealed class CANFrameDict : SortedDictionary<ulong, CANFrame>
    {
        public CANFrameDict() { }
    }
}
