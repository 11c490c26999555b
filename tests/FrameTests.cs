/*
 * Checks CAN frame construction and raw length, J1939 field decoding and CSV line, that a CAN
 * frame's CSV line fails at the licence check, and that CANConfiguration survives an XML round
 * trip with defaults left out.
 */
using bravelia.ASAP2If.Properties;
using bravelia.Comm.CAN;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Xunit;

// The frame logs and Settings.Default are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bravelia.Tests
{
    public class FrameTests
    {
        [Fact]
        public void CANFrameFromUInt64AndFromArray()
        {
            string bus = "Bus1";
            var fromU64 = new CANFrame(ref bus, 0x123, 0x0201UL, 2, true);
            // The UInt64 payload is laid out low byte first: 0x0201 with length 2 gives 01 02.
            Assert.Equal(new byte[] { 0x01, 0x02 }, fromU64.Data);
            Assert.False(fromU64.IsExtendedID);
            // Written as a fixed part plus 16, the bits of two data bytes.
            Assert.Equal(44 + 16, fromU64.getRawFrameLength());

            var fromArray = new CANFrame(ref bus, 0x80000123, new byte[] { 1, 2, 3, 4 }, 2, false);
            Assert.Equal(new byte[] { 1, 2 }, fromArray.Data);
            // Bit 31 of 0x80000123 marks an extended ID; RawID drops it, and length 2 keeps only
            // the first two of the four bytes.
            Assert.Equal(0x123u, fromArray.RawID);
            Assert.True(fromArray.IsExtendedID);
            Assert.Equal(64 + 16, fromArray.getRawFrameLength());
        }

        [Fact]
        public void J1939FieldsAndCSVLine()
        {
            string bus = "Bus1";
            var frame = new J1939Frame(new CANFrame(ref bus, 0x98FEF100, new byte[] { 0x41, 0x0A, 0x22 }, false));
            // Without bit 31 the ID is 0x18FEF100; J1939 puts the priority in bits 26 to 28, here
            // 6, and PDU format 0xFE is at least 0xF0, so it is PDU2 and the PGN includes 0xF1.
            Assert.Equal(6, frame.Priority);
            Assert.Equal(J1939PDUFormat.PDU2, frame.PDUFormat);
            Assert.Equal(0xFEF1u, frame.PGN);
            // PDU1: the PDU specific byte is a destination address and not part of the PGN.
            var request = new J1939Frame(new CANFrame(ref bus, 0x98EA21F9, new byte[] { 0 }, false));
            Assert.Equal(J1939PDUFormat.PDU1, request.PDUFormat);
            Assert.Equal(0xEA00u, request.PGN);

            // Saved and restored by hand since Settings.Default is shared and this class has no
            // Dispose to reload it.
            int decimals = Settings.Default.LogTimeDecimalCount;
            try
            {
                // The time is formatted with the current culture, hence [.,] in the pattern.
                Settings.Default.LogTimeDecimalCount = 5;
                // The quote is the CSV's own character, so the ASCII column shows it as '.'.
                Assert.Matches(@"^\d+[.,]\d{5};""Bus1"";""18FEF100"";6;0;""PDU2"";241;65265;0;3;""41 0A 22"";""A..""$", frame.toCSV());
            }
            finally
            {
                Settings.Default.LogTimeDecimalCount = decimals;
            }
        }

        [Fact]
        public void CANFrameCSVLineStopsAtTheLicenceCheck()
        {
            string bus = "Bus1";
            var frame = new CANFrame(ref bus, 0x100, new byte[] { 1 }, true);
            var ex = Assert.Throws<TypeInitializationException>(() => frame.toCSV());
            // The failure comes from a type initializer, so LicenseException arrives wrapped in
            // TypeInitializationException.
            Assert.IsType<LicenseException>(ex.InnerException);
        }

        [Fact]
        public void CANConfigurationXmlRoundTripLeavesDefaultsOut()
        {
            var serializer = new XmlSerializer(typeof(CANConfiguration));
            var writer = new StringWriter();
            serializer.Serialize(writer, new CANConfiguration(1, CANBaudrate.Baud500k));
            string xml = writer.ToString();
            Assert.Contains("Channel=\"1\"", xml);
            Assert.Contains("Baudrate=\"Baud500k\"", xml);
            // Mode, COMPortConfig and ELM327CmdTimeout hold their defaults, so they are absent.
            Assert.DoesNotContain("Mode", xml);
            Assert.DoesNotContain("COMPortConfig", xml);
            Assert.DoesNotContain("ELM327CmdTimeout", xml);

            var read = (CANConfiguration)serializer.Deserialize(new StringReader(xml));
            Assert.Equal(1, read.Channel);
            Assert.Equal(CANBaudrate.Baud500k, read.Baudrate);
            // Fields left out of the XML come back from their initializers.
            Assert.Equal("9600,8,N,1", read.COMPortConfig);
            Assert.Equal(200, read.ELM327CmdTimeout);
        }
    }
}
