/*
 * Tests the loopback LIN and CAN providers. The LIN test clears the shared frame log and opens and
 * starts a provider with one handler for all IDs and one for ID 0x10. It then sends frames and
 * waits for their echoes, checking which handler gets each and what the log and the latest-frame
 * dictionary hold. It then unregisters the all-ID handler and finally stops the provider. The CAN
 * test only checks that construction fails with a licence exception.
 */
using bravelia.Comm.LIN;
using Loopback;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Xunit;

namespace bravelia.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// SpinUntil returns false after 5000 ms, so a missing delivery fails the test instead of
        /// hanging it.
        /// </summary>
        private static void waitFor(Func<bool> condition)
            => Assert.True(SpinWait.SpinUntil(condition, 5000));

        [Fact]
        public void LINDriverDeliversAndLogsEachFrameOnceUntilStopped()
        {
            // The log is a singleton, so clearing it keeps earlier tests' frames out of the counts
            // below.
            LINFrameQueue.Instance.clear();
            var config = new LINConfiguration();
            using var provider = new LoopbackLINProvider();
            provider.open(config);
            Assert.Equal("Loopback/LIN1", config.BusId);
            Assert.Equal(config.BusId, provider.ToString());

            var all = new ConcurrentQueue<LINFrame>();
            var only10 = new ConcurrentQueue<LINFrame>();
            EventHandler<LINEventArgs> allHandler = (s, e) => all.Enqueue(e.Frame);
            provider.registerClient(allHandler);
            provider.registerClient(new uint[] { 0x10 }, (s, e) => only10.Enqueue(e.Frame));
            provider.start();
            provider.send(0x3C, new byte[] { 0x01, 0x02, 0x41 });
            provider.send(0x10, new byte[] { 0x22 });
            // The all-ID handler should get both IDs and the filtered handler only 0x10.
            waitFor(() => all.Count == 2 && only10.Count == 1);
            Assert.Equal(new byte[] { 0x3C, 0x10 }, all.Select(f => f.ID));
            Assert.Equal(0x10, only10.Single().ID);

            // Each sent frame and each echo stands once in the log.
            var log = LINFrameQueue.Instance.Frames;
            // Sorting true first makes the check independent of arrival order: two sent master
            // frames and two echoes.
            Assert.Equal(new[] { true, true, false, false }, log.Select(f => f.IsMasterFrame).OrderByDescending(m => m));
            // The bus ID fills the upper 32 bits of each key and the frame ID the lower, e.g. bus
            // 1 and ID 0x3C give 0x10000003C.
            ulong bus = (ulong)provider.UniqueBusID << 32;
            var latest = LINFrameQueue.Instance.FrameDict;
            Assert.Equal(new[] { bus | 0x10, bus | 0x3C }, latest.Keys);
            // The latest entry per ID is the echo, not the sent master frame.
            Assert.All(latest.Values, f => Assert.False(f.IsMasterFrame));

            provider.unregisterClient(allHandler);
            provider.send(0x3C, new byte[] { 0x01 });
            provider.send(0x10, new byte[] { 0x02 });
            waitFor(() => only10.Count == 2);
            Assert.Equal(2, all.Count);

            // Once stopped, the echo is no longer received.
            provider.stop();
            provider.send(0x10, new byte[] { 0x03 });
            // There is no event to wait for, so a fixed pause gives any stray delivery time to
            // arrive.
            Thread.Sleep(100);
            Assert.Equal(2, only10.Count);
            Assert.True(LINFrameQueue.Instance.Frames.Last().IsMasterFrame);
        }

        [Fact]
        public void CANDriverStopsAtTheLicenceCheck()
        {
            var ex = Assert.Throws<TypeInitializationException>(() => new LoopbackCANProvider());
            Assert.IsType<LicenseException>(ex.InnerException);
        }
    }
}
