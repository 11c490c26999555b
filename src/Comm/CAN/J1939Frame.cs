namespace bravelia.Comm.CAN
{
    /// <summary>
    /// A CAN frame read as J1939, with the fields taken from the 29-bit ID.
    /// </summary>
    public sealed class J1939Frame : CANFrame
    {
        private new const string mCSVFormat = "{0};\"{1}\";\"{2}\";{3};{4};\"{5}\";{6};{7};{8};{9};\"{10}\";\"{11}\"";

        private new const string mClpFormat = "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}";

        //
        // Field		Bits	Description
        // Priority     3       determine which frame wins the arbitration and is transmitted first.The lower the numerical value, the higher the priority.
        // Reserved     1       
        // Data Page	1       toggles between different parameter group number definitions.Zero is the most common setting(First Data Page)
        // PDU Format	8       determines how to interpret the parameter group number
        // PDU Specific 8       In PDU1 format, destination address.In PDU2 format, group extension
        // Source Address	8	identifies the source of the message. Addresses are uniquely assigned to equipment by the SAE.
        // Data		    0-64	1 or more bytes of broadcast data, as defined by a PGN.
        //
        // MSB ------------------------------------------------------------------- LSB
        // Bit	28	27	26	25	24	23	22	21	20	19	18	17	16	15	14	13	12	11	10	9	8	7	6	5	4	3	2	1	0
        // A        Priority                E	DP  PF[7..0]    PS[7..0]   SA[7..0]
        // B        Priority                E	DP	PF[7..0]    DA[7..0]   SA[7..0]
        // PF=PDU Format, PS=PDU Specific, SA=Source Address, DA=Destination Address, DP=data page, E=Extended Data Page

        private const int BITPOS_PRIO = 26;
        internal const int BITPOS_EDP = 25;
        private const int BITPOS_DP = 24;
        private const int BITPOS_PF = 16;
        private const int BITPOS_PS = 8;
        private const int MASK_PRIO = 7;
        /// <summary>
        /// 18 bits taken from bit 8: EDP, DP, PF and PS together (PS in PDU2 only).
        /// </summary>
        private const int MASK_PGN = 0x3FFFF;
        // Ranges of the leftmost byte of the PDU format
        private const byte PDU_FMT_DELIMITER = 240;
        private const int INVALID_ADDRESS = 254;    /* Null source address */
        private const int BROADCAST_ADDRESS = 255;

        /// <summary>
        /// The new frame shares the same data array as the source frame.
        /// </summary>
        public J1939Frame(CANFrame frame)
           : base(ref frame.BusID, frame.ID, frame.Data, frame.IsMasterFrame)
        {
        }

        public byte Priority => getPriority(ID);

        public byte ExDataPage => getExDataPage(ID);

        public byte DataPage => getDataPage(ID);

        public J1939PDUFormat PDUFormat => getPDUFormat(ID);

        public byte PDUSpecific => getPDUSpecific(ID);

        public uint PGN => getPGN(ID);

        public byte SourceAddress => getSourceAddress(ID);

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

        private string toString(string format, char notAllowedChar)
            => string.Format(format, new object[]
            {
            getTimeStr(),
            BusID,
            (ID & CANProvider.CAN_EXT_ID_MASK).ToString("X"),
            Priority,
            DataPage,
            PDUFormat,
            PDUSpecific,
            PGN,
            SourceAddress,
            Data.Length,
            getDataStr(),
            getDataASCIIStr(notAllowedChar)
            });

        internal static byte getPriority(uint id)
            => (byte)((id >> BITPOS_PRIO) & MASK_PRIO);

        internal static byte getExDataPage(uint id)
            => (byte)((id >> BITPOS_EDP) & 0x01);

        internal static byte getDataPage(uint id)
            => (byte)((id >> BITPOS_DP) & 0x01);

        internal static J1939PDUFormat getPDUFormat(uint id)
            => ((byte)((id >> BITPOS_PF) & 0xFF) >= PDU_FMT_DELIMITER) ? J1939PDUFormat.PDU2 : J1939PDUFormat.PDU1;

        internal static byte getPDUSpecific(uint id)
            => (byte)((id >> BITPOS_PS) & 0xFF);

        internal static uint getPGN(uint id)
            => (id >> BITPOS_PS) & ((getPDUFormat(id) == J1939PDUFormat.PDU1) ? (MASK_PGN & ~0xFFu) : MASK_PGN);

        internal static byte getSourceAddress(uint id)
            => (byte)(id & 0xFF);
    }
}

namespace bravelia.Comm.CAN
{
    /// <summary>
    /// PDU1: PDU specific is a destination address; PDU2 (PDU format 240 and up): a group extension.
    /// </summary>
    public enum J1939PDUFormat
    {
        PDU1,
        PDU2
    }
}
