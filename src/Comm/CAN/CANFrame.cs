namespace bravelia.Comm.CAN
{
    using System;

    /// <summary>
    /// A CAN frame with its bus name; the ID carries CAN_EXT_FLAG in bit 31 for 29-bit identifiers.
    /// </summary>
    public class CANFrame : Frame
    {
        // from peaksys docs:
        // RAW STD-11BIT: SOF(1) + 11BIT-ID(11) + RTR(1) + IDE(1) + r0(1) + DLC(4) + DATA(0-64) + CRC(15) + CRC_DELIMITER(1) + ACK(1) + ACK_DELIMITER(1) + EOF(7) + INTERMISSION(3) =  44 bit + DATA (x bit)
        // RAW EXT-29BIT: SOF(1) + 11BIT-ID(11) + SRR(1) + IDE(1) + 18BIT-ID(18)  + RTR(1) + r1(1) + r0(1) + DLC(4) + DATA(0-64) + CRC(15) + CRC_DELIMITER(1) + ACK(1) + ACK_DELIMITER(1) + EOF(7) + INTERMISSION(3) = 64 bit + DATA (x bit)
        private const int mRawFrame11BitMin = 44;
        /// <summary>
        /// Fixed overhead bits for a frame with no data; data adds 8 bits per byte and stuff bits
        /// are not counted.
        /// </summary>
        private const int mRawFrame29BitMin = 64;

        internal const string mCSVFormat = "{0};\"{1}\";\"{2}\";{3};\"{4}\";\"{5}\"";

        internal const string mClpFormat = "{0}\t{1}\t{2}\t{3}\t{4}\t{5}";

        public string BusID;

        public CANFrame(ref string busID, uint canID, UInt64 data, byte len, bool isMasterFrame)
            : base(isMasterFrame)
        {
            this.BusID = busID;
            this.ID = canID;
            Data = new byte[len];
            for (int i = 0; i < len; i++)
            {
                // Takes bytes from the low end first, so 0x0201 with len 2 gives {0x01, 0x02}.
                Data[i] = (byte)(data & 0xff);
                data >>= 8;
            }
        }

        public CANFrame(ref string busID, uint canID, byte[] data, bool isMasterFrame)
            : base(isMasterFrame)
        {
            this.BusID = busID;
            this.ID = canID;
            this.Data = data;
        }

        public CANFrame(ref string busID, uint canID, byte[] data, byte len, bool isMasterFrame)
            : base(isMasterFrame)
        {
            this.BusID = busID;
            this.ID = canID;
            // The array is reused as is when the length matches; otherwise the first len bytes are
            // copied, which needs data.Length >= len.
            if (len == data.Length)
                this.Data = data;
            else
            {
                this.Data = new byte[len];
                Buffer.BlockCopy(data, 0, this.Data, 0, len);
            }
        }

        public string Address => $"{getRWIndicator()} {CANProvider.toCANIDString(ID)}";

        public uint ID { get; private set; }

        /// <summary>
        /// Removes only the extension flag, e.g. 0x80000123 gives 0x123.
        /// </summary>
        public uint RawID => ID & (CANProvider.CAN_EXT_FLAG - 1);

        public bool IsExtendedID => ((ID & CANProvider.CAN_EXT_FLAG) != 0);

        // --- M E T H O D ---

        /// <summary>CSVs the string.</summary>
        /// <returns>Returns a CSV formatted string of the frame</returns>
        public override string toCSV()
            => toString(mCSVFormat, '"');

        /// <summary>
        /// ToClipboard Strings
        /// </summary>
        /// <returns></returns>
        public override string toClipboard()
            => toString(mClpFormat, '\t');

        /// <summary>
        /// notallowedChar is passed to the ASCII column so the separator or quote character cannot
        /// break the output line.
        /// </summary>
        private string toString(string format, char notallowedChar)
            => string.Format(format, new object[]
            {
                getTimeStr(),
                BusID,
                Address,
                Data.Length,
                getDataStr(),
                getDataASCIIStr(notallowedChar)
            });

        /// <summary>Gets the length of the raw frame.</summary>
        /// <returns>Returns the raw frame length in bit's</returns>
        public int getRawFrameLength()
            => getRawFrameLength(ID, Data);

        /// <summary>Gets the length of the raw frame.</summary>
        /// <param name="canID">The identity.</param>
        /// <param name="data">The data.</param>
        /// <returns>Returns the raw frame length in bit's</returns>
        public static int getRawFrameLength(uint canID, byte[] data)
            => ((canID & CANProvider.CAN_EXT_FLAG) > 0 ? mRawFrame29BitMin : mRawFrame11BitMin) + (data.Length * 8);

    }
}
