/*
 * Holds the settings for opening one CAN channel, in a form XmlSerializer writes mostly as
 * attributes. It covers the channel, CAN standard, nominal and FD data-phase bit rates or an
 * explicit timing set, the hardware type, the bus name, and the COM port settings for serial
 * ELM327 adapters. A field whose value equals its DefaultValue is left out of the XML. On reading,
 * a missing attribute keeps the field initializer, so each attribute and its initializer must stay
 * equal. CANEventArgs wraps one frame for event handlers.
 */
namespace bravelia.Comm.CAN
{
    using System;

    public class CANEventArgs : EventArgs
    {
        public readonly CANFrame Frame;
        public CANEventArgs(CANFrame frame)  { this.Frame = frame; }
    }

    public class CANConfiguration
    {
        private const string DEFAULT_COMPORT_CFG = "9600,8,N,1";

        /// <summary>
        /// Four integer timing values for one bit-rate phase; being a struct, assigning it copies
        /// all four fields.
        /// </summary>
        public struct BitRatePar
        {
            [System.Xml.Serialization.XmlAttribute]
            public int Brp;

            [System.Xml.Serialization.XmlAttribute]
            public int TSeg1;

            [System.Xml.Serialization.XmlAttribute]
            public int TSeg2;

            [System.Xml.Serialization.XmlAttribute]
            public int Sjw;
        }

        public sealed class BitRateConfig
        {
            [System.Xml.Serialization.XmlAttribute]
            [System.ComponentModel.DefaultValue(0)]
            public int Clock;

            public BitRatePar Nominal;
            public BitRatePar Data;

            [System.Xml.Serialization.XmlAttribute]
            [System.ComponentModel.DefaultValue(false)]
            public bool NonISO;

            public BitRateConfig() { }
            /// <summary>
            /// Copies field by field; Nominal and Data are structs, so the new object shares no
            /// timing values with src, and a null src throws NullReferenceException.
            /// </summary>
            public BitRateConfig(BitRateConfig src)
            {
                Clock   = src.Clock;
                NonISO  = src.NonISO;
                Nominal = src.Nominal;
                Data    = src.Data;
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(0)]
        public int Channel = 0;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(CANStandard.CAN20AB)]
        public CANStandard Mode = CANStandard.CAN20AB;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(CANBaudrate.NotSet)]
        public CANBaudrate Baudrate = CANBaudrate.NotSet;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(CANFDBaudrate.NotUsed)]
        public CANFDBaudrate BaudrateFD = CANFDBaudrate.NotUsed;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(0)]
        public int HardwareType = 0;

        /// <summary>
        /// Written as a child element, since it is a class; null means no explicit timing set, and
        /// only the channel-and-timing constructor fills it.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public CANConfiguration.BitRateConfig FDBitRateConfig;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(null)]
        public string BusId = null;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(null)]
        public string COMPort = null;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(DEFAULT_COMPORT_CFG)]
        public string COMPortConfig = DEFAULT_COMPORT_CFG;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(0)]
        public int ELM327Protocol = 0;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool ELM327Monitor = false;

        [System.Xml.Serialization.XmlAttribute]
        [System.ComponentModel.DefaultValue(200)]
        public int ELM327CmdTimeout = 200;

        [System.ComponentModel.DefaultValue(null)]
        public object Tag { get; set; }

        #region Ctor
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; a call with no arguments
        /// binds here rather than to the all-optional overload below, with the same resulting
        /// values.
        /// </summary>
        public CANConfiguration() { }

        public CANConfiguration(int channel = 0, CANBaudrate baudrate = CANBaudrate.NotSet, CANFDBaudrate baudrateFD = CANFDBaudrate.NotUsed)
        {
            this.Channel = channel;
            this.Baudrate = baudrate;
            this.BaudrateFD = baudrateFD;
        }

        /// <summary>
        /// Leaves Baudrate NotSet and BaudrateFD NotUsed, so cfg is the only bit-rate information;
        /// cfg is stored by reference, so later changes to it show here.
        /// </summary>
        public CANConfiguration(int channel, CANConfiguration.BitRateConfig cfg)
        {
            this.Channel = channel;
            this.FDBitRateConfig = cfg;
        }

        /// <summary>
        /// Serial ELM327 setup; Channel and the CAN bit-rate fields keep their defaults, and the
        /// protocol default 6 differs from the XML default 0, so it is always written out.
        /// </summary>
        public CANConfiguration(string comPort, bool monitor = true, int cmdTimeout = 200, int elm327Protocol = 6)
        {
            this.COMPort = comPort;
            this.ELM327Monitor = monitor;
            this.ELM327CmdTimeout = cmdTimeout;
            this.ELM327Protocol = elm327Protocol;
        }
        #endregion
    }

}

namespace bravelia.Comm.CAN
{
    /// <summary>
    /// Classic CAN or CAN FD framing; CAN20AB is the default Mode.
    /// </summary>
    public enum CANStandard
    {
        CAN20AB,
        CANFD
    }

    /// <summary>Nominal bit rate in bit/s.</summary>
    public enum CANBaudrate
    {
        /// <summary>
        /// Zero means no nominal rate chosen; the other values are the rates themselves.
        /// </summary>
        NotSet = 0,
        Baud125k = 125000,
        Baud250k = 250000,
        Baud500k = 500000,
        Baud1M = 1000000
    }

    /// <summary>CAN FD data-phase bit rate in bit/s.</summary>
    public enum CANFDBaudrate
    {
        NotUsed = 0,
        Baud2M = 2000000,
        Baud4M = 4000000,
        Baud5M = 5000000
    }
}
