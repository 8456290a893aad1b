using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.InteropServices;

namespace uniffi.investor_core {
    /// <summary>
    /// A byte buffer owned by the native library. The layout (capacity, len, data) is fixed by
    /// contract version 30; alloc(n) hands back len == n, which FfiConverterString.Lower relies on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RustBuffer {
        public ulong capacity;
        public ulong len;
        public nint data;

        public static RustBuffer Alloc(int size) {
            return _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
                _UniFFILib.ffi_investor_core_rustbuffer_alloc(Convert.ToUInt64(size), ref status));
        }

        public static void Free(RustBuffer buffer) {
            _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
                _UniFFILib.ffi_investor_core_rustbuffer_free(buffer, ref status));
        }

        /// <summary>
        /// Reads the first len bytes; the native side never hands out a null data pointer, even
        /// for an empty buffer.
        /// </summary>
        public unsafe BigEndianStream AsStream() {
            return new BigEndianStream(new UnmanagedMemoryStream((byte*)data, Convert.ToInt64(len)));
        }

        /// <summary>
        /// Writes from the start of the buffer, up to its capacity.
        /// </summary>
        public unsafe BigEndianStream AsWriteableStream() {
            return new BigEndianStream(new UnmanagedMemoryStream((byte*)data, 0, Convert.ToInt64(capacity), FileAccess.Write));
        }
    }

    /// <summary>
    /// Filled in by every native call: 0 is success, 1 an error the function declares (none of
    /// investor_core's do), 2 a panic or failure whose error_buf holds the UTF-8 message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct UniffiRustCallStatus {
        public sbyte code;
        public RustBuffer error_buf;
    }

    /// <summary>
    /// The wire format is big-endian whatever the machine's byte order.
    /// </summary>
    internal class BigEndianStream {
        readonly Stream stream;

        public BigEndianStream(Stream stream) {
            this.stream = stream;
        }

        public long Position => stream.Position;

        public byte ReadByte() {
            var value = stream.ReadByte();
            if (value < 0) {
                throw new InternalException("buffer ended before its last value");
            }
            return (byte)value;
        }

        public byte[] ReadBytes(int length) {
            var bytes = new byte[length];
            stream.ReadExactly(bytes);
            return bytes;
        }

        public int ReadInt() => BinaryPrimitives.ReadInt32BigEndian(ReadBytes(4));

        public uint ReadUInt() => BinaryPrimitives.ReadUInt32BigEndian(ReadBytes(4));

        public long ReadLong() => BinaryPrimitives.ReadInt64BigEndian(ReadBytes(8));

        public void WriteByte(byte value) => stream.WriteByte(value);

        public void WriteBytes(byte[] value) => stream.Write(value);

        public void WriteInt(int value) {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            stream.Write(bytes);
        }

        public void WriteUInt(uint value) {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
            stream.Write(bytes);
        }

        public void WriteLong(long value) {
            var bytes = new byte[8];
            BinaryPrimitives.WriteInt64BigEndian(bytes, value);
            stream.Write(bytes);
        }
    }

    /// <summary>
    /// Lift and Lower move a value across the call as TFfi; Read, Write and AllocationSize handle
    /// its nested form inside a buffer.
    /// </summary>
    internal abstract class FfiConverter<TManaged, TFfi> {
        public abstract TManaged Lift(TFfi value);
        public abstract TFfi Lower(TManaged value);
        public abstract TManaged Read(BigEndianStream stream);
        public abstract void Write(TManaged value, BigEndianStream stream);
        public abstract int AllocationSize(TManaged value);
    }

    /// <summary>
    /// For values that cross as a whole buffer: Lift consumes (frees) the buffer it reads, and
    /// Lower hands over a new one whose len is the bytes Write put in it.
    /// </summary>
    internal abstract class FfiConverterRustBuffer<T> : FfiConverter<T, RustBuffer> {
        public override T Lift(RustBuffer value) {
            try {
                return Read(value.AsStream());
            } finally {
                RustBuffer.Free(value);
            }
        }

        public override RustBuffer Lower(T value) {
            var rbuf = RustBuffer.Alloc(AllocationSize(value));
            try {
                var stream = rbuf.AsWriteableStream();
                Write(value, stream);
                rbuf.len = Convert.ToUInt64(stream.Position);
                return rbuf;
            } catch {
                RustBuffer.Free(rbuf);
                throw;
            }
        }
    }

    /// <summary>
    /// A bool crosses as an sbyte; any non-zero value is true.
    /// </summary>
    internal class FfiConverterBoolean : FfiConverter<bool, sbyte> {
        public static FfiConverterBoolean INSTANCE = new FfiConverterBoolean();

        public override bool Lift(sbyte value) => value != 0;
        public override sbyte Lower(bool value) => value ? (sbyte)1 : (sbyte)0;
        public override bool Read(BigEndianStream stream) => stream.ReadByte() != 0;
        public override void Write(bool value, BigEndianStream stream) => stream.WriteByte(value ? (byte)1 : (byte)0);
        public override int AllocationSize(bool value) => 1;
    }

    internal class FfiConverterInt32 : FfiConverter<int, int> {
        public static FfiConverterInt32 INSTANCE = new FfiConverterInt32();

        public override int Lift(int value) => value;
        public override int Lower(int value) => value;
        public override int Read(BigEndianStream stream) => stream.ReadInt();
        public override void Write(int value, BigEndianStream stream) => stream.WriteInt(value);
        public override int AllocationSize(int value) => 4;
    }

    internal class FfiConverterInt64 : FfiConverter<long, long> {
        public static FfiConverterInt64 INSTANCE = new FfiConverterInt64();

        public override long Lift(long value) => value;
        public override long Lower(long value) => value;
        public override long Read(BigEndianStream stream) => stream.ReadLong();
        public override void Write(long value, BigEndianStream stream) => stream.WriteLong(value);
        public override int AllocationSize(long value) => 8;
    }

    internal class FfiConverterUInt32 : FfiConverter<uint, uint> {
        public static FfiConverterUInt32 INSTANCE = new FfiConverterUInt32();

        public override uint Lift(uint value) => value;
        public override uint Lower(uint value) => value;
        public override uint Read(BigEndianStream stream) => stream.ReadUInt();
        public override void Write(uint value, BigEndianStream stream) => stream.WriteUInt(value);
        public override int AllocationSize(uint value) => 4;
    }

    internal delegate U RustCallFunc<out U>(ref UniffiRustCallStatus status);

    internal delegate void RustCallAction(ref UniffiRustCallStatus status);

    internal static class _UniffiHelpers {
        /// <summary>
        /// Runs one native call and turns a failed status into an exception, so a result is only
        /// ever lifted from a call that succeeded.
        /// </summary>
        public static U RustCall<U>(RustCallFunc<U> callback) {
            var status = new UniffiRustCallStatus();
            var result = callback(ref status);
            switch (status.code) {
                case 0:
                    return result;
                case 2:
                    // The message is a top-level string, freed by the Lift.
                    throw new PanicException(status.error_buf.data == 0
                        ? "investor_core failed"
                        : FfiConverterString.INSTANCE.Lift(status.error_buf));
                default:
                    if (status.error_buf.data != 0) {
                        RustBuffer.Free(status.error_buf);
                    }
                    throw new InternalException($"investor_core call failed with status {status.code}");
            }
        }

        public static void RustCall(RustCallAction callback) {
            RustCall<bool>((ref UniffiRustCallStatus status) => {
                callback(ref status);
                return true;
            });
        }
    }

    internal static class _UniffiArrayExtensions {
        public static void ForEach<T>(this T[] items, Action<T> action) {
            foreach (var item in items) {
                action(item);
            }
        }
    }

    internal class InternalException : Exception {
        public InternalException(string message) : base(message) {}
    }

    /// <summary>
    /// A native panic or failure (status 2), with the library's own message.
    /// </summary>
    internal class PanicException : Exception {
        public PanicException(string message) : base(message) {}
    }

    internal class UniffiContractVersionException : Exception {
        public UniffiContractVersionException(string message) : base(message) {}
    }

    internal class UniffiContractChecksumException : Exception {
        public UniffiContractChecksumException(string message) : base(message) {}
    }
}
