namespace bravelia.Comm.CAN
{
    /// <summary>
    /// Process-wide J1939 log, fed by CANFrameQueue; unlike the CAN log it keeps no latest-frame
    /// dictionary.
    /// </summary>
    public sealed class J1939FrameQueue : FrameQueue<J1939Frame>
    {
        /// <summary>Shared Instance</summary>
        private static J1939FrameQueue mInstance;

        /// <summary>Gets the name of the log file.</summary>
        /// <value>The name of the log file.</value>
        public override string LogFileName => "J1939Log.csv";

        /// <summary>Gets the LOG file CSV header.</summary>
        /// <value>The LOG file CSV header.</value>
        public override string LogFileCSVHeader => "Time[s];Source;ID;Prio;DP;Format;SA/GE;PGN;SA;Len;Payload;ASCII";

        /// <summary>Gets the inst.</summary>
        public static J1939FrameQueue Instance => System.Threading.LazyInitializer.EnsureInitialized(ref mInstance);

        /// <summary>Enqueues the frame.</summary>
        /// <param name="frame">The frame.</param>
        /// <param name="provider">The provider.</param>
        public void enqueueFrame(J1939Frame frame, CANProvider provider)
        {
            if (!ASAP2If.Properties.Settings.Default.J1939LogShowCMD && frame.IsMasterFrame)
                return;
            else if (!ASAP2If.Properties.Settings.Default.J1939LogShowRES && !frame.IsMasterFrame)
                return;
            else if ((ASAP2If.Properties.Settings.Default.J1939IDFilter?.Count > 0) && !ASAP2If.Properties.Settings.Default.J1939IDFilter.Contains(frame.ID))
                return;
            addFrame(frame);
        }        
    }
}
