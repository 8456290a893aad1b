/*
 * Converts AskEvent values, plus optional and array wrappers, to and from a big-endian byte
 * stream. Each converter has Read, AllocationSize and Write, which must agree on one layout.
 * AskEvent is a 4-byte tag from 1 to 7 followed by that variant's payload. An optional is a
 * one-byte presence flag followed by the inner value when present, and an array is a 4-byte count
 * followed by each element. Converters nest through their static INSTANCE singletons, so a Sources
 * event goes through the AskSource array converter and then the per-element AskSource converter.
 */
using System.Linq;
using System.Runtime.CompilerServices;

namespace uniffi.investor_core;

// Use a record instead of an enum to work around https://github.com/dotnet/csharplang/issues/8110.
internal record AskEvent {
    public AskEvent() {}
    /// <summary>
    /// The base record has no fields, so this copy constructor copies nothing; derived variant
    /// records copy their own positional values.
    /// </summary>
    protected AskEvent(AskEvent original) {}

    // Each enum variant is a nested record of the enum itself.
    
    public record TextDelta(string Text) : AskEvent;
    public record Sources(AskSource[] SourcesValue) : AskEvent;
    /// <summary>
    /// Reason may be null and is encoded through the optional-string converter, so null and an
    /// empty string stay distinct on the wire.
    /// </summary>
    public record LowConfidence(string? Reason) : AskEvent;
    public record Conversation(string Id) : AskEvent;
    /// <summary>
    /// Finish carries no payload and is encoded as the 4-byte tag alone.
    /// </summary>
    public record Finish : AskEvent;
    public record Failure(string? Message) : AskEvent;
    public record Unreadable : AskEvent;
}

class FfiConverterTypeAskEvent : FfiConverterRustBuffer<AskEvent> {
    public static FfiConverterRustBuffer<AskEvent> INSTANCE = new FfiConverterTypeAskEvent();

    /// <summary>
    /// Reads the 4-byte tag, then exactly the payload that tag implies. For example, tag 5 returns
    /// Finish without consuming more bytes, while tag 3 reads a presence byte and, if it is
    /// nonzero, a string.
    /// </summary>
    public override AskEvent Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) {
            case 1: return new AskEvent.TextDelta(
                FfiConverterString.INSTANCE.Read(stream)
                );
            case 2: return new AskEvent.Sources(
                FfiConverterSequenceTypeAskSource.INSTANCE.Read(stream)
                );
            case 3: return new AskEvent.LowConfidence(
                FfiConverterOptionalString.INSTANCE.Read(stream)
                );
            case 4: return new AskEvent.Conversation(
                FfiConverterString.INSTANCE.Read(stream)
                );
            case 5: return new AskEvent.Finish();
            case 6: return new AskEvent.Failure(
                FfiConverterOptionalString.INSTANCE.Read(stream)
                );
            case 7: return new AskEvent.Unreadable();
            // Any tag outside 1 to 7 throws, and the tag bytes have already been consumed by then.
            default:
                throw new InternalException($"invalid enum value '{value}' in FfiConverterTypeAskEvent.Read()");
        }
    }

    /// <summary>
    /// Size is 4 bytes for the tag plus the payload size. For example, Finish gives 4, and
    /// LowConfidence with a null Reason gives 4 + 1 = 5.
    /// </summary>
    public override int AllocationSize(AskEvent value) {
        switch(value) {
            case AskEvent.TextDelta variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.Text);
            case AskEvent.Sources variant_value:
                return 4
                    + FfiConverterSequenceTypeAskSource.INSTANCE.AllocationSize(variant_value.SourcesValue);
            case AskEvent.LowConfidence variant_value:
                return 4
                    + FfiConverterOptionalString.INSTANCE.AllocationSize(variant_value.Reason);
            case AskEvent.Conversation variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.Id);
            case AskEvent.Finish _:
                return 4;
            case AskEvent.Failure variant_value:
                return 4
                    + FfiConverterOptionalString.INSTANCE.AllocationSize(variant_value.Message);
            case AskEvent.Unreadable _:
                return 4;
            // A null value matches none of the type patterns, so it lands here and throws rather
            // than being sized as empty.
            default:
                throw new InternalException($"invalid enum value '{value}' in FfiConverterTypeAskEvent.AllocationSize()");
        }
    }

    /// <summary>
    /// Each branch writes the same tag that Read maps back to the same variant; changing a number
    /// on only one side makes every later byte in the stream misread.
    /// </summary>
    public override void Write(AskEvent value, BigEndianStream stream) {
        switch(value) {
            case AskEvent.TextDelta variant_value:
                stream.WriteInt(1);
                FfiConverterString.INSTANCE.Write(variant_value.Text, stream);
                break;
            case AskEvent.Sources variant_value:
                stream.WriteInt(2);
                FfiConverterSequenceTypeAskSource.INSTANCE.Write(variant_value.SourcesValue, stream);
                break;
            case AskEvent.LowConfidence variant_value:
                stream.WriteInt(3);
                FfiConverterOptionalString.INSTANCE.Write(variant_value.Reason, stream);
                break;
            case AskEvent.Conversation variant_value:
                stream.WriteInt(4);
                FfiConverterString.INSTANCE.Write(variant_value.Id, stream);
                break;
            case AskEvent.Finish _:
                stream.WriteInt(5);
                break;
            case AskEvent.Failure variant_value:
                stream.WriteInt(6);
                FfiConverterOptionalString.INSTANCE.Write(variant_value.Message, stream);
                break;
            case AskEvent.Unreadable _:
                stream.WriteInt(7);
                break;
            default:
                throw new InternalException($"invalid enum value '{value}' in FfiConverterTypeAskEvent.Write()");
        }
    }
}

/// <summary>
/// The flag byte is 0 for null and 1 for present.
/// </summary>
class FfiConverterOptionalString: FfiConverterRustBuffer<string?> {
    public static FfiConverterOptionalString INSTANCE = new FfiConverterOptionalString();
    
    public override string? Read(BigEndianStream stream) {
        // Read treats any nonzero flag as present, not just 1.
        return stream.ReadByte() == 0
            ? null
            : FfiConverterString.INSTANCE.Read(stream);
    }

    public override int AllocationSize(string? value) {
        // A null string costs exactly the single flag byte.
        return value == null
            ? 1
            : 1 + FfiConverterString.INSTANCE.AllocationSize(value);
    }

    public override void Write(string? value, BigEndianStream stream) {
        if (value == null) {
            stream.WriteByte(0);
        } else {
            stream.WriteByte(1);
            FfiConverterString.INSTANCE.Write(value, stream);
        }
    }
}

/// <summary>
/// Same presence-flag layout as the optional string, wrapping the UpdateOffer converter.
/// </summary>
class FfiConverterOptionalTypeUpdateOffer: FfiConverterRustBuffer<UpdateOffer?> {
    public static FfiConverterOptionalTypeUpdateOffer INSTANCE = new FfiConverterOptionalTypeUpdateOffer();
    
    public override UpdateOffer? Read(BigEndianStream stream) {
        return stream.ReadByte() == 0
            ? null
            : FfiConverterTypeUpdateOffer.INSTANCE.Read(stream);
    }

    public override int AllocationSize(UpdateOffer? value) {
        return value == null
            ? 1
            : 1 + FfiConverterTypeUpdateOffer.INSTANCE.AllocationSize(value);
    }

    public override void Write(UpdateOffer? value, BigEndianStream stream) {
        if (value == null) {
            stream.WriteByte(0);
        } else {
            stream.WriteByte(1);
            FfiConverterTypeUpdateOffer.INSTANCE.Write(value, stream);
        }
    }
}

/// <summary>
/// Same presence-flag layout, wrapping the AskEvent converter so that the tag and payload follow a
/// flag byte of 1.
/// </summary>
class FfiConverterOptionalTypeAskEvent: FfiConverterRustBuffer<AskEvent?> {
    public static FfiConverterOptionalTypeAskEvent INSTANCE = new FfiConverterOptionalTypeAskEvent();
    
    public override AskEvent? Read(BigEndianStream stream) {
        return stream.ReadByte() == 0
            ? null
            : FfiConverterTypeAskEvent.INSTANCE.Read(stream);
    }

    public override int AllocationSize(AskEvent? value) {
        return value == null
            ? 1
            : 1 + FfiConverterTypeAskEvent.INSTANCE.AllocationSize(value);
    }

    public override void Write(AskEvent? value, BigEndianStream stream) {
        if (value == null) {
            stream.WriteByte(0);
        } else {
            stream.WriteByte(1);
            FfiConverterTypeAskEvent.INSTANCE.Write(value, stream);
        }
    }
}

/// <summary>
/// Array layout: a signed 4-byte count followed by each element in order, with no per-element
/// framing.
/// </summary>
class FfiConverterSequenceUInt32: FfiConverterRustBuffer<uint[]> {
    public static FfiConverterSequenceUInt32 INSTANCE = new FfiConverterSequenceUInt32();

    public override uint[] Read(BigEndianStream stream) {
        // The count is read as a signed int; a negative count makes the array allocation below
        // throw OverflowException.
        int length = stream.ReadInt();
        // A zero count returns the shared empty array instead of allocating a new one.
        if (length == 0) {
            return System.Array.Empty<uint>();
        }
            var result = new uint[length];
        for (int i = 0; i < length; i++) {
                result[i] = FfiConverterUInt32.INSTANCE.Read(stream);
        }
        return result;
    }

    public override int AllocationSize(uint[] value) {
        var sizeForLength = 4;

        // A null array is sized as a bare 4-byte count, matching Write, which emits a count of 0.
        // It therefore reads back as an empty array, not null.
        if (value == null) {
            return sizeForLength;
        }

        var allocationSizeFn = FfiConverterUInt32.INSTANCE.AllocationSize;
        // Enumerable.Sum over ints uses checked arithmetic, so a total beyond int range throws
        // OverflowException instead of wrapping.
        var sizeForItems = value.Sum(item => allocationSizeFn(item));
        return sizeForLength + sizeForItems;
    }

    public override void Write(uint[] value, BigEndianStream stream) {
        if (value == null) {
            stream.WriteInt(0);
            return;
        }

        // The count goes first so Read knows how many elements to decode; for example, {7, 9}
        // writes 2 and then each value through the UInt32 converter.
        stream.WriteInt(value.Length);
        var writerFn = FfiConverterUInt32.INSTANCE.Write;
        value.ForEach(item => writerFn(item, stream));
    }
}

/// <summary>
/// Same count-then-elements layout for AskSource. This is the converter AskEvent.Sources uses for
/// its payload.
/// </summary>
class FfiConverterSequenceTypeAskSource: FfiConverterRustBuffer<AskSource[]> {
    public static FfiConverterSequenceTypeAskSource INSTANCE = new FfiConverterSequenceTypeAskSource();

    public override AskSource[] Read(BigEndianStream stream) {
        int length = stream.ReadInt();
        // A zero count returns the shared empty array, so no element reads happen.
        if (length == 0) {
            return System.Array.Empty<AskSource>();
        }
            var result = new AskSource[length];
        for (int i = 0; i < length; i++) {
                result[i] = FfiConverterTypeAskSource.INSTANCE.Read(stream);
        }
        return result;
    }

    public override int AllocationSize(AskSource[] value) {
        var sizeForLength = 4;

        // A null array costs only the count and is written as count 0, so it reads back as empty.
        if (value == null) {
            return sizeForLength;
        }

        var allocationSizeFn = FfiConverterTypeAskSource.INSTANCE.AllocationSize;
        var sizeForItems = value.Sum(item => allocationSizeFn(item));
        return sizeForLength + sizeForItems;
    }

    public override void Write(AskSource[] value, BigEndianStream stream) {
        if (value == null) {
            stream.WriteInt(0);
            return;
        }

        // Elements are written in array order, which Read relies on to rebuild them at the same
        // indexes.
        stream.WriteInt(value.Length);
        var writerFn = FfiConverterTypeAskSource.INSTANCE.Write;
        value.ForEach(item => writerFn(item, stream));
    }
}

/// <summary>
/// Same count-then-elements layout for AnswerPart, with each element delegated to the AnswerPart
/// converter.
/// </summary>
class FfiConverterSequenceTypeAnswerPart: FfiConverterRustBuffer<AnswerPart[]> {
    public static FfiConverterSequenceTypeAnswerPart INSTANCE = new FfiConverterSequenceTypeAnswerPart();

    public override AnswerPart[] Read(BigEndianStream stream) {
        int length = stream.ReadInt();
        // A zero count returns the shared empty array.
        if (length == 0) {
            return System.Array.Empty<AnswerPart>();
        }
            var result = new AnswerPart[length];
        for (int i = 0; i < length; i++) {
                result[i] = FfiConverterTypeAnswerPart.INSTANCE.Read(stream);
        }
        return result;
    }

    public override int AllocationSize(AnswerPart[] value) {
        var sizeForLength = 4;

        // A null array is sized as the bare count, in step with Write below, which emits 0 for it.
        if (value == null) {
            return sizeForLength;
        }

        var allocationSizeFn = FfiConverterTypeAnswerPart.INSTANCE.AllocationSize;
        var sizeForItems = value.Sum(item => allocationSizeFn(item));
        return sizeForLength + sizeForItems;
    }

    public override void Write(AnswerPart[] value, BigEndianStream stream) {
        if (value == null) {
            stream.WriteInt(0);
            return;
        }

        // The count written here must equal the number of elements that follow, or Read will
        // consume the wrong number of bytes.
        stream.WriteInt(value.Length);
        var writerFn = FfiConverterTypeAnswerPart.INSTANCE.Write;
        value.ForEach(item => writerFn(item, stream));
    }
}
