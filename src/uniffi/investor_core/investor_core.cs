/*
 * Declares the managed side of a native boundary to the investor_core library using the UniFFI
 * calling pattern. It covers raw P/Invoke entry points for the exported functions, RustBuffer
 * memory management, and typed poll, cancel, complete and free operations on native futures. Each
 * exported call hands arguments across as RustBuffer or primitive values and receives a
 * UniffiRustCallStatus by reference, which must be checked before the result is used. The static
 * constructor of _UniFFILib verifies the library's contract version and then one checksum per
 * exported function, so a mismatched library fails on first use rather than mid-call. Nested
 * delegates and sequential-layout structs describe the callback and result shapes exchanged for
 * futures.
 */
namespace uniffi.investor_core;

using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


/// <summary>
/// All members are static, and the class declares an explicit static constructor. The runtime
/// therefore runs that constructor before the first call to any of its extern methods, so the
/// version and checksum checks always precede the first native call made through this class. Merely
/// referring to one of the nested delegate or struct types does not trigger those checks.
/// </summary>
internal static class _UniFFILib {
    /// <summary>
    /// Asks the native future identified by handle to make progress. The callback argument is a raw
    /// function pointer that the library invokes with callbackData passed back, so one callback can
    /// serve many futures by keying on that value. The u8 suffix selects the family whose result is
    /// read with ffi_investor_core_rust_future_complete_u8. A handle must be polled, completed,
    /// cancelled and freed only through the functions of its own family.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_u8(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    /// <summary>
    /// Requests cancellation of the u8 future. The handle still has to be released with the
    /// matching free call afterwards, because cancelling and freeing are separate steps in this
    /// interface.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_u8(
        ulong handle
    );
    /// <summary>
    /// Releases the u8 future's native state. After this call the handle value is dead, and passing
    /// it to poll, cancel or complete again is not allowed.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_u8(
        ulong handle
    );
    
    /// <summary>
    /// The i8 family mirrors the u8 one and differs only in the type its complete function returns.
    /// The same poll, complete, free order applies to every typed family below.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_i8(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_i8(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_i8(
        ulong handle
    );
    
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_u16(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_u16(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_u16(
        ulong handle
    );
    
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_i16(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_i16(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_i16(
        ulong handle
    );
    
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_u32(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_u32(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_u32(
        ulong handle
    );
    
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_i32(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_i32(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_i32(
        ulong handle
    );
    
    /// <summary>
    /// For 64-bit unsigned results. The callback pointer is taken as nint, so its width follows the
    /// process, while handle and callbackData stay 64-bit on every platform.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_u64(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_u64(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_u64(
        ulong handle
    );
    
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_i64(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_i64(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_i64(
        ulong handle
    );
    
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_f32(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_f32(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_f32(
        ulong handle
    );
    
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_f64(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_f64(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_f64(
        ulong handle
    );
    
    /// <summary>
    /// Futures whose value comes back as a RustBuffer, the shape UniFFI uses for strings and
    /// serialized records. The buffer read by the matching complete call is owned by the caller and
    /// needs its own rustbuffer_free once it has been read.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_rust_buffer(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_rust_buffer(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_rust_buffer(
        ulong handle
    );
    
    /// <summary>
    /// Futures that produce no value still go through complete, which is where any error is
    /// reported through the call status.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_poll_void(
        ulong handle,
        nint callback,
        ulong callbackData
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_cancel_void(
        ulong handle
    );
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ffi_investor_core_rust_future_free_void(
        ulong handle
    );
    

    /// <summary>
    /// Each checksum export returns a 16-bit value derived from one exported function's signature
    /// as the library was built. UniffiCheckApiChecksums compares it with a constant held here, so
    /// an export that was added or changed in the library without updating these bindings is caught
    /// at startup.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_parse_ask_data();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_parse_ask_frame();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_answer_parts();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_category_label();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_is_report_filing();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_ends_session();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_needs_refresh();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_rotated_refresh_token();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_announcement_short_link();

    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]

    public static extern ushort uniffi_investor_core_checksum_func_update_offer();

    /// <summary>
    /// Returns the version of the binding contract the library was built for. It takes no arguments
    /// and is the first native call the static constructor makes.
    /// </summary>
    [DllImport("investor_core", CallingConvention = CallingConvention.Cdecl)]
    public static extern uint ffi_investor_core_uniffi_contract_version();

    
/// <summary>
/// Passes the input as a RustBuffer and returns a RustBuffer holding the encoded result. The status
/// argument is passed by reference so the library can report an error or panic in place. The
/// returned buffer only carries a usable value when that status reports success.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_parse_ask_data")]
public static extern unsafe RustBuffer uniffi_investor_core_fn_func_parse_ask_data(RustBuffer data,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Same shape as parse_ask_data, with a single buffer argument named frame. The returned buffer
/// belongs to the caller and is released through ffi_investor_core_rustbuffer_free.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_parse_ask_frame")]
public static extern unsafe RustBuffer uniffi_investor_core_fn_func_parse_ask_frame(RustBuffer frame,ref UniffiRustCallStatus _uniffi_out_err
);

[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_answer_parts")]
public static extern unsafe RustBuffer uniffi_investor_core_fn_func_answer_parts(RustBuffer text,ref UniffiRustCallStatus _uniffi_out_err
);

[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_category_label")]
public static extern unsafe RustBuffer uniffi_investor_core_fn_func_category_label(RustBuffer raw,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// UniFFI lowers a boolean result to a signed byte, so the sbyte here is the lowered answer. Each
/// of the three inputs travels as a separate RustBuffer, and ownership of those argument buffers
/// passes to the library on the call.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_is_report_filing")]
public static extern unsafe sbyte uniffi_investor_core_fn_func_is_report_filing(RustBuffer title,RustBuffer kind,RustBuffer category,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Mixes a plain 32-bit status argument with a buffer argument. Only the buffer needs lowering; the
/// int crosses by value.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_ends_session")]
public static extern unsafe sbyte uniffi_investor_core_fn_func_ends_session(int status,RustBuffer code,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Both arguments are 64-bit signed values passed by value, and the result is a lowered boolean. No
/// RustBuffer crosses the boundary in either direction, and the decision is made entirely inside
/// the library.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_needs_refresh")]
public static extern unsafe sbyte uniffi_investor_core_fn_func_needs_refresh(long expiresAtMs,long nowMs,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Two buffer inputs and one buffer output. The output is a buffer the caller must free after
/// reading it.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_rotated_refresh_token")]
public static extern unsafe RustBuffer uniffi_investor_core_fn_func_rotated_refresh_token(RustBuffer stored,RustBuffer response,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Three buffer inputs, passed in the declared order exchange, ticker, documentUrl. Swapping two of
/// them still compiles because all share the RustBuffer type, so the argument order at call sites
/// has to match this declaration.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_announcement_short_link")]
public static extern unsafe RustBuffer uniffi_investor_core_fn_func_announcement_short_link(RustBuffer exchange,RustBuffer ticker,RustBuffer documentUrl,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Takes statusJson, platform and currentVersion as buffers. As with the other buffer-returning
/// exports, the result must be freed after it is read.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="uniffi_investor_core_fn_func_update_offer")]
public static extern unsafe RustBuffer uniffi_investor_core_fn_func_update_offer(RustBuffer statusJson,RustBuffer platform,RustBuffer currentVersion,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Allocates a buffer of size bytes inside the library, so memory that later goes to
/// ffi_investor_core_rustbuffer_free comes from the same side that frees it.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rustbuffer_alloc")]
public static extern unsafe RustBuffer ffi_investor_core_rustbuffer_alloc(ulong size,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Builds a RustBuffer from a ForeignBytes value that points at memory on the managed side. That
/// memory must stay valid and unmoved for the duration of the call.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rustbuffer_from_bytes")]
public static extern unsafe RustBuffer ffi_investor_core_rustbuffer_from_bytes(ForeignBytes bytes,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Frees a buffer the library owns. Each buffer must be freed exactly once, and a buffer already
/// passed to an export as an argument must not be freed again here.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rustbuffer_free")]
public static extern unsafe void ffi_investor_core_rustbuffer_free(RustBuffer buf,ref UniffiRustCallStatus _uniffi_out_err
);

/// <summary>
/// Asks for room for additional more bytes. buf goes in by value and a RustBuffer comes back, so
/// the caller continues with the returned value and drops its old copy, whose data pointer may no
/// longer be valid.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rustbuffer_reserve")]
public static extern unsafe RustBuffer ffi_investor_core_rustbuffer_reserve(RustBuffer buf,ulong additional,ref UniffiRustCallStatus _uniffi_out_err
);
/// <summary>
/// Reads the u8 result once poll has reported the future ready. The status is filled here just as
/// for a synchronous call, so a failed future surfaces its error through this call rather than
/// through poll.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_u8")]
public static extern unsafe byte ffi_investor_core_rust_future_complete_u8(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_i8")]
public static extern unsafe sbyte ffi_investor_core_rust_future_complete_i8(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_u16")]
public static extern unsafe ushort ffi_investor_core_rust_future_complete_u16(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_i16")]
public static extern unsafe short ffi_investor_core_rust_future_complete_i16(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_u32")]
public static extern unsafe uint ffi_investor_core_rust_future_complete_u32(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_i32")]
public static extern unsafe int ffi_investor_core_rust_future_complete_i32(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
/// <summary>
/// A 64-bit unsigned result comes back directly as the return value, with no buffer involved.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_u64")]
public static extern unsafe ulong ffi_investor_core_rust_future_complete_u64(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_i64")]
public static extern unsafe long ffi_investor_core_rust_future_complete_i64(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_f32")]
public static extern unsafe float ffi_investor_core_rust_future_complete_f32(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_f64")]
public static extern unsafe double ffi_investor_core_rust_future_complete_f64(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
/// <summary>
/// Returns the finished RustBuffer; ownership of it moves to the caller at this point.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_rust_buffer")]
public static extern unsafe RustBuffer ffi_investor_core_rust_future_complete_rust_buffer(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);
/// <summary>
/// Returns nothing, so its only output is the status. A void future that failed is detected solely
/// by checking that status.
/// </summary>
[UnmanagedCallConv(CallConvs = new[] { typeof(CallConvCdecl) })]
[DllImport("investor_core", EntryPoint="ffi_investor_core_rust_future_complete_void")]
public static extern unsafe void ffi_investor_core_rust_future_complete_void(ulong handle,ref UniffiRustCallStatus _uniffi_out_err
);

    /// <summary>
    /// If either check throws, the runtime wraps the exception in a TypeInitializationException.
    /// Every later access to the class then fails the same way, so no retry within the same process
    /// can succeed.
    /// </summary>
    static _UniFFILib() {
        // The contract version is checked first. A library built against a different contract then
        // reports that mismatch instead of failing on a checksum symbol that might be absent or
        // mean something else there.
        UniffiCheckContractApiVersion();

        UniffiCheckApiChecksums();
    }

    /// <summary>
    /// Compares the constant 30 with the value the library reports. For example, a library
    /// reporting 29 makes the comparison unequal and throws UniffiContractVersionException with
    /// both numbers in the message.
    /// </summary>
    private static void UniffiCheckContractApiVersion()
    {
        // Get the bindings contract version from our ComponentInterface
        const uint expected_version = 30;
        // Get the scaffolding contract version by calling the into the dylib
        uint scaffolding_version = ffi_investor_core_uniffi_contract_version();
        // This is plain inequality with no accepted range, so a newer library is rejected exactly
        // like an older one.
        if (expected_version != scaffolding_version) {
            throw new UniffiContractVersionException($"uniffi.investor_core: uniffi bindings expected version `{expected_version}`, library returned `{scaffolding_version}`");
        }
    }

    /// <summary>
    /// Calls each checksum export in turn and throws on the first mismatch, so later functions are
    /// not checked once one fails. Each check sits in its own block so the local name checksum can
    /// be reused.
    /// </summary>
    private static void UniffiCheckApiChecksums() {
        
        {
            var checksum = uniffi_investor_core_checksum_func_parse_ask_data();
            // If the library returned, say, 40330 here, the comparison with 40331 fails. The
            // exception message then carries both values and the function name, which identifies
            // the export that is out of step.
            if (checksum != 40331) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_parse_ask_data` checksum `40331`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_parse_ask_frame();
            if (checksum != 43936) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_parse_ask_frame` checksum `43936`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_answer_parts();
            if (checksum != 38470) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_answer_parts` checksum `38470`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_category_label();
            if (checksum != 43243) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_category_label` checksum `43243`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_is_report_filing();
            if (checksum != 34150) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_is_report_filing` checksum `34150`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_ends_session();
            if (checksum != 15059) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_ends_session` checksum `15059`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_needs_refresh();
            if (checksum != 48838) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_needs_refresh` checksum `48838`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_rotated_refresh_token();
            if (checksum != 48215) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_rotated_refresh_token` checksum `48215`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_announcement_short_link();
            // Smaller constants are compared the same way. The values are opaque and are only ever
            // tested for equality.
            if (checksum != 1647) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_announcement_short_link` checksum `1647`, library returned `{checksum}`");
            }
        }

        {
            var checksum = uniffi_investor_core_checksum_func_update_offer();
            if (checksum != 7041) {
                throw new UniffiContractChecksumException($"uniffi.investor_core: uniffi bindings expected function `uniffi_investor_core_checksum_func_update_offer` checksum `7041`, library returned `{checksum}`");
            }
        }
    }
/// <summary>
/// Cdecl delegate shape for completing a foreign future with a float result. callbackData
/// identifies the pending operation, and result carries the value together with its status.
/// UnmanagedFunctionPointer fixes the calling convention used when such a delegate is turned into a
/// native pointer.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteF32(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultF32 result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteF64(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultF64 result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteI16(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultI16 result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteI32(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultI32 result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteI64(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultI64 result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteI8(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultI8 result);
/// <summary>
/// Same pattern, with a RustBuffer held inside the result struct instead of a primitive.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteRustBuffer(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultRustBuffer result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteU16(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultU16 result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteU32(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultU32 result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteU64(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultU64 result);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteU8(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultU8 result);
/// <summary>
/// Void variant, whose result struct carries only a status.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureCompleteVoid(ulong callbackData,
    _UniFFILib.UniffiForeignFutureResultVoid result);
/// <summary>
/// Called with a handle when a foreign future is dropped. Its shape matches the function pointer
/// stored in the free field of UniffiForeignFutureDroppedCallbackStruct.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiForeignFutureDroppedCallback(ulong handle);
/// <summary>
/// Continuation shape for the poll functions. data is the callbackData given to poll, and
/// pollResult is a signed byte by which the library reports whether the future is ready or should
/// be polled again.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiRustFutureContinuationCallback(ulong data, sbyte pollResult);
/// <summary>
/// Returns a new handle for the same foreign object, so clone and free calls must balance for each
/// handle.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate ulong UniffiCallbackInterfaceClone(ulong handle);
/// <summary>
/// Releases one handle; after this the handle value must not be passed back across the boundary.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void UniffiCallbackInterfaceFree(ulong handle);
/// <summary>
/// Pairs a handle with a function pointer to call when it is dropped. Sequential layout keeps the
/// field order handle then free, matching the native struct.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureDroppedCallbackStruct
{
    public ulong handle;
    /// <summary>
    /// Stored as nint so it holds a pointer-width native function pointer. A delegate converted to
    /// this pointer must be kept reachable on the managed side for as long as native code may call
    /// it.
    /// </summary>
    public nint free;
}
/// <summary>
/// Every result record follows this layout: returnValue first, then callStatus, in sequential
/// order. Reordering or retyping a field changes the offsets the native side writes and reads.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultU8
{
    public byte returnValue;
    /// <summary>
    /// The status travels inside the struct rather than by reference because the result is
    /// delivered through a callback, not as the return of a direct call.
    /// </summary>
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultI8
{
    public sbyte returnValue;
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultU16
{
    public ushort returnValue;
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultI16
{
    public short returnValue;
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultU32
{
    public uint returnValue;
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultI32
{
    public int returnValue;
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultU64
{
    public ulong returnValue;
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultI64
{
    public long returnValue;
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultF32
{
    public float returnValue;
    public UniffiRustCallStatus callStatus;
}
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultF64
{
    public double returnValue;
    public UniffiRustCallStatus callStatus;
}
/// <summary>
/// The RustBuffer variant embeds the buffer by value, so this struct's size and the offset of
/// callStatus depend on RustBuffer's own layout.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultRustBuffer
{
    public RustBuffer returnValue;
    public UniffiRustCallStatus callStatus;
}
/// <summary>
/// With no returnValue field, callStatus sits at offset zero. A success status is the only sign
/// that the void operation finished normally.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct UniffiForeignFutureResultVoid
{
    public UniffiRustCallStatus callStatus;
}
}
