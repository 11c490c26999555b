/*
 * J1939 frames kept in ascending order of a ulong key.
 */
namespace bravelia.Comm.CAN
{
    using System.Collections.Generic;

    public sealed class J1939FrameDict : SortedDictionary<ulong, J1939Frame>
    {
        public J1939FrameDict() { }
    }
}
