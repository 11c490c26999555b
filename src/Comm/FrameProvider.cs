namespace bravelia.Comm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Base of the bus providers: runs the driver's receive and notify loops on their own threads
    /// and keeps the registered clients.
    /// </summary>
    public abstract class FrameProvider<TFrame, TEventArgs> where TFrame : Frame where TEventArgs : EventArgs
    {
        // --- PROPERTIES

        /// <summary>Last UniqueBusID handed out.</summary>
        private static int mLastBusID;

        protected readonly MediaType mType;
        protected volatile bool mIsActivated;
        protected long mMsgTransferred;
        protected long mBitsTransferred;
        /// <summary>Time base ticks of the last busload query; -1 until the first one.</summary>
        protected long mLastBusloadQuery = -1;
        protected readonly ManualResetEvent mCancelEvent = new ManualResetEvent(false);
        /// <summary>Wakes the receive loop; a driver may replace it by its own receive event.</summary>
        protected WaitHandle mRxEvent = new AutoResetEvent(false);
        protected readonly AutoResetEvent mNotifyEvent = new AutoResetEvent(false);
        protected readonly List<TFrame> mNotifyFramesList = new List<TFrame>();
        /// <summary>Handlers by frame ID; the catch-all key is uint.MaxValue for CAN and 255 for LIN.</summary>
        protected readonly Dictionary<uint, List<EventHandler<TEventArgs>>> mNotifyHandlerDict = new Dictionary<uint, List<EventHandler<TEventArgs>>>();

        private Thread mReceiveThread;
        private Thread mNotifyThread;

        // --- CONSTRUCTORS ---

        protected FrameProvider(MediaType type)
        {
            mType = type;
        }

        /// <summary>Differs for each provider; the frame logs key their latest frames with it.</summary>
        public byte UniqueBusID { get; } = (byte)Interlocked.Increment(ref mLastBusID);

        public int ClientCount
        {
            get
            {
                lock (mNotifyHandlerDict)
                    return mNotifyHandlerDict.Values.SelectMany(handlers => handlers).Distinct().Count();
            }
        }

        // --- ABSTRACT METHODS

        /// <summary>Gets the next received frame.</summary>
        /// <returns>Returns 0 with a frame while frames wait</returns>
        protected abstract int onReceive(out TFrame frame);

        protected internal abstract void receiveThread();

        protected internal abstract void notifyThread();

        public abstract void close();

        // --- METHODS ---

        /// <summary>Starts the receive and notify threads.</summary>
        public void start()
        {
            if (mIsActivated)
                return;
            mCancelEvent.Reset();
            mReceiveThread = new Thread(receiveThread) { IsBackground = true };
            mNotifyThread = new Thread(notifyThread) { IsBackground = true };
            mReceiveThread.Start();
            mNotifyThread.Start();
            mIsActivated = true;
        }

        /// <summary>Stops the receive and notify threads and waits for them.</summary>
        public void stop()
        {
            mCancelEvent.Set();
            mReceiveThread?.Join();
            mNotifyThread?.Join();
            mReceiveThread = mNotifyThread = null;
            mIsActivated = false;
        }

        public virtual void Dispose()
            => stop();

        /// <summary>Registers a handler for every frame.</summary>
        public void registerClient(EventHandler<TEventArgs> handler)
            => registerClient(mType == MediaType.CAN ? uint.MaxValue : 255, handler);

        public void registerClient(uint id, EventHandler<TEventArgs> handler)
        {
            lock (mNotifyHandlerDict)
            {
                if (!mNotifyHandlerDict.TryGetValue(id, out var handlers))
                    mNotifyHandlerDict[id] = handlers = new List<EventHandler<TEventArgs>>();
                handlers.Add(handler);
            }
        }

        public void registerClient(IEnumerable<uint> ids, EventHandler<TEventArgs> handler)
        {
            foreach (var id in ids)
                registerClient(id, handler);
        }

        /// <summary>Removes the handler from every key.</summary>
        public void unregisterClient(EventHandler<TEventArgs> handler)
        {
            lock (mNotifyHandlerDict)
                foreach (var id in mNotifyHandlerDict.Keys.ToList())
                    if (mNotifyHandlerDict[id].RemoveAll(h => h == handler) > 0 && mNotifyHandlerDict[id].Count == 0)
                        mNotifyHandlerDict.Remove(id);
        }
    }
}
