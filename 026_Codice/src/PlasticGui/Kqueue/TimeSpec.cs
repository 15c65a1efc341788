/*
 * Native time value with two pointer-sized fields, so each is 4 or 8 bytes depending on the
 * process width.
 */
using System;

namespace PlasticGui.Kqueue
{
    internal struct TimeSpec
    {
        public IntPtr tv_sec;

        public IntPtr tv_usec;
    }
}
