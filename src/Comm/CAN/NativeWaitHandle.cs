/*
 * Wraps an existing OS wait handle so managed code can wait on it; with ownsHandle false,
 * disposing this wrapper never closes the handle.
 */
namespace bravelia.Comm.CAN
{
    using Microsoft.Win32.SafeHandles;
    using System;
    using System.Threading;

    public sealed class NativeWaitHandle : WaitHandle
    {
        public NativeWaitHandle(IntPtr handle)
        {
            this.SafeWaitHandle = new SafeWaitHandle(handle, false);
        }

        public NativeWaitHandle(int handle)
            : this(new IntPtr(handle))
        {
        }
    }
}
