namespace bravelia.Comm.CAN
{
    /// <summary>
    /// Process-wide CAN frame log; it also sends J1939 candidates to the J1939 log and keeps the
    /// latest frame per bus and ID.
    /// </summary>
    public sealed class CANFrameQueue : FrameQueue<CANFrame>
    {
        /// <summary>Shared Instance</summary>
        private static CANFrameQueue mInstance;

        /// <summary>The CAN frame dictionary. Key = unique bus id(byte) + id</summary>
        private static CANFrameDict mFrameDict = new CANFrameDict();

        /// <summary>Gets the name of the log file.</summary>
        /// <value>The name of the log file.</value>
        public override string LogFileName => "CANLog.csv";

        /// <summary>Gets the LOG file CSV header.</summary>
        /// <value>The LOG file CSV header.</value>
        public override string LogFileCSVHeader => "Time[s];Source;ID;Len;Data;ASCII";

        /// <summary>Gets the inst.</summary>
        public static CANFrameQueue Instance => System.Threading.LazyInitializer.EnsureInitialized(ref mInstance);

        /// <summary>Gets the frameDict.</summary>
        public CANFrameDict FrameDict    
        {
            get
            {
                // Returns a snapshot copied under the lock, which is safe to enumerate while
                // frames keep arriving.
                var frameDictCopy = new CANFrameDict();
                lock (mFrameDict)
                    foreach (var kv in mFrameDict)
                        frameDictCopy[kv.Key] = kv.Value;
                return frameDictCopy;
            }
        }
        
        /// <summary>Enqueues the frame.</summary>        
        /// <param name="frame">The frame.</param>
        /// <param name="provider">The provider.</param>
        public void enqueueFrame(CANFrame frame, CANProvider provider)
        {
            // Runs before the CAN filters, so extended frames with the extended data page bit
            // clear reach the J1939 log even when the CAN log hides them.
            if (frame.IsExtendedID && J1939Frame.getExDataPage(frame.ID) == 0)
                J1939FrameQueue.Instance.enqueueFrame(new J1939Frame(frame), provider);

            if (!ASAP2If.Properties.Settings.Default.CANLogShowCMD && frame.IsMasterFrame)
                return;
            else if (!ASAP2If.Properties.Settings.Default.CANLogShowRES && !frame.IsMasterFrame)
                return;
            else if ((ASAP2If.Properties.Settings.Default.CANIDFilter?.Count > 0) && !ASAP2If.Properties.Settings.Default.CANIDFilter.Contains(frame.ID))
                return;

            lock (mFrameDict)
            {
                // Upper 32 bits are the bus id and the lower 32 are the ID including the extension
                // flag, e.g. bus 1, 0x80000100 gives 0x1_80000100.
                ulong key = provider != null ? ((ulong)provider.UniqueBusID << 32) | frame.ID : frame.ID;
                mFrameDict[key] = frame;
            }
            addFrame(frame);
        }

        public override void clear()
        {
            base.clear();
            lock (mFrameDict)
                mFrameDict.Clear();
        }
    }
}
