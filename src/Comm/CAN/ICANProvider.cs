namespace bravelia.Comm.CAN
{
    /// <summary>
    /// A CAN frame provider that also measures the busload.
    /// </summary>
    public interface ICANProvider : IFrameProvider<CANEventArgs>
    {
        void getBusload(out double bitsPerSec, out int msgPerSec);
    }
}
