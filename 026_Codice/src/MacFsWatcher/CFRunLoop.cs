/*
 * Wraps a CoreFoundation run loop reference and counts its references: Current retains the calling
 * thread's loop, and Dispose or the finalizer releases that reference once. Run blocks the calling
 * thread in that thread's own loop until the loop is stopped. Stop acts on the wrapped handle, so
 * one thread can run a loop while another thread stops it.
 */
using System;
using System.Runtime.InteropServices;

namespace MacFsWatcher
{
    public class CFRunLoop : IDisposable
    {
        IntPtr handle;

        public static CFRunLoop Current
        {
            get
            {
                // Each read creates a new wrapper and takes a new retain, so each wrapper must be
                // disposed.
                return new CFRunLoop(CFRunLoopGetCurrent());
            }
        }

        public void Run()
        {
            // CFRunLoopRun takes no argument, so this runs the calling thread's loop and not
            // necessarily the wrapped handle.
            CFRunLoopRun();
        }

        public void Stop()
        {
            CFRunLoopStop(handle);
        }

        internal CFRunLoop(IntPtr handle)
            : this(handle, false)
        {
        }

        /// <summary>
        /// When owns is false, the caller keeps its own reference and the wrapper takes one more
        /// with CFRetain; when owns is true, the wrapper adopts the reference as it is.
        /// </summary>
        internal CFRunLoop(IntPtr handle, bool owns)
        {
            if (!owns)
                CFObject.CFRetain(handle);
            this.handle = handle;
        }

        ~CFRunLoop()
        {
            Dispose(false);
        }

        public IntPtr Handle { get { return handle; } }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The handle is zeroed after release, so a repeated Dispose call does nothing.
            if (handle == IntPtr.Zero)
                return;

            CFObject.CFRelease(handle);
            handle = IntPtr.Zero;
        }

        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        static extern IntPtr CFRunLoopGetCurrent();
        
        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        static extern void CFRunLoopRun();

        [DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
        static extern void CFRunLoopStop(IntPtr rl);
    }
}
