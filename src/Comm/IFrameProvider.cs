/*
 * Contract for bus providers that deliver frames as events: clients register for all frames or for
 * chosen IDs, unregister and close, and MediaType tells CAN hardware from LIN.
 */
namespace bravelia.Comm
{
    using System;
    using System.Collections.Generic;

    public interface IFrameProvider<T> : IDisposable where T : EventArgs
    {
        void registerClient(EventHandler<T> handler);
        void registerClient(uint Id, EventHandler<T> handler);
        void registerClient(IEnumerable<uint> Ids, EventHandler<T> handler);
        
        void unregisterClient(EventHandler<T> handler);
        int ClientCount { get; }

        void close();
        IEnumerable<object> GetAvilableHardware(MediaType type);
    }

    public enum MediaType
    {
        CAN, 
        LIN
    }
}
