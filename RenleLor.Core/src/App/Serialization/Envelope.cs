/*
 * Decodes and encodes compact JSON frames for the control pipe. Inbound bytes first go through
 * ValidateUtf8, which uses a forward-only reader to check UTF-8, duplicate names, escapes,
 * integer-only numbers and the absence of null. Only then does Parse build a JsonDocument.
 * Deserialize routes the root to DecodeRequest or DecodeResponse by whether one property is
 * present, and typed payloads go through DeserializeElement with the strict source-generated
 * context. Envelope is the frame base type, and its equality compares only the concrete type
 * reported by PayloadType.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using App.Metadata;
using App.Models;

namespace App.Serialization
{
    /// <summary>Base type of every decoded frame.</summary>
    public abstract class Envelope : IEquatable<Envelope>
    {
        protected Envelope()
        {
        }

        /// <summary>
        /// The copy constructor copies nothing, since the base type holds no state.
        /// </summary>
        protected Envelope(Envelope original)
        {
        }

        /// <summary>The concrete frame type; two frames are equal only when it matches.</summary>
        protected virtual Type PayloadType => typeof(Envelope);

        protected virtual bool AppendExtraFields(StringBuilder builder) => false;

        public abstract Envelope CreateCopy();

        /// <summary>
        /// Reference equality short-circuits. Otherwise two frames are equal whenever their
        /// PayloadType matches, unless an override compares more.
        /// </summary>
        public virtual bool Equals(Envelope? other) => (object)this == other || (other is not null && PayloadType == other.PayloadType);

        public override bool Equals(object? obj) => Equals(obj as Envelope);

        /// <summary>
        /// The hash uses only PayloadType, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode() => PayloadType.GetHashCode();
    }

    /// <summary>The compact-JSON frames crossing the control pipe in either direction.</summary>
    public static class JsonCodec
    {
        public const int MaxJsonDepth = 16;

        private const int InitialBufferSize = 256;

        /// <summary>
        /// No byte-order mark is emitted, and throwOnInvalidBytes is set, so GetCharCount in
        /// ValidateUtf8 throws DecoderFallbackException on malformed UTF-8.
        /// </summary>
        private static readonly UTF8Encoding UTF8Encoding = new(false, true);
        /// <summary>
        /// The reader and the document share the same depth, comment and trailing-comma limits, so
        /// a frame that passes ValidateEncodedShape is parsed under the same rules.
        /// </summary>
        private static readonly JsonReaderOptions ReaderOptions = new() { MaxDepth = MaxJsonDepth, CommentHandling = JsonCommentHandling.Disallow, AllowTrailingCommas = false };
        private static readonly JsonDocumentOptions DocumentOptions = new() { MaxDepth = MaxJsonDepth, CommentHandling = JsonCommentHandling.Disallow, AllowTrailingCommas = false };
        /// <summary>
        /// All typed serialization goes through this source-generated context with the strict
        /// options below. A type the context does not know makes GetTypeInfo throw.
        /// </summary>
        private static readonly AppJsonContext StrictContext = new(CreateOptions());

        public static JsonSerializerOptions Options { get => StrictContext.Options; }

        /// <summary>
        /// These options start from the Strict preset and also forbid duplicate and unmapped
        /// properties, case-insensitive names and numbers written as strings. They enforce nullable
        /// annotations and required constructor parameters.
        /// </summary>
        private static JsonSerializerOptions CreateOptions() => new(JsonSerializerOptions.Strict)
        {
            AllowDuplicateProperties = false,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
            RespectNullableAnnotations = true,
            RespectRequiredConstructorParameters = true,
            PropertyNameCaseInsensitive = false,
            NumberHandling = JsonNumberHandling.Strict,
            MaxDepth = MaxJsonDepth,
        };

        /// <summary>
        /// The context lookup can return null for an unregistered type, which becomes a
        /// NotSupportedException naming the type.
        /// </summary>
        internal static JsonTypeInfo<T> GetTypeInfo<T>() => (JsonTypeInfo<T>)(StrictContext.GetTypeInfo(typeof(T)) ?? throw new NotSupportedException(StringResources.CachedString632() + typeof(T).Name));

        /// <summary>
        /// Writes one object holding the id as a number, the type string and the payload, under
        /// three property names. The payload is serialized by its runtime type rather than as
        /// object.
        /// </summary>
        public static byte[] SerializeFrame(int id, string type, object payload)
        {
            ArgumentNullException.ThrowIfNull(type, nameof(type));
            ArgumentNullException.ThrowIfNull(payload, nameof(payload));

            ArrayBufferWriter<byte> buffer = new(InitialBufferSize);
            try
            {
                Utf8JsonWriter writer = new(buffer);
                try
                {
                    writer.WriteStartObject();
                    writer.WriteNumber(StringResources.CachedString379(), id);
                    writer.WriteString(StringResources.CachedString633(), type);
                    writer.WritePropertyName(StringResources.CachedString634());
                    JsonSerializer.Serialize(writer, payload, payload.GetType(), StrictContext);
                    writer.WriteEndObject();
                }
                finally
                {
                    // Disposing flushes the writer's pending bytes into the buffer, so WrittenSpan
                    // is complete only after this runs.
                    writer?.Dispose();
                }

                // ToArray copies the written bytes, so the Clear in the finally block cannot touch
                // the returned array.
                return buffer.WrittenSpan.ToArray();
            }
            finally
            {
                buffer.Clear();
            }
        }

        public static byte[] Serialize<T>(T value) => JsonSerializer.SerializeToUtf8Bytes(value, GetTypeInfo<T>());

        public static Envelope Deserialize(ReadOnlyMemory<byte> text)
        {
            ValidateUtf8(text.Span);
            using JsonDocument document = Parse(text);
            JsonElement root = document.RootElement;
            // A root that has the request-type property is a pushed request, and anything else is
            // decoded as a response.
            return root.TryGetProperty(StringResources.CachedString635(), out _) ? DecodeRequest(root) : DecodeResponse(root);
        }

        public static T DeserializeResponse<T>(ReadOnlyMemory<byte> frame) where T : class, IShutdown
        {
            // Pushed requests throw here, because only a ResponseFrame carries a result.
            if (Deserialize(frame) is not ResponseFrame response)
                throw new ParseException(StringResources.CachedString636());
            return DeserializeResult<T>(response);
        }

        public static T DeserializeResult<T>(ResponseFrame response) where T : class, IShutdown
        {
            // A failed response throws IpcException carrying its error code, or a fixed message
            // when the code is null.
            if (!response.IsSuccess)
                throw new IpcException(response.Error ?? StringResources.CachedString637());
            return DeserializeElement<T>(response.Result);
        }

        public static T DeserializeElement<T>(JsonElement value) where T : class, IShutdown
        {
            // A non-object value, any of the three caught serializer exceptions and a null result
            // all become a ParseException naming only the target type.
            if (value.ValueKind != JsonValueKind.Object)
                throw new ParseException(typeof(T).Name);

            T message;
            try
            {
                message = JsonSerializer.Deserialize(value, GetTypeInfo<T>());
            }
            catch (JsonException)
            {
                throw new ParseException(typeof(T).Name);
            }
            catch (InvalidOperationException)
            {
                throw new ParseException(typeof(T).Name);
            }
            catch (NotSupportedException)
            {
                throw new ParseException(typeof(T).Name);
            }

            if (message is null)
                throw new ParseException(typeof(T).Name);
            // Validate is called on each decoded message before it is returned.
            message.Validate();
            return message;
        }

        /// <summary>Syntactically validates the exact received frame and its bounded structural shape before System.Text.Json allocates an object model.</summary>
        public static void ValidateUtf8(ReadOnlySpan<byte> payload)
        {
            if (payload.IsEmpty)
                throw new ParseException(StringResources.CachedString638());
            try
            {
                // Only the possible throw matters here: counting characters decodes the whole span
                // and surfaces invalid UTF-8 as DecoderFallbackException.
                _ = UTF8Encoding.GetCharCount(payload);
            }
            catch (DecoderFallbackException)
            {
                throw new ParseException(StringResources.CachedString639());
            }

            // JsonException from the reader and InvalidOperationException from GetString are both
            // turned into ParseException, each with its own message.
            try
            {
                ValidateEncodedShape(payload);
            }
            catch (JsonException)
            {
                throw new ParseException(StringResources.CachedString640());
            }
            catch (InvalidOperationException)
            {
                throw new ParseException(StringResources.CachedString641());
            }
        }

        private static void ValidateEncodedShape(ReadOnlySpan<byte> payload)
        {
            Utf8JsonReader reader = new(payload, ReaderOptions);
            // The root must be an object, so a top-level array or scalar fails here.
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                throw new ParseException(StringResources.CachedString642());

            // There is one set of property names per open object. Arrays push nothing, so Peek
            // always returns the innermost enclosing object when a name is read.
            Stack<HashSet<string>> levels = new();
            levels.Push(new HashSet<string>(StringComparer.Ordinal));
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.StartObject:
                        levels.Push(new HashSet<string>(StringComparer.Ordinal));
                        break;
                    case JsonTokenType.EndObject:
                        _ = levels.Pop();
                        break;
                    case JsonTokenType.PropertyName:
                        if (!HasValidEscapes(reader.ValueSpan) || !levels.Peek().Add(reader.GetString()))
                            throw new ParseException(StringResources.CachedString643());
                        break;
                    case JsonTokenType.String:
                        if (!HasValidEscapes(reader.ValueSpan))
                            throw new ParseException(StringResources.CachedString641());
                        // Calling GetString forces unescaping and transcoding, so a bad value
                        // throws during validation rather than later.
                        _ = reader.GetString();
                        break;
                    case JsonTokenType.Number:
                        // Only integer literals pass: 12 is accepted, while 1.0 and 1e2 are
                        // rejected.
                        if (reader.ValueSpan.IndexOfAny((byte)'.', (byte)'e', (byte)'E') >= 0)
                            throw new ParseException(StringResources.CachedString644());
                        break;
                    case JsonTokenType.Null:
                        // A null is rejected anywhere in the frame, not only at the top level.
                        throw new ParseException(StringResources.CachedString645());
                }
            }
        }

        /// <summary>Validates every JSON string's escapes, including the UTF-16 surrogate pairing of <c>\u</c> escapes.</summary>
        internal static bool HasValidEscapes(ReadOnlySpan<byte> value)
        {
            // Scans the raw escaped bytes from ValueSpan. A backslash followed by anything other
            // than u skips two bytes without checking the escape letter.
            int index = 0;
            while (index < value.Length)
            {
                if (value[index] != '\\')
                {
                    index++;
                    continue;
                }

                if (index + 1 >= value.Length)
                    return false;
                if (value[index + 1] != 'u')
                {
                    index += 2;
                    continue;
                }
                if (!TryReadHex(value, index + 2, out int high))
                    return false;
                index += 6;
                if (high is >= 0xDC00 and <= 0xDFFF)
                    return false;
                if (high is >= 0xD800 and <= 0xDBFF)
                {
                    if (index + 6 > value.Length || value[index] != '\\' || value[index + 1] != 'u' || !TryReadHex(value, index + 2, out int low) || low is < 0xDC00 or > 0xDFFF)
                        return false;
                    index += 6;
                }
            }
            return true;
        }

        private static bool TryReadHex(ReadOnlySpan<byte> bytes, int offset, out int value)
        {
            value = 0;
            if (offset + 4 > bytes.Length)
                return false;
            for (int index = offset; index < offset + 4; index++)
            {
                int digit = bytes[index] switch
                {
                    >= (byte)'0' and <= (byte)'9' => bytes[index] - '0',
                    >= (byte)'a' and <= (byte)'f' => bytes[index] - 'a' + 10,
                    >= (byte)'A' and <= (byte)'F' => bytes[index] - 'A' + 10,
                    _ => -1,
                };
                if (digit < 0)
                    return false;
                // Hex digits of either case accumulate big-endian, so '00e9' and '00E9' both give
                // 0xE9.
                value = (value << 4) | digit;
            }
            return true;
        }

        private static JsonDocument Parse(ReadOnlyMemory<byte> text)
        {
            try
            {
                // Deserialize disposes this document through its using statement, so any element
                // that must outlive that call has to be cloned.
                return JsonDocument.Parse(text, DocumentOptions);
            }
            catch (JsonException)
            {
                throw new ParseException(StringResources.CachedString640());
            }
        }

        private static Envelope DecodeRequest(JsonElement value)
        {
            // The object must hold exactly these three properties, no more and no fewer.
            Require(value, StringResources.CachedString635(), StringResources.CachedString646(), StringResources.CachedString463());
            JsonElement type = value.GetProperty(StringResources.CachedString635());
            if (type.ValueKind != JsonValueKind.String)
                throw new ParseException(StringResources.CachedString635());
            // The request number must lie between 1 and Validators.MaxSafeInteger.
            long number = ReadRange(value.GetProperty(StringResources.CachedString646()), 1, Validators.MaxSafeInteger, StringResources.CachedString646());
            JsonElement payload = value.GetProperty(StringResources.CachedString463());
            string name = type.GetString();
            // Only two request type names are known, and each maps its payload to a typed push
            // frame. Any other name fails.
            if (name == StringResources.CachedString200())
                return new SnapshotPush(number, DeserializeElement<ClientStatus>(payload));
            if (name == StringResources.CachedString647())
                return new SessionPush(number, DeserializeElement<ActiveSession>(payload));
            throw new ParseException(StringResources.CachedString635());
        }

        private static ResponseFrame DecodeResponse(JsonElement value)
        {
            // The success flag must be a JSON boolean. When it is missing or of another kind, the
            // frame fails at the end of this method.
            if (value.TryGetProperty(StringResources.CachedString648(), out JsonElement flag) && (flag.ValueKind == JsonValueKind.True || flag.ValueKind == JsonValueKind.False))
            {
                if (flag.ValueKind == JsonValueKind.True)
                {
                    Require(value, StringResources.CachedString379(), StringResources.CachedString648(), StringResources.CachedString649());
                    // A successful response needs an id of at least 1.
                    int id1 = (int)ReadRange(value.GetProperty(StringResources.CachedString379()), 1, int.MaxValue, StringResources.CachedString379());
                    JsonElement payload = value.GetProperty(StringResources.CachedString649());
                    if (payload.ValueKind != JsonValueKind.Object)
                        throw new ParseException(StringResources.CachedString649());
                    // Clone keeps the result usable after Deserialize disposes the JsonDocument.
                    return new ResponseFrame(id1, true, payload.Clone(), null);
                }

                Require(value, StringResources.CachedString379(), StringResources.CachedString648(), StringResources.CachedString628());
                // Unlike a successful response, an error response may carry id 0.
                int id0 = (int)ReadRange(value.GetProperty(StringResources.CachedString379()), 0, int.MaxValue, StringResources.CachedString379());
                JsonElement error = value.GetProperty(StringResources.CachedString628());
                // The error object must contain exactly its code and message properties.
                Require(error, StringResources.CachedString404(), StringResources.CachedString650());
                JsonElement code = error.GetProperty(StringResources.CachedString404());
                JsonElement text = error.GetProperty(StringResources.CachedString650());
                if (code.ValueKind != JsonValueKind.String || !AccountErrorChecker.IsKnownCode(code.GetString()))
                    throw new ParseException(StringResources.CachedString404());
                if (text.ValueKind != JsonValueKind.String)
                    throw new ParseException(StringResources.CachedString650());
                // The message must be 1 to 256 characters long, but it is only checked and not
                // kept; the frame stores just the code.
                Validators.RequireLengthInRange(text.GetString(), 1, 256, StringResources.CachedString650());
                return new ResponseFrame(id0, false, default, code.GetString());
            }

            throw new ParseException(StringResources.CachedString648());
        }

        private static void Require(JsonElement value, params string[] names)
        {
            if (value.ValueKind != JsonValueKind.Object)
                throw new ParseException(StringResources.CachedString642());
            // Counts properties and rejects any name outside the list. Because
            // ValidateEncodedShape already rejected duplicate names, a count equal to names.Length
            // means every listed name is present. For example, with three names and an object
            // holding only two of them, seen is 2 and the check fails.
            int seen = 0;
            foreach (JsonProperty property in value.EnumerateObject())
            {
                if (Array.IndexOf(names, property.Name) < 0)
                    throw new ParseException(StringResources.CachedString643());
                seen++;
            }
            if (seen != names.Length)
                throw new ParseException(StringResources.CachedString643());
        }

        private static long ReadRange(JsonElement value, long minimum, long maximum, string error)
        {
            // The value must be a JSON number that fits in a long before the range check runs.
            if (value.ValueKind != JsonValueKind.Number || !value.TryGetInt64(out long result))
                throw new ParseException(error);
            Validators.RequireInRange(result, minimum, maximum, error);
            return result;
        }
    }
}
