// Stands in for bus driver hardware: a loopback LIN driver that answers each sent frame with the
// same ID and data as a received response. No device is talked to.
namespace Loopback
{
    using bravelia.Comm.LIN;
    using System.Collections.Concurrent;

    public sealed class LoopbackLINProvider : LINProvider
    {
        private readonly ConcurrentQueue<LINFrame> mEchoes = new ConcurrentQueue<LINFrame>();

        public override bool isAvailable() => true;

        public override int send(byte id, byte[] data)
        {
            string busID = ToString();
            int sent = hasSent(new LINFrame(ref busID, id, data, true));
            mEchoes.Enqueue(new LINFrame(ref busID, id, data, false));
            return sent;
        }

        protected override int onReceive(out LINFrame frame)
            => mEchoes.TryDequeue(out frame) ? 0 : 1;

        public override void close()
            => mEchoes.Clear();
    }
}
