namespace bravelia.Comm.LIN
{
    using Comm;
    using System.Linq;

    /// <summary>
    /// Process-wide LIN frame log that also keeps the latest frame per bus and ID for display;
    /// Instance is created lazily, once even when threads ask for it together.
    /// </summary>
    public sealed class LINFrameQueue : FrameQueue<LINFrame>
    {
        /// <summary>Shared Instance</summary>
        private static LINFrameQueue mInstance;

        /// <summary>The LIN frame dictionary. Key = unique bus id(byte) + id</summary>
        private static LINFrameDict mFrameDict = new LINFrameDict();

        /// <summary>The LOG file name</summary>
        public override string LogFileName => "LINLog.csv";

        /// <summary>The LOG file CSV header</summary>
        public override string LogFileCSVHeader => "Time[s];Source;ID;Len;Data;ASCII";

        /// <summary>Gets the inst.</summary>
        public static LINFrameQueue Instance => System.Threading.LazyInitializer.EnsureInitialized(ref mInstance);

        /// <summary>Gets the frameDict.</summary>
        public LINFrameDict FrameDict
        {
            get
            {
                // Returns a snapshot copied under the lock, so callers can enumerate it while
                // receive threads keep writing.
                LINFrameDict frameDictCopy = new LINFrameDict();
                lock (mFrameDict)
                    foreach (var kv in mFrameDict)
                        frameDictCopy[kv.Key] = kv.Value;
                return frameDictCopy;
            }
        }

        /// <summary>Enqueues the frame.</summary>
        /// <param name="frame">The frame.</param>
        /// <param name="provider">The provider.</param>
        public void enqueueFrame(LINFrame frame, LINProvider provider)
        {
            // Filtering happens before the dictionary update, so hidden commands, responses or IDs
            // are neither logged nor shown as latest.
            if (!ASAP2If.Properties.Settings.Default.LINLogShowCMD && frame.IsMasterFrame)
                return;
            else if (!ASAP2If.Properties.Settings.Default.LINLogShowRES && !frame.IsMasterFrame)
                return;
            else if ((ASAP2If.Properties.Settings.Default.LINIDFilter?.Count > 0) && !ASAP2If.Properties.Settings.Default.LINIDFilter.Contains(frame.ID))
                return;
            lock (mFrameDict)
            {
                // The bus id sits in the upper 32 bits and the frame ID in the lower ones, so
                // equal IDs on different buses stay apart; e.g. bus 2, ID 0x3C gives 0x2_0000003C.
                // Without a provider the key is just the ID.
                ulong key = provider != null ? ((ulong)provider.UniqueBusID << 32) | frame.ID : frame.ID;
                // Overwrites any earlier frame with the same key, so only the newest one is kept.
                mFrameDict[key] = frame;
            }
            addFrame(frame);
        }

        /// <summary>
        /// Clears the base log first, then the latest-frame dictionary under its own lock.
        /// </summary>
        public override void clear()
        {
            base.clear();
            lock (mFrameDict)
                mFrameDict.Clear();
        }
    }
}
