namespace bravelia.Comm
{
    using bravelia.Helpers;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Base of all bus frames: direction, payload and the time it was made on the shared time base.
    /// </summary>
    public abstract class Frame
    {
        /// <summary>Ticks of the shared time base when the frame was made.</summary>
        private readonly long mTimeStamp = TimeBase.ElapsedTicks;

        protected Frame(bool isMasterFrame)
        {
            this.IsMasterFrame = isMasterFrame;
        }

        /// <summary>True for sent commands, false for responses.</summary>
        public bool IsMasterFrame { get; private set; }

        public byte[] Data { get; protected set; }

        // --- M E T H O D ---

        public abstract string toCSV();

        public abstract string toClipboard();

        /// <summary>
        /// Seconds since the time base started, with Settings.Default.LogTimeDecimalCount decimals.
        /// </summary>
        public string getTimeStr()
            => ((double)mTimeStamp / Stopwatch.Frequency).ToString("F" + ASAP2If.Properties.Settings.Default.LogTimeDecimalCount);

        /// <summary>
        /// "W" for master frames (sent commands), "R" for responses.
        /// </summary>
        public string getRWIndicator()
            => IsMasterFrame ? "W" : "R";

        /// <summary>
        /// Two-digit hex bytes separated by spaces, e.g. {0x01, 0xAB} gives "01 AB".
        /// </summary>
        public string getDataStr()
            => string.Join(" ", Data.Select(b => b.ToString("X2")));

        /// <summary>
        /// Printable ASCII as it is; other bytes and notAllowedChar become '.'.
        /// </summary>
        public string getDataASCIIStr(char notAllowedChar)
            => new string(Data.Select(b => (b >= 0x20 && b < 0x7F && b != notAllowedChar) ? (char)b : '.').ToArray());
    }
}
