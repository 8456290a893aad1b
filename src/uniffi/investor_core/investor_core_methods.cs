/*
 * Exposes native functions as static C# methods, each a single expression that keeps no state
 * between calls, so no call order is needed. Every argument is converted to native form by a
 * converter chosen for its type, and nullable strings use the optional-string converter so that
 * null can cross the boundary. The lambda given to RustCall receives a status struct by reference
 * and passes it as the native function's last argument. The native return value is then converted
 * back by the converter that matches the declared C# return type.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Runtime.CompilerServices;

namespace uniffi.investor_core {
    /// <summary>
    /// Each method lowers its arguments, calls the native library through RustCall, and lifts the
    /// value the call returns.
    /// </summary>
    internal static class InvestorCoreMethods {
        /// <summary>
        /// A null result means the optional converter lifted an empty value; otherwise an AskEvent
        /// comes back.
        /// </summary>
        public static AskEvent? ParseAskData(string data) =>
                FfiConverterOptionalTypeAskEvent.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_parse_ask_data(
                FfiConverterString.INSTANCE.Lower(data),
            ref _status)));
        /// <summary>
        /// Calls a separate native entry point from ParseAskData, though both take one non-null
        /// string and yield an optional event.
        /// </summary>
        public static AskEvent? ParseAskFrame(string frame) =>
                FfiConverterOptionalTypeAskEvent.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_parse_ask_frame(
                FfiConverterString.INSTANCE.Lower(frame),
            ref _status)));
        /// <summary>
        /// The sequence converter lifts the native result into an array, and the return type does
        /// not allow null.
        /// </summary>
        public static AnswerPart[] AnswerParts(string text) =>
                FfiConverterSequenceTypeAnswerPart.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_answer_parts(
                FfiConverterString.INSTANCE.Lower(text),
            ref _status)));
        /// <summary>
        /// The optional-string converter handles both input and output, so a null raw value can be
        /// passed and a null label can come back.
        /// </summary>
        public static string? CategoryLabel(string? raw) =>
                FfiConverterOptionalString.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_category_label(
                FfiConverterOptionalString.INSTANCE.Lower(raw),
            ref _status)));
        /// <summary>
        /// Title is lowered with the plain string converter, so it is expected non-null, while kind
        /// and category may be null.
        /// </summary>
        public static bool IsReportFiling(string title, string? kind, string? category) =>
                FfiConverterBoolean.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_is_report_filing(
                FfiConverterString.INSTANCE.Lower(title),
                FfiConverterOptionalString.INSTANCE.Lower(kind),
                FfiConverterOptionalString.INSTANCE.Lower(category),
            ref _status)));
        /// <summary>
        /// Status is lowered as a 32-bit integer, and code may be null.
        /// </summary>
        public static bool EndsSession(int status, string? code) =>
                FfiConverterBoolean.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_ends_session(
                FfiConverterInt32.INSTANCE.Lower(status),
                FfiConverterOptionalString.INSTANCE.Lower(code),
            ref _status)));
        /// <summary>
        /// Both values are 64-bit and lowered in the order expiresAtMs then nowMs, so swapping the
        /// arguments changes what the native function receives.
        /// </summary>
        public static bool NeedsRefresh(long expiresAtMs, long nowMs) =>
                FfiConverterBoolean.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_needs_refresh(
                FfiConverterInt64.INSTANCE.Lower(expiresAtMs),
                FfiConverterInt64.INSTANCE.Lower(nowMs),
            ref _status)));
        /// <summary>
        /// Stored and the result are non-null strings, while response may be null.
        /// </summary>
        public static string RotatedRefreshToken(string stored, string? response) =>
                FfiConverterString.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_rotated_refresh_token(
                FfiConverterString.INSTANCE.Lower(stored),
                FfiConverterOptionalString.INSTANCE.Lower(response),
            ref _status)));
        public static string? AnnouncementShortLink(string? exchange, string? ticker, string? documentUrl) =>
                FfiConverterOptionalString.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_announcement_short_link(
                FfiConverterOptionalString.INSTANCE.Lower(exchange),
                FfiConverterOptionalString.INSTANCE.Lower(ticker),
                FfiConverterOptionalString.INSTANCE.Lower(documentUrl),
            ref _status)));
        /// <summary>
        /// All three inputs are required strings, and a null result means no offer was lifted.
        /// </summary>
        public static UpdateOffer? UpdateOffer(string statusJson, string platform, string currentVersion) =>
                FfiConverterOptionalTypeUpdateOffer.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_investor_core_fn_func_update_offer(
                FfiConverterString.INSTANCE.Lower(statusJson),
                FfiConverterString.INSTANCE.Lower(platform),
                FfiConverterString.INSTANCE.Lower(currentVersion),
            ref _status)));
    }
}
