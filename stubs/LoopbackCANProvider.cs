// Stands in for bus driver hardware: a loopback CAN driver that answers each sent frame with the
// same ID and data as a received response, and wakes the receive loop through its own event.
// No device is talked to. Like every CAN provider, it stops at CANProvider's licence check.
namespace Loopback
{
    using bravelia.Comm.CAN;
    using System.Collections.Concurrent;
    using System.Threading;

    public sealed class LoopbackCANProvider : CANProvider
    {
        private readonly ConcurrentQueue<CANFrame> mEchoes = new ConcurrentQueue<CANFrame>();
        private readonly AutoResetEvent mEchoEvent = new AutoResetEvent(false);

        public LoopbackCANProvider()
        {
            mRxEvent = new NativeWaitHandle(mEchoEvent.SafeWaitHandle.DangerousGetHandle());
        }

        public override bool isAvailable() => true;

        public override int send(uint canID, byte[] data, bool sendAsCAN20 = false)
        {
            string busID = ToString();
            int sent = hasSent(new CANFrame(ref busID, canID, data, true));
            mEchoes.Enqueue(new CANFrame(ref busID, canID, data, false));
            mEchoEvent.Set();
            return sent;
        }

        protected override int onReceive(out CANFrame frame)
            => mEchoes.TryDequeue(out frame) ? 0 : 1;

        public override void close()
            => mEchoes.Clear();
    }
}
