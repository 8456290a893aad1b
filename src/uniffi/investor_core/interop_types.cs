/*
 * Defines interop shapes for the native core: a handler that turns an error RustBuffer into an
 * exception, and a byte-span struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

#pragma warning disable 1591

namespace uniffi.investor_core {
    internal interface CallStatusErrorHandler<E> where E: System.Exception {
        E Lift(RustBuffer error_buf);
    }

    /// <summary>
    /// Sequential layout marshals length, then data, in declared order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ForeignBytes {
        public int length;
        public nint data;
    }
}
#pragma warning restore 1591
