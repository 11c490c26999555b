/*
 * Base for LIN drivers, built like the CAN base: subclasses implement send and the onReceive hook.
 * receiveThread logs each received frame to LINFrameQueue, counts those not marked master and
 * batches them into mNotifyFramesList. notifyThread then hands each batch to handlers. Unlike the
 * CAN version it counts messages only, not bits, and waits on cancel alone while idle. It also
 * calls the handlers registered under ID 255 before the ID-specific ones.
 */
namespace bravelia.Comm.LIN
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;

    public abstract class LINProvider : FrameProvider<LINFrame, LINEventArgs>, ILINProvider
    {
        // --- PROPERTIES

        protected LINConfiguration mConfig;

        // --- ABSTRACT METHODS

        public abstract bool isAvailable();
        public abstract int send(byte id, byte[] data);

        protected LINProvider()
            : base(MediaType.LIN)
        {
        }

        /// <summary>Opens the specified configuration.</summary>
        /// <param name="config">The configuration.</param>
        /// <returns>Returns true if success otherwise false</returns>
        public virtual bool open(LINConfiguration config)
        {
            // The caller's config is stored by reference and its BusId overwritten; Channel 0
            // yields a name ending in 1.
            mConfig = config;
            mConfig.BusId = $"{GetType().Assembly.GetName()?.Name}/{mType}{config.Channel + 1}";
            return true;
        }

        /// <summary>
        /// Counts and logs a sent frame and returns its data length; no bit count is kept for LIN.
        /// </summary>
        protected int hasSent(LINFrame frame)
        {
            Interlocked.Increment(ref mMsgTransferred);
            LINFrameQueue.Instance.enqueueFrame(frame, this);
            return frame.Data.Length;
        }

        /// <summary>Receives thread functionality</summary>
        /// <remarks>This methode should not be used externally. It is used by the <see cref="FrameProvider{LINFrame, LINEventArgs}"/></remarks>
        protected internal sealed override void receiveThread()
        {
            var receivedFrames = new List<LINFrame>();

            while (true)
            {
                receivedFrames.Clear();

                // Drains all that onReceive has ready; a nonzero result or a null frame ends the
                // batch.
                while (onReceive(out LINFrame frame) == 0 && frame != null)
                {
                    LINFrameQueue.Instance.enqueueFrame(frame, this);
                    if (!frame.IsMasterFrame)
                        Interlocked.Increment(ref mMsgTransferred);
                    receivedFrames.Add(frame);
                }

                if (receivedFrames.Count == 0)
                {
                    // Idle: waits 1 ms on cancel only, so unlike the CAN loop no receive event can
                    // wake it early.
                    if (mCancelEvent.WaitOne(1))
                        break;
                    else
                        continue;
                }

                // Append and signal under one lock, so notifyThread takes whole batches.
                lock (mNotifyFramesList)
                {
                    mNotifyFramesList.AddRange(receivedFrames);
                    mNotifyEvent.Set();
                }
            }
        }

        /// <summary>Notifications thread functionality</summary>
        /// <remarks>This methode should not be used externally. It is used by the <see cref="FrameProvider{LINFrame, LINEventArgs}"/></remarks>
        protected internal sealed override void notifyThread()
        {
            var workList = new List<LINFrame>();
            WaitHandle[] waitHandles = { mCancelEvent ,mNotifyEvent };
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
                        mNotifyFramesList.Clear();
                    }

                    lock (mNotifyHandlerDict)
                    {
                        // Key 255 holds handlers for every frame. They run before the ID-specific
                        // ones while the dictionary stays locked, and their exceptions are
                        // swallowed.
                        mNotifyHandlerDict.TryGetValue(255, out var generalHandlers);
                        for (int i = 0; i < workList.Count; i++)
                        {
                            LINFrame item = workList[i];
                            LINEventArgs e = new LINEventArgs(item);
                            if (generalHandlers != null)
                                foreach (var act in generalHandlers)
                                    try { act(this, e); }
                                    catch { }
                            if (mNotifyHandlerDict.TryGetValue(item.ID, out var handlers))
                                foreach (var act in handlers)
                                    try { act(this, e); }
                                    catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hex without leading zeros, e.g. 0x0A gives "A".
        /// </summary>
        public static string toLINIDString(byte id)
            => id.ToString("X");

        public IEnumerable<object> GetAvilableHardware()
            => GetAvilableHardware(MediaType.LIN);

        public virtual IEnumerable<object> GetAvilableHardware(MediaType type)
            => throw new NotSupportedException();

        /// <summary>
        /// Falls back to the assembly name until open has set mConfig.
        /// </summary>
        public override string ToString()
            => mConfig?.BusId ?? GetType().Assembly.GetName()?.Name;
    }
}
