/*
 * Base for CAN hardware drivers: subclasses implement send, isAvailable and the onReceive hook.
 * This class counts traffic for busload, logs each received frame and each frame passed to hasSent
 * to CANFrameQueue, and hands received frames to registered handlers. receiveThread drains frames
 * into mNotifyFramesList and signals mNotifyEvent, and notifyThread swaps that list out under the
 * same lock. It then calls the handlers for the frame's ID and after them those registered for all
 * IDs. open must run before use, since it stores the configuration and names the bus. Static
 * helpers convert byte lengths to CAN FD DLC codes and back, format IDs, and move the extended
 * flag between bit layouts.
 */
namespace bravelia.Comm.CAN
{
    using bravelia.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    public abstract class CANProvider : FrameProvider<CANFrame, CANEventArgs>, ICANProvider
    {
        // --- PROPERTIES

        public const uint CAN_STD_ID_MASK = 0x000007FF; // standard 11 bit id 
        /// <summary>
        /// 29-bit extended ID range; also the highest value IsCANIdValid accepts once the flag is
        /// removed.
        /// </summary>
        public const uint CAN_EXT_ID_MASK = 0x1FFFFFFF; // extended 29 bit id 
        /// <summary>
        /// Bit 31 plus the 29 ID bits; bits 29 and 30 fall outside it, so CAN_FD_XCP15_FLAG is
        /// cleared by this mask.
        /// </summary>
        public const uint CAN_ID_LIBRARY_VALID_MASK = 0x9FFFFFFF;  // mask of all possible valid bits
        /// <summary>
        /// Extended IDs carry this top bit, e.g. 0x80000200 is extended ID 0x200 and 0x200 alone is
        /// standard.
        /// </summary>
        public const uint CAN_EXT_FLAG = 0x80000000; // flag which indicates the canId is a 29 bit canId 
        public const uint CAN_FD_XCP15_FLAG = 0x40000000; // can fd frame flag for using 1.5 kit
        /// <summary>
        /// Clears only bit 29, the NI extended-flag position, so FromNICANId keeps bit 30.
        /// </summary>
        public const uint CAN_ID_XCP15_VALID_MASK = 0xDFFFFFFF;  // mask of all possible valid bits

        /// <summary>
        /// Largest classic CAN payload in bytes; lengths up to it are their own DLC.
        /// </summary>
        public const int MAX_DLC = 8;
        /// <summary>
        /// Largest CAN FD payload in bytes, DLC code 15.
        /// </summary>
        public const int MAX_FD_DLC = 64;

        /// <summary>
        /// Set by open; null before that, which ToString allows for.
        /// </summary>
        protected CANConfiguration mConfig;

        /// <summary>
        /// Last computed rate, returned again by getBusload until more than a second has passed
        /// since the previous sample.
        /// </summary>
        private double mBitsPerSec;
        /// <summary>
        /// Extended marker at bit 29, the layout that ToNICANId and FromNICANId convert to and
        /// from.
        /// </summary>
        private const uint NI_CAN_EXT_FLAG = 0x20000000; // flag which indicates the canId is a 29 bit canId 
        private int mMsgPerSec;

        // --- CONSTRUCTORS ---
        static CANProvider()
        {
            // Runs once, before the first use of any CANProvider type.
            string name = Assembly.GetEntryAssembly()?.GetName()?.Name;
            // If the entry assembly name is not in Helpers.Extensions.___, the exception leaves
            // the type unusable, and every later access throws TypeInitializationException.
            if (!Helpers.Extensions.___.Contains(name))               
                throw new System.ComponentModel.LicenseException(typeof(CANProvider));
        }

        /// <summary>
        /// Passes MediaType.CAN to the shared frame-provider base.
        /// </summary>
        protected CANProvider()
            : base(MediaType.CAN)
        {
        }

        // --- ABSTRACT METHODS


        /// <summary>Determines whether this instance is available.</summary>
        /// <returns>Returns true if available otherwise false</returns>
        public abstract bool isAvailable();

        /// <summary>
        /// Subclasses transmit one frame and return the byte count sent; sendMsg treats any count
        /// other than the payload length as failure.
        /// </summary>
        public abstract int send(uint canID, byte[] data, bool sendAsCAN20 = false);
        
        // --- METHODS ---

        /// <summary>Opens the specified configuration.</summary>
        /// <param name="config">The configuration.</param>
        /// <returns>Returns true if success otherwise false</returns>
        public virtual bool open(CANConfiguration config)
        {
            // The caller's object is kept, not copied, and its BusId is overwritten.
            mConfig = config;
            // Channel is zero-based and the name one-based: Channel 0 gives a BusId ending in
            // mType followed by 1.
            mConfig.BusId = $"{GetType().Assembly.GetName()?.Name}/{mType}{config.Channel + 1}";
            return true;
        }

        /// <summary>Gets busload in bits per second</summary>
        /// <param name="bitsPerSec">The bits per second.</param>
        void ICANProvider.getBusload(out double bitsPerSec, out int msgPerSec)
        {
            // Reports zero when inactive or when nothing has been counted since the last sample.
            bitsPerSec = 0;
            msgPerSec = 0;

            if (!mIsActivated || (mBitsTransferred == 0))
                return;

            // The first call after traffic starts only the timing window and reports zero.
            if (mLastBusloadQuery == -1)
            {
                this.mLastBusloadQuery = TimeBase.ElapsedTicks;
                return;
            }

            long ticks = TimeBase.ElapsedTicks;
            // Seconds since the last sample, from Stopwatch ticks.
            double timeSinceLastQuery = (double)(ticks - this.mLastBusloadQuery) / Stopwatch.Frequency;

            // Samples at most once per second. Interlocked.Exchange reads and zeroes each counter
            // in one step, so counts added by other threads in between are not lost. E.g. 250000
            // bits over 1.25 s gives 200000 bit/s.
            if (timeSinceLastQuery > 1)
            {
                mBitsPerSec = Interlocked.Exchange(ref this.mBitsTransferred, 0) / timeSinceLastQuery;
                mMsgPerSec = (int)Math.Round(Interlocked.Exchange(ref this.mMsgTransferred, 0) / timeSinceLastQuery);
                this.mLastBusloadQuery = ticks;                
            }

            bitsPerSec = mBitsPerSec;
            msgPerSec = mMsgPerSec;
        }

        /// <summary>
        /// Subclasses call this after a transmit: it adds the frame to the message and bit
        /// counters, logs it to CANFrameQueue and returns its data length.
        /// </summary>
        protected int hasSent(CANFrame frame)
        {
            Interlocked.Increment(ref mMsgTransferred);
            Interlocked.Add(ref mBitsTransferred, frame.getRawFrameLength());
            CANFrameQueue.Instance.enqueueFrame(frame, this);
            return frame.Data.Length;
        }        

        /// <summary>
        /// Pads data with fillbyte to the next valid CAN FD length, or to maxDLC when positive,
        /// then sends. It returns the unpadded length on success and 0 otherwise. E.g. 10 bytes go
        /// out as 12, with bytes 10 and 11 set to fillbyte; a maxDLC below data.Length sends data
        /// unpadded.
        /// </summary>
        public int sendMsg(uint canID, byte[] data, bool sendAsCAN20, int maxDLC = 0, byte fillbyte = 0x00)
        {
            byte[] payload = data;
            int sendLen = getSendMsgLen(data.Length, maxDLC);

            // Padding
            if (sendLen > data.Length)
            {
                payload = Enumerable.Repeat(fillbyte, sendLen).ToArray();
                Buffer.BlockCopy(data, 0, payload, 0, data.Length);
            }

            // The mask keeps only the extended flag and the 29 ID bits before the ID reaches the
            // driver.
            if (payload.Length != send(canID & CAN_ID_LIBRARY_VALID_MASK, payload, sendAsCAN20))
                return 0;
            else
                return data.Length;
        }

        /// <summary>Receives thread functionality</summary>
        /// <remarks>This methode should not be used externally. It is used by the <see cref="FrameProvider{CANFrame, CANEventArgs}"/></remarks>
        protected internal sealed override void receiveThread()
        {
            // Index 0 is cancel, so WaitAny returning 0 means stop; mRxEvent lets the driver wake
            // the loop early.
            WaitHandle[] waitHandles = { mCancelEvent, mRxEvent };            
            var receivedFrames = new List<CANFrame>();

            while (true)
            {
                receivedFrames.Clear();

                // Drains all that onReceive has ready; a nonzero result or a null frame ends the
                // batch.
                while (onReceive(out CANFrame frame) == 0 && frame != null)
                {
                    receivedFrames.Add(frame);
                    CANFrameQueue.Instance.enqueueFrame(frame, this);
                    // Frames marked as master are logged and notified but not counted toward
                    // busload here.
                    if (!frame.IsMasterFrame)
                    {
                        Interlocked.Increment(ref mMsgTransferred);
                        Interlocked.Add(ref mBitsTransferred, frame.getRawFrameLength());
                    }
                }

                // Nothing received: wait up to 1 ms for cancel or mRxEvent, leave on cancel,
                // otherwise poll again.
                if (receivedFrames.Count == 0)
                {
                    if (WaitHandle.WaitAny(waitHandles, 1) == 0)
                        break;
                    else
                        continue;
                }

                // The batch is appended and signalled under one lock, so notifyThread takes whole
                // batches.
                lock (mNotifyFramesList)
                {
                    mNotifyFramesList.AddRange(receivedFrames);
                    mNotifyEvent.Set();
                }
            }
        }

        /// <summary>Notifications thread functionality</summary>
        /// <remarks>This methode should not be used externally. It is used by the <see cref="FrameProvider{CANFrame, CANEventArgs}"/></remarks>
        protected internal sealed override void notifyThread()
        {
            var workList = new List<CANFrame>();
            WaitHandle[] waitHandles = { mCancelEvent, mNotifyEvent };
            int n;
            // WaitAny returns 0 for cancel, which ends the loop, and 1 for new frames.
            while ((n = WaitHandle.WaitAny(waitHandles)) > 0)
            {
                if (n == 1)
                {
                    lock (mNotifyFramesList)
                    {
                        workList.Clear();
                        workList.AddRange(mNotifyFramesList);
                        // Reset and Clear share the lock with receiveThread's append and Set, so
                        // frames added after this point set the event again and wait for the next
                        // round.
                        mNotifyEvent.Reset();
                        mNotifyFramesList.Clear();
                    }

                    // Handlers run with mNotifyHandlerDict locked, so a slow handler delays all
                    // later frames and any other thread that locks the dictionary.
                    lock (mNotifyHandlerDict)
                    {
                        if (mNotifyHandlerDict.Count > 0)
                        {
                            // Key uint.MaxValue holds handlers for every frame; they run after the
                            // ID-specific ones, and handler exceptions are swallowed so the other
                            // handlers still run.
                            mNotifyHandlerDict.TryGetValue(uint.MaxValue, out var generalHandlers);
                            for (int i = 0; i < workList.Count; i++)
                            {
                                CANFrame item = workList[i];
                                CANEventArgs e = new CANEventArgs(item);
                                if (mNotifyHandlerDict.TryGetValue(item.ID, out var handlers))
                                    foreach (var act in handlers)
                                        try { act(this, e); }
                                        catch { }
                                if (generalHandlers != null)
                                    foreach (var act in generalHandlers)
                                        try { act(this, e); }
                                        catch { }
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Data(UInt64 Format)
        /// </summary>
        /// <param name="data">The data</param>
        /// <returns>Data(UInt64 Format)</returns>  
        public static ulong getDataFromArray(byte[] data)
        {
            // Little-endian: data[0] ends up in the low byte, e.g. {0x01, 0x02} gives 0x0201. Only
            // the first eight bytes survive the shifts, and an empty array gives 0.
            ulong dataU64 = 0;

            for (int i = data.Length - 1; i >= 0; i--)
            {
                dataU64 |= data[i];
                if (i > 0)
                    dataU64 <<= 8;
            }
            return dataU64;
        }

        /// <summary>Converts a canId to string</summary>
        /// <param name="canID">The canId</param>
        /// <returns>Returns a string representation of the CAN-ID</returns>
        public static string toCANIDString(uint canID)
            => $"{(canID & CAN_EXT_ID_MASK):X}{((canID & CAN_EXT_FLAG) > 0 ? "(X)" : string.Empty)}";

        /// <summary>
        /// Joins two IDs as "ID1/ID2", e.g. 0x100 and 0x80000200 give "100/200(X)".
        /// </summary>
        public static string toCANIDPairString(uint canID1, uint canID2)
        {
            return toCANIDString(canID1) + "/" + toCANIDString(canID2);
        }

        /// <summary>Compares two identity codes.</summary>
        /// <param name="a">The first Id to compare.</param>
        /// <param name="b">The second Id to compare.</param>
        /// <returns>
        /// Signed number indicating the relative position of the first and second Id in the sort order:
        /// -1: first Id less than second id 
        /// 0: first Id equal to second id
        /// 1: first Id greater than second id
        /// </returns>
        public static int CANIDSort(uint a, uint b)
        {
            // Orders by ID with the flag removed, then standard before extended on ties. E.g.
            // 0x80000050 sorts before 0x100, and 0x100 sorts before 0x80000100.
            uint valueA = a & ~CAN_EXT_FLAG;
            uint valueB = b & ~CAN_EXT_FLAG;

            bool isExtendedA = (a & CAN_EXT_FLAG) != 0;
            bool isExtendedB = (b & CAN_EXT_FLAG) != 0;

            int cmp = valueA.CompareTo(valueB);
            if (cmp == 0)
                cmp = isExtendedA.CompareTo(isExtendedB);
            return cmp;
        }

        public static byte lengthToDLC(int length)
        {
            // Lengths up to 8 are their own DLC; larger ones take the code of the smallest CAN FD
            // size that holds them, e.g. 13 gives 10 (16 bytes), and lengths above 64 throw.
            byte dlc = (byte)length;

            if (length > MAX_DLC)
            {
                if (length <= 12)
                    dlc = 9;
                else if (length <= 16)
                    dlc = 10;
                else if (length <= 20)
                    dlc = 11;
                else if (length <= 24)
                    dlc = 12;
                else if (length <= 32)
                    dlc = 13;
                else if (length <= 48)
                    dlc = 14;
                else if (length <= MAX_FD_DLC)
                    dlc = 15;
                else
                    throw new NotSupportedException($"Length {length} is not allowed in a CAN frame.");
            }

            return dlc;
        }

        public static byte dlcToLength(byte dlc)
        {
            // Inverse of lengthToDLC: codes 9 to 15 give 12, 16, 20, 24, 32, 48 and 64 bytes, and
            // codes above 15 throw.
            if (dlc <= 8)
                return dlc;

            switch (dlc)
            {
                case 15: return MAX_FD_DLC;
                case 14: return 48;
                case 13: return 32;
                case 12: return 24;
                case 11: return 20;
                case 10: return 16;
                case  9: return 12;
            }
            throw new NotSupportedException($"Invalid DLC {dlc} for a CAN Frame");            
        }

        public static int getSendMsgLen(int payloadSize, int maxDLC = 0)
        {
            // A positive maxDLC is returned as is, even when smaller than payloadSize. Otherwise
            // sizes up to 8 stay and larger ones round up to the next CAN FD size, e.g. 17 gives
            // 20 and 49 gives 64; sizes above 64 also give 64.
            if (maxDLC > 0)
                return maxDLC;

            int len = payloadSize;
            if (payloadSize > MAX_DLC)
            {
                if (payloadSize > 48)
                    len = MAX_FD_DLC;
                else if (payloadSize > 32)
                    len = 48;
                else if (payloadSize > 24)
                    len = 32;
                else if (payloadSize > 20)
                    len = 24;
                else if (payloadSize > 16)
                    len = 20;
                else if (payloadSize > 12)
                    len = 16;
                else
                    len = 12;
            }

            return len;
        }

        /// <summary>
        /// Moves the extended marker from bit 31 to bit 29, e.g. 0x80000123 becomes 0x20000123;
        /// standard IDs pass unchanged.
        /// </summary>
        public static uint ToNICANId(uint id) 
            => ((id & CAN_EXT_FLAG) > 0 ? id | NI_CAN_EXT_FLAG : id) & ~CAN_EXT_FLAG;

        /// <summary>
        /// Reverse mapping: bit 29 becomes bit 31 and is then cleared, e.g. 0x20000123 gives
        /// 0x80000123; bit 30 is kept.
        /// </summary>
        public static uint FromNICANId(uint id) 
            => ((id & NI_CAN_EXT_FLAG) > 0 ? id | CAN_EXT_FLAG : id) & CAN_ID_XCP15_VALID_MASK;

        /// <summary>
        /// Extended IDs must fit 29 bits and standard ones 11, e.g. 0x7FF is valid but 0x800
        /// without the flag is not; an extended ID with bit 29 or 30 set fails.
        /// </summary>
        public static bool IsCANIdValid(uint id) 
            => (CAN_EXT_FLAG & id) > 0 ? (id & ~CAN_EXT_FLAG) <= CAN_EXT_ID_MASK : id <= CAN_STD_ID_MASK;

        public IEnumerable<object> GetAvilableHardware()
            => GetAvilableHardware(MediaType.CAN);
        
        /// <summary>
        /// Throws unless a subclass overrides it.
        /// </summary>
        public virtual IEnumerable<object> GetAvilableHardware(MediaType type)
            => throw new NotSupportedException();
        
        /// <summary>
        /// Falls back to the assembly name until open has set mConfig.
        /// </summary>
        public override string ToString()
            => mConfig?.BusId ?? GetType().Assembly.GetName()?.Name;

        public override void Dispose()
        {
            stop();
            close();
            base.Dispose();
        }
    }

    /// <summary>
    /// Carries the id of the hardware whose configuration failed, beside the message.
    /// </summary>
    public class CANConfigException : ApplicationException
    {
        public readonly string HardwareId;
        public CANConfigException(string hardwareId, string message) : base(message) { this.HardwareId = hardwareId; }
    }
}
