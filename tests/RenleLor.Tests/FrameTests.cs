using System.Buffers.Binary;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using App.Metadata;
using App.Models;
using App.Serialization;
using Xunit;

namespace RenleLor.Tests;

public class FrameTests
{
    private static JsonObject Status() => new()
    {
        ["state"] = StringResources.CachedString8(),
        ["generation"] = 7,
        ["line"] = 3,
        ["protocol"] = StringResources.CachedString151(),
        ["since"] = 100,
        ["error"] = "",
    };

    private static byte[] Bytes(JsonNode node) => Encoding.UTF8.GetBytes(node.ToJsonString());

    /// <summary>
    /// Builds a four-byte little-endian length prefix and a body of 'x' bytes; the declared length
    /// may differ from the real one, so Frame(8, 3) promises 8 bytes and holds 3.
    /// </summary>
    private static byte[] Frame(int declaredLength, int bodyLength)
    {
        var frame = new byte[4 + bodyLength];
        BinaryPrimitives.WriteUInt32LittleEndian(frame, (uint)declaredLength);
        frame.AsSpan(4).Fill((byte)'x');
        return frame;
    }

    [Fact]
    public async Task FrameReader_RoundTripsAFrameAndEndsCleanlyAtEndOfStream()
    {
        using var stream = new MemoryStream();
        await FrameReader.WriteFrameAsync(stream, new byte[] { 1, 2, 3 }, 16, default);
        stream.Position = 0;

        Assert.Equal(new byte[] { 1, 2, 3 }, await FrameReader.ReadFrameAsync(stream, 16, default));
        // The stream ends exactly at a frame boundary, which gives null instead of an exception.
        Assert.Null(await FrameReader.ReadFrameAsync(stream, 16, default));
    }

    [Fact]
    public async Task FrameReader_RejectsZeroOversizedPartialAndShortFrames()
    {
        // A declared length of zero is refused as invalid data rather than read as an empty frame.
        await Assert.ThrowsAsync<InvalidDataException>(() => FrameReader.ReadFrameAsync(new MemoryStream(Frame(0, 0)), 16, default));
        // Seventeen bytes is one over the limit of 16, so the length check alone rejects it before
        // the body is read.
        await Assert.ThrowsAsync<InvalidDataException>(() => FrameReader.ReadFrameAsync(new MemoryStream(Frame(17, 17)), 16, default));
        // Two bytes cannot hold the four-byte length prefix, so a stream cut inside the prefix
        // ends with EndOfStreamException, not null.
        await Assert.ThrowsAsync<EndOfStreamException>(() => FrameReader.ReadFrameAsync(new MemoryStream(new byte[] { 1, 0 }), 16, default));
        // Declares 8 body bytes but carries only 3.
        await Assert.ThrowsAsync<EndOfStreamException>(() => FrameReader.ReadFrameAsync(new MemoryStream(Frame(8, 3)), 16, default));
        // The writer enforces the same size limit as the reader.
        await Assert.ThrowsAsync<InvalidDataException>(() => FrameReader.WriteFrameAsync(new MemoryStream(), new byte[17], 16, default));
    }

    [Fact]
    public void SerializeFrame_WritesIdTypeAndPayloadInOrder()
    {
        var frame = JsonCodec.SerializeFrame(5, StringResources.CachedString683(), new LoginCredentials { Account = "a", Password = "p" });

        using var document = JsonDocument.Parse(frame);
        var names = document.RootElement.EnumerateObject().Select(property => property.Name).ToArray();
        // The order of the names is checked, not only their presence.
        Assert.Equal(new[] { StringResources.CachedString379(), StringResources.CachedString633(), StringResources.CachedString634() }, names);
        Assert.Equal(5, document.RootElement.GetProperty(StringResources.CachedString379()).GetInt32());
        Assert.Equal("p", document.RootElement.GetProperty(StringResources.CachedString634()).GetProperty("password").GetString());
    }

    [Fact]
    public void Deserialize_SuccessResponseCarriesItsPayload()
    {
        var frame = Bytes(new JsonObject
        {
            [StringResources.CachedString379()] = 4,
            [StringResources.CachedString648()] = true,
            [StringResources.CachedString649()] = new JsonObject { ["generation"] = 9 },
        });

        var response = Assert.IsType<SettingsRecord>(JsonCodec.Deserialize(frame));
        Assert.Equal(4, response.Id);
        Assert.True(response.IsSuccess);
        Assert.Equal(9, JsonCodec.DeserializeElement<GenerationRequest>(response.Result).Generation);
    }

    [Fact]
    public void Deserialize_FailureResponseKeepsOnlyAKnownCode()
    {
        JsonObject Failure(string code, string text) => new()
        {
            [StringResources.CachedString379()] = 0,
            [StringResources.CachedString648()] = false,
            [StringResources.CachedString628()] = new JsonObject { [StringResources.CachedString404()] = code, [StringResources.CachedString650()] = text },
        };

        var response = Assert.IsType<SettingsRecord>(JsonCodec.Deserialize(Bytes(Failure(StringResources.CachedString241(), "gone"))));
        Assert.False(response.IsSuccess);
        Assert.Equal(StringResources.CachedString241(), response.Error);
        var failed = Assert.Throws<IpcException>(() => JsonCodec.DeserializeResponse<GenerationRequest>(Bytes(Failure(StringResources.CachedString241(), "gone"))));
        Assert.Equal(StringResources.CachedString241(), failed.Code);

        // An error code that is not known makes the whole frame fail to parse.
        Assert.Throws<ParseException>(() => JsonCodec.Deserialize(Bytes(Failure("made.up", "x"))));
        // A known code with an empty message text fails as well.
        Assert.Throws<ParseException>(() => JsonCodec.Deserialize(Bytes(Failure(StringResources.CachedString241(), ""))));
    }

    [Fact]
    public void Deserialize_PushDecodesStatusAndCounters()
    {
        var push = Assert.IsType<NumberedEntry>(JsonCodec.Deserialize(Bytes(new JsonObject
        {
            [StringResources.CachedString635()] = StringResources.CachedString200(),
            [StringResources.CachedString646()] = 1,
            [StringResources.CachedString463()] = Status(),
        })));
        Assert.Equal(1, push.Sequence);
        Assert.Equal(3, push.Snapshot.Line);

        var counters = Assert.IsType<KeyedEntry>(JsonCodec.Deserialize(Bytes(new JsonObject
        {
            [StringResources.CachedString635()] = StringResources.CachedString647(),
            [StringResources.CachedString646()] = 2,
            [StringResources.CachedString463()] = new JsonObject { ["generation"] = 7, ["rx"] = 10, ["tx"] = 20 },
        })));
        Assert.Equal(10, counters.Session.BytesReceived);
    }

    [Theory]
    [InlineData("extra")]
    [InlineData("null")]
    [InlineData("float")]
    [InlineData("sequence")]
    [InlineData("type")]
    [InlineData("state")]
    public void Deserialize_RejectsPushesThatBreakTheStrictRules(string fault)
    {
        // The push holds this same node, so the edits made to status below show up in the
        // serialized push.
        var status = Status();
        var push = new JsonObject
        {
            [StringResources.CachedString635()] = fault == "type" ? "other" : StringResources.CachedString200(),
            [StringResources.CachedString646()] = fault == "sequence" ? 0 : 1,
            [StringResources.CachedString463()] = status,
        };
        switch (fault)
        {
            case "extra": status["more"] = 1; break;
            case "null": status["error"] = null; break;
            case "float": status["since"] = 1.5; break;
            case "state": status["state"] = "nowhere"; break;
        }

        Assert.Throws<ParseException>(() => JsonCodec.Deserialize(Bytes(push)));
    }

    [Fact]
    public void Deserialize_RejectsDuplicateKeysBadEscapesAndNonObjects()
    {
        string id = StringResources.CachedString379();
        // The same key twice is rejected even though each value alone is valid.
        Assert.Throws<ParseException>(() => JsonCodec.Deserialize(Encoding.UTF8.GetBytes($"{{\"{id}\":1,\"{id}\":2}}")));
        // A lone low surrogate escape is rejected.
        Assert.Throws<ParseException>(() => JsonCodec.Deserialize(Encoding.UTF8.GetBytes("{\"a\":\"\\udc00\"}")));
        Assert.Throws<ParseException>(() => JsonCodec.Deserialize(Encoding.UTF8.GetBytes("[1]")));
        // 0xff never occurs in valid UTF-8.
        Assert.Throws<ParseException>(() => JsonCodec.Deserialize(new byte[] { (byte)'{', 0xff, (byte)'}' }));
    }
}
