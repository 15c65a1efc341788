/*
 * Wraps the macOS FSEvents API. FSEventStream creates a native stream for one directory, and its
 * native callback turns each batch of raw events into FSEvent values that it publishes through the
 * Events event, on the thread that runs the loop the stream is scheduled on. A caller builds the
 * stream, subscribes to Events, schedules it with ScheduleWithRunLoop, calls Start and runs that
 * loop; Stop, Invalidate and Dispose then end it. SafeCreateHandle frees CoreFoundation objects
 * with CFRelease, and SafeEventStreamHandle invalidates and then releases the stream.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Diagnostics;
using System.Linq.Expressions;
using Codice.LogWrapper;

using System.ComponentModel;

namespace MacFsWatcher
{
    public class FSEventStream : IDisposable
    {
        /// <summary>
        /// An all-ones event id that asks FSEvents for events from the moment of creation on, not
        /// for past history.
        /// </summary>
        const ulong kFSEventStreamEventIdSinceNow = 0xFFFFFFFFFFFFFFFF;

        /// <summary>
        /// Owns the native stream. The handle is invalid when zero and closed after Dispose, and
        /// CheckDisposed uses both states to refuse further calls.
        /// </summary>
        SafeEventStreamHandle handle;

        // keep callback alive to avoid being garbage collected
        FSEventStreamCallback eventsCallback;

        /// <summary>
        /// Only pathsToWatch[0] is watched; any further paths are ignored. Each failed native step
        /// throws, so a successfully built object always holds a valid stream handle.
        /// </summary>
        public FSEventStream(
            string[] pathsToWatch,
            TimeSpan latency,
            FSEventStreamCreateFlags createFlags)
        {
            if (pathsToWatch == null)
            {
                throw new ArgumentNullException("pathsToWatch");
            }

            // An empty array gets the same ArgumentNullException as null, because it has no first
            // path to watch.
            if (pathsToWatch.Length == 0)
            {
                throw new ArgumentNullException("pathsToWatch");
            }

            var path = pathsToWatch[0];

            var pathToWatch = CFString.CFStringCreateWithCString(path);

            if (pathToWatch.IsInvalid)
            {
                var lastError = Marshal.GetLastWin32Error();
                throw new Win32Exception(lastError, "Error creating CFString from path");
            }

            // CFArray must contain CFStrings
            var pathsArray = CFArray.CFArrayCreate(
                new IntPtr[] { pathToWatch.DangerousGetHandle() },
                (UIntPtr)1
            );

            // On failure the string is disposed before the throw, since nothing else refers to it.
            if (pathsArray.IsInvalid)
            {
                pathToWatch.Dispose();
                var lastError = Marshal.GetLastWin32Error();
                throw new Win32Exception(lastError, "Error creating CFArray from path");
            }

            // SetupCallback must run first, because FSEventStreamCreate receives the delegate from
            // eventsCallback and that field keeps the delegate reachable as long as this object
            // lives.
            SetupCallback();
            // latency.TotalSeconds turns the TimeSpan into the double seconds the API expects; for
            // example, 1 ms becomes 0.001.
            this.handle = FSEventStreamCreate(
                this.eventsCallback,
                pathsArray,
                kFSEventStreamEventIdSinceNow,
                latency.TotalSeconds,
                createFlags);

            if (this.handle.IsInvalid)
            {
                throw new Exception("Unable to create FSEventStream");
            }
        }

        /// <summary>
        /// On the finalizer path the handle is still disposed, even if Dispose was never called.
        /// </summary>
        ~FSEventStream()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the explicit path and the finalizer path dispose the handle. The null check covers
        /// a constructor that threw before the handle was assigned, which the finalizer still sees.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.handle != null)
                this.handle.Dispose();
        }

        /// <summary>
        /// Guards Start, Stop, ScheduleWithRunLoop and Invalidate: a zero handle, or one already
        /// closed by Dispose, throws ObjectDisposedException.
        /// </summary>
        void CheckDisposed()
        {
            if (handle.IsInvalid || handle.IsClosed)
                throw new ObjectDisposedException("this");
        }

        #region FSEventStream.cs Callback delegate and C# method

        // define the unmanaged method
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal unsafe delegate void FSEventStreamCallback(IntPtr streamReference,
                IntPtr clientCallBackInfo,
                IntPtr numEvents,
                byte** eventPaths,
                FSEventStreamEventFlags* eventFlags,
                ulong* eventIds);       

        /// <summary>
        /// The native callback for one batch. numEvents counts the entries of three parallel
        /// arrays, where index i holds the path pointer, the flags and the id of the same event. It
        /// copies them into FSEvent values and raises Events once for the whole batch.
        /// </summary>
        unsafe void FileSystemEventCallback(
            IntPtr streamRef,
            IntPtr clientCallBackInfo,
            IntPtr numEvents,
            byte** eventPaths,
            FSEventStreamEventFlags* eventFlags,
            ulong* eventIds)
        {
            var numEventsInt = (int)numEvents;
            // An empty batch raises no event.
            if (numEventsInt == 0)
            {
                return;
            }

            FSEvent[] events = new FSEvent[numEventsInt];
            for(int i = 0; i < events.Length; i++)
            {
                byte* eventPath = *(eventPaths + i);

                Debug.Assert(eventPath != null);

                events[i].Id = eventIds[i];
                events[i].Flags = eventFlags[i];

                // The path is copied into a managed string, so nothing refers to the native buffer
                // after the callback returns.
                events[i].Path = Marshal.PtrToStringAuto(new IntPtr(eventPath));
            }

            // Notify
            OnEvents(events);
        }

        unsafe void SetupCallback()
        {
            this.eventsCallback = new FSEventStreamCallback(this.FileSystemEventCallback);
        }
        #endregion

        #region FSEventStream.cs .NET Event publisher

        // define the .NET event publisher
        public delegate void FSEventStreamEventsHandler(object sender, FSEventStreamEventsArgs args);

        /// <summary>
        /// Raised once per native batch, carrying every event of that batch.
        /// </summary>
        public event FSEventStreamEventsHandler Events;

        protected virtual void OnEvents(FSEvent[] events)
        {
            // Copying the delegate to a local means a subscriber removed on another thread cannot
            // turn it null between the check and the call.
            FSEventStreamEventsHandler ev = Events;
            if (ev != null)
            {
                // Notifications
                ev(this, new FSEventStreamEventsArgs(events));
            }
        }

        /// <summary>
        /// Returns the native result of starting the stream. Call it after ScheduleWithRunLoop so
        /// events have a loop to be delivered on.
        /// </summary>
        public bool Start()
        {
            CheckDisposed();
            return FSEventStreamStart(handle.DangerousGetHandle());
        }

        /// <summary>
        /// Stops event delivery without invalidating or releasing the stream.
        /// </summary>
        public void Stop()
        {
            CheckDisposed();
            FSEventStreamStop(handle.DangerousGetHandle());
        }

        /// <summary>
        /// Schedules the stream on the given loop in the default mode, using the shared
        /// kCFRunLoopDefaultMode string. That loop must then be run for the callback to fire.
        /// </summary>
        public void ScheduleWithRunLoop(CFRunLoop runLoop)
        {
            CheckDisposed();
            FSEventStreamScheduleWithRunLoop(handle, runLoop.Handle, kCFRunLoopDefaultMode);
        }

        /// <summary>
        /// Unschedules the stream from its run loops; the handle stays open until Dispose.
        /// </summary>
        public void Invalidate()
        {
            CheckDisposed();
            FSEventStreamInvalidate(handle.DangerousGetHandle());
        }
            
        #endregion

        #region FSEventStream.cs P/Invoke methods
        /// <summary>
        /// A CFString, created once per process, whose text is the default mode's name; every
        /// stream shares it for scheduling.
        /// </summary>
        static SafeCreateHandle kCFRunLoopDefaultMode =
            CFString.CFStringCreateWithCString("kCFRunLoopDefaultMode");

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices", ExactSpelling=true)]
        static extern SafeEventStreamHandle FSEventStreamCreate(
            IntPtr allocator,
            FSEventStreamCallback cb,
            IntPtr context,
            SafeCreateHandle pathsToWatch,
            ulong sinceWhen,
            double latency,
            FSEventStreamCreateFlags flags);
        
        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices", ExactSpelling=true)]
        static extern bool FSEventStreamStart(IntPtr handle);
        
        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices", ExactSpelling=true)]
        static extern void FSEventStreamStop(IntPtr handle);
               
        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices", ExactSpelling=true)]
        internal static extern void FSEventStreamScheduleWithRunLoop(
            SafeEventStreamHandle streamRef, 
            IntPtr runLoop,
            SafeCreateHandle runLoopMode);

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices", ExactSpelling=true)]
        static extern void FSEventStreamInvalidate(IntPtr handle);

        #endregion

        /// <summary>
        /// Passes a zero allocator and a zero context, so clientCallBackInfo reaches the callback
        /// as zero.
        /// </summary>
        unsafe static SafeEventStreamHandle FSEventStreamCreate(       
            FSEventStreamCallback cb,
            SafeCreateHandle pathsToWatch,
            ulong sinceWhen,
            double latency,
            FSEventStreamCreateFlags flags)
        {
            return FSEventStreamCreate(
                IntPtr.Zero,
                cb,
                IntPtr.Zero,
                pathsToWatch,
                sinceWhen,
                latency,
                flags);
        }
    }

    /// <summary>
    /// Event data for one batch; Events is the array built in the callback, exposed as it is.
    /// </summary>
    public sealed class FSEventStreamEventsArgs : EventArgs
    {
        public FSEvent[] Events { get; private set; }

        internal FSEventStreamEventsArgs(FSEvent[] events)
        {
            Events = events;
        }
    }

    /// <summary>
    /// Owns a CoreFoundation object returned by a create call. The runtime calls ReleaseHandle,
    /// which runs CFRelease, once and only for a nonzero handle.
    /// </summary>
    public sealed class SafeCreateHandle : SafeHandle
    {
        /// <summary>
        /// P/Invoke marshaling uses this parameterless constructor to wrap returned pointers, and
        /// ownsHandle true makes disposal release them.
        /// </summary>
        public SafeCreateHandle()
            : base(IntPtr.Zero, true)
        {
        }

        protected override bool ReleaseHandle()
        {
            CFObject.CFRelease(this.handle);
            return true;
        }

        public override bool IsInvalid {
            // Zero means the create call produced nothing, so no release is done.
            get { return this.handle == IntPtr.Zero; }
        }
    }

    /// <summary>
    /// Owns a native FSEventStream. Releasing it first invalidates the stream, which detaches it
    /// from any run loop, and then drops the reference, in that order.
    /// </summary>
    public sealed class SafeEventStreamHandle : SafeHandle
    {
        /// <summary>
        /// FSEventStreamInvalidate() is like closing the event stream, but 
        /// unscheduling it from run loops is not needed. 
        /// This function must not be called until run loop processing has begun for the specified stream. 
        /// FSEventStreamInvalidate() will unschedule it from its run loops just like 
        /// FSEventStreamUnscheduleFromRunLoop(), if necessary.
        /// </summary>
        [DllImport( "/System/Library/Frameworks/CoreServices.framework/CoreServices")]
        internal static extern void FSEventStreamInvalidate(IntPtr streamRef);

        [DllImport("/System/Library/Frameworks/CoreServices.framework/CoreServices")]
        internal static extern void FSEventStreamRelease(IntPtr streamRef);

        public SafeEventStreamHandle()
            : base(IntPtr.Zero, true)
        {
        }

        protected override bool ReleaseHandle()
        {       
            FSEventStreamInvalidate(this.handle);
            FSEventStreamRelease(this.handle);
            return true;
        }

        public override bool IsInvalid {
            // A zero handle means stream creation failed, and ReleaseHandle is skipped.
            get { return this.handle == IntPtr.Zero; }
        }
    }
}
