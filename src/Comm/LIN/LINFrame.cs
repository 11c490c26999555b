namespace bravelia.Comm.LIN
{
    using Comm.CAN;
    using System;

    public class LINEventArgs : EventArgs
    {
        public readonly LINFrame Frame;
        public LINEventArgs(LINFrame frame) { this.Frame = frame; }
    }

    /// <summary>
    /// Bus settings of a LIN provider; open() sets BusId.
    /// </summary>
    public class LINConfiguration
    {
        public int Channel = 0;
        public string BusId = null;
    }

    /// <summary>
    /// A LIN frame with its bus name.
    /// </summary>
    public class LINFrame : Frame
    {
        public string BusID;

        public LINFrame(ref string busID, byte id, byte[] data, bool isMasterFrame)
            : base(isMasterFrame)
        {
            this.BusID = busID;
            this.ID = id;
            this.Data = data;
        }

        public byte ID { get; private set; }

        // --- M E T H O D ---

        /// <summary>CSVs the string.</summary>
        /// <returns>Returns a CSV formatted string of the frame</returns>
        public override string toCSV()
            => toString(CANFrame.mCSVFormat, '"');

        /// <summary>
        /// ToClipboard Strings
        /// </summary>
        public override string toClipboard()
            => toString(CANFrame.mClpFormat, '\t');

        private string toString(string format, char notAllowedChar)
            => string.Format(format, new object[]
            {
                getTimeStr(),
                BusID,
                LINProvider.toLINIDString(ID),
                Data.Length,
                getDataStr(),
                getDataASCIIStr(notAllowedChar)
            });
    }
}
