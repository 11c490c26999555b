/*
 * Exercises the process-wide CAN, J1939 and LIN frame logs: which frames the show and ID-filter
 * settings let in, how CAN frames also reach the J1939 log, the latest-frame-per-ID dictionary and
 * the CSV log file. Each test gets a new instance, so the constructor empties all three logs
 * before it and Dispose reloads Settings.Default after it; both are needed because logs and
 * settings outlive a test.
 */
using bravelia.ASAP2If.Properties;
using bravelia.Comm.CAN;
using bravelia.Comm.LIN;
using System;
using System.IO;
using Xunit;

namespace bravelia.Tests
{
    /// <summary>
    /// Frames are logged without a provider: a CAN provider cannot be made past its licence check.
    /// </summary>
    public class FrameQueueTests : IDisposable
    {
        /// <summary>
        /// Static and not readonly because the frame constructors take the bus name by ref.
        /// </summary>
        private static string mBus = "Bus1";

        public FrameQueueTests()
        {
            CANFrameQueue.Instance.clear();
            J1939FrameQueue.Instance.clear();
            LINFrameQueue.Instance.clear();
        }

        /// <summary>Gives back the saved settings that a test changed.</summary>
        public void Dispose()
            => Settings.Default.Reload();

        private static CANFrame canFrame(uint id, bool isMasterFrame, byte data = 0)
            => new CANFrame(ref mBus, id, new byte[] { data }, isMasterFrame);

        private static LINFrame linFrame(byte id, bool isMasterFrame)
            => new LINFrame(ref mBus, id, new byte[] { 0 }, isMasterFrame);

        [Fact]
        public void CANLogShowsCommandsAndResponsesAsSet()
        {
            var log = CANFrameQueue.Instance;
            Settings.Default.CANLogShowCMD = false;
            log.enqueueFrame(canFrame(0x100, true), null);
            log.enqueueFrame(canFrame(0x101, false), null);
            // With CANLogShowCMD off, command 0x100 is dropped and only response 0x101 is logged.
            Assert.Equal(0x101u, Assert.Single(log.Frames).ID);

            Settings.Default.CANLogShowCMD = true;
            Settings.Default.CANLogShowRES = false;
            log.enqueueFrame(canFrame(0x102, true), null);
            log.enqueueFrame(canFrame(0x103, false), null);
            // Settings apply when a frame is enqueued: 0x101 stays, command 0x102 is added,
            // response 0x103 is dropped.
            Assert.Equal(new uint[] { 0x101, 0x102 }, Array.ConvertAll(log.Frames, f => f.ID));
        }

        [Fact]
        public void CANIDFilterHidesOtherIDsButJ1939FramesStillReachTheJ1939Log()
        {
            Settings.Default.CANIDFilter = new CANFilterIDs(new uint[] { 0x100 });
            CANFrameQueue.Instance.enqueueFrame(canFrame(0x100, false), null);
            CANFrameQueue.Instance.enqueueFrame(canFrame(0x200, false), null);
            // Extended data page 0 goes to the J1939 log, extended data page 1 does not.
            CANFrameQueue.Instance.enqueueFrame(canFrame(0x98FEF100, false), null);
            CANFrameQueue.Instance.enqueueFrame(canFrame(0x9AFEF100, false), null);

            // The filter lets only 0x100 into the CAN log, yet 0x98FEF100 still reaches the J1939
            // log, so the J1939 log does not use CANIDFilter.
            Assert.Equal(0x100u, Assert.Single(CANFrameQueue.Instance.Frames).ID);
            Assert.Equal(0x98FEF100u, Assert.Single(J1939FrameQueue.Instance.Frames).ID);
        }

        [Fact]
        public void CANLogKeepsTheLatestFrameAnIDUntilCleared()
        {
            var log = CANFrameQueue.Instance;
            log.enqueueFrame(canFrame(0x100, true, 1), null);
            log.enqueueFrame(canFrame(0x200, true, 2), null);
            log.enqueueFrame(canFrame(0x100, false, 3), null);

            var latest = log.FrameDict;
            // 0x100 came twice but is one key; its entry is the later frame, data 3, while Frames
            // keeps all three.
            Assert.Equal(new ulong[] { 0x100, 0x200 }, latest.Keys);
            Assert.Equal(3, latest[0x100].Data[0]);
            Assert.Equal(3, log.Frames.Length);

            log.clear();
            Assert.Empty(log.Frames);
            Assert.Empty(log.FrameDict);
        }

        [Fact]
        public void LogFileHoldsTheHeaderAndALineAFrame()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            var frame = canFrame(0x98FEF100, false);
            // Enqueued to the CAN log, the extended frame also lands in the J1939 log written
            // below.
            CANFrameQueue.Instance.enqueueFrame(frame, null);

            string path = J1939FrameQueue.Instance.writeLogFile(folder);
            Assert.Equal(Path.Combine(folder, "J1939Log.csv"), path);
            var lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            Assert.Equal(J1939FrameQueue.Instance.LogFileCSVHeader, lines[0]);
            // EndsWith skips the leading timestamp, which changes from run to run; 241 is 0xF1 and
            // 65265 is 0xFEF1.
            Assert.EndsWith(";\"18FEF100\";6;0;\"PDU2\";241;65265;0;1;\"00\";\".\"", lines[1]);

            // A CAN frame's line names its ID through CANProvider, which stops at the licence check.
            Assert.Throws<TypeInitializationException>(() => CANFrameQueue.Instance.writeLogFile(folder));
        }

        [Fact]
        public void J1939LogFilters()
        {
            var log = J1939FrameQueue.Instance;
            Settings.Default.J1939LogShowCMD = false;
            Settings.Default.J1939IDFilter = new CANFilterIDs(new uint[] { 0x98FEF100 });
            log.enqueueFrame(new J1939Frame(canFrame(0x98FEF100, true)), null);
            log.enqueueFrame(new J1939Frame(canFrame(0x98FEF200, false)), null);
            log.enqueueFrame(new J1939Frame(canFrame(0x98FEF100, false)), null);
            // The command is hidden by J1939LogShowCMD and 0x98FEF200 by the filter, leaving the
            // 0x98FEF100 response.
            Assert.False(Assert.Single(log.Frames).IsMasterFrame);
        }

        [Fact]
        public void LINLogFiltersAndLatestFrame()
        {
            var log = LINFrameQueue.Instance;
            Settings.Default.LINLogShowRES = false;
            Settings.Default.LINIDFilter = new LINFilterIDs(new byte[] { 0x3C });
            log.enqueueFrame(linFrame(0x3C, false), null);
            log.enqueueFrame(linFrame(0x10, true), null);
            log.enqueueFrame(linFrame(0x3C, true), null);

            var frame = Assert.Single(log.Frames);
            Assert.True(frame.IsMasterFrame);
            // Responses are hidden and only 0x3C passes, so the 0x3C command alone is logged, and
            // FrameDict holds that same object.
            Assert.Same(frame, Assert.Single(log.FrameDict).Value);
        }
    }
}
