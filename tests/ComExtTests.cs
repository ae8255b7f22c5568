using System;
using System.Buffers;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using SuperWx;
using SuperWx.BF;
using Xunit;

public class ComExtTests
{
    [Fact]
    public void XmlFieldsResolveUnderMsgOrDocument()
    {
        // "img" is found inside <msg>, while "root/t" is resolved as a path from the document
        // root.
        var element = "<msg><img len=\"12\" empty=\"\" bad=\"x\"><n>7</n><e></e><t>a</t></img></msg>".GetXmlElement("img");
        Assert.Equal("12", element.GetAttribute("len"));
        Assert.Equal("a", "<root><t>a</t></root>".GetXmlElement("root/t").InnerText);
        // A missing element gives null rather than throwing.
        Assert.Null("<msg><img/></msg>".GetXmlElement("voice"));

        Assert.True(element.TryGetAttributeInt("len", out var len) && len == 12);
        Assert.False(element.TryGetAttributeInt("none", out len));
        // A missing attribute, an empty one and a non-numeric one all make the int lookup fail.
        Assert.False(element.TryGetAttributeInt("empty", out len));
        Assert.False(element.TryGetAttributeInt("bad", out len));
        Assert.True(element.TryGetAttribute("bad", out var text) && text == "x");
        // On failure TryGetAttribute sets text to null, and an empty value counts as a failure.
        Assert.False(element.TryGetAttribute("none", out text) || text != null);
        Assert.False(element.TryGetAttribute("empty", out text));

        Assert.True(element.TryGetInnerText("t", out text) && text == "a");
        // Unlike TryGetAttribute, a failed inner-text lookup sets text to "" and not null.
        Assert.False(element.TryGetInnerText("e", out text) || text != "");
        Assert.False(element.TryGetInnerText("none", out text) || text != "");
        Assert.True(element.TryGetInnerTextInt("n", out var number) && number == 7);
        Assert.False(element.TryGetInnerTextInt("e", out number));
        Assert.False(element.TryGetInnerTextInt("t", out number));
        // A failed number lookup leaves it at 0.
        Assert.False(element.TryGetInnerTextInt("none", out number) || number != 0);
    }

    [Fact]
    public void HexAndUtf8()
    {
        // Output is uppercase hex, while parsing also accepts lowercase.
        Assert.Equal("0AFF", new byte[] { 0x0A, 0xFF }.ToString(16, 2));
        Assert.Equal(new byte[] { 0x0A, 0xFF }, "0aFF".ToByteArray(16, 2));
        // Only base 16 with two characters per byte is supported, and anything else throws.
        Assert.Throws<NotSupportedException>(() => new byte[1].ToString(10, 2));
        Assert.Throws<NotSupportedException>(() => "0A".ToByteArray(16, 4));
        Assert.Equal(new byte[] { 0xE4, 0xB8, 0xAD }, "中".UTF8Bytes());
        Assert.Equal("中", new byte[] { 0xE4, 0xB8, 0xAD }.UTF8String());
    }

    [Fact]
    public void Hashes()
    {
        Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", "abc".UTF8Bytes().Sha256().ToString(16, 2));
        // HmacSHA256 is called on the message and takes the key as its argument.
        Assert.Equal("5BDCC146BF60754E6A042426089575C75A003F089D2739839DEC58B964EC3843",
            "what do ya want for nothing?".UTF8Bytes().HmacSHA256("Jefe".UTF8Bytes()).ToString(16, 2));
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", "abc".UTF8Bytes().ToByteMd5().ToString(16, 2));
        // The string form of MD5 is uppercase hex, matching the byte form.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", "abc".ToMd5());
    }

    [Fact]
    public void Checksums()
    {
        // The string and byte overloads must agree, which pins the string overload to UTF-8 bytes.
        Assert.Equal(0xCBF43926u, "123456789".Crc32());
        Assert.Equal(0xCBF43926u, "123456789".UTF8Bytes().Crc32());
        Assert.Equal(0x11E60398u, "Wikipedia".UTF8Bytes().Adler32());
        // Passing an earlier checksum as the seed chains chunks: "Wiki" and then "pedia" equals
        // "Wikipedia".
        Assert.Equal(0x11E60398u, "pedia".UTF8Bytes().Adler32("Wiki".UTF8Bytes().Adler32()));
    }

    [Fact]
    public void CompressionRoundTripsInZlibFormat()
    {
        var data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
        var compressed = new MemoryStream(data).ZIPCompress();
        compressed.Position = 0;
        var restored = compressed.ZIPDECompress();
        Assert.Equal(data, ((MemoryStream)restored).ToArray());

        // Decoding the runtime's own ZLibStream output shows the format is zlib and not raw
        // deflate or gzip. leaveOpen keeps runtime readable after disposal flushes it.
        var runtime = new MemoryStream();
        using (var zlib = new ZLibStream(runtime, CompressionLevel.Optimal, true))
        {
            zlib.Write(data);
        }
        runtime.Position = 0;
        Assert.Equal(data, ((MemoryStream)runtime.ZIPDECompress()).ToArray());
    }

    [Fact]
    public void Varints()
    {
        var expected = new byte[] { 0xAC, 0x02 };
        // 300 is 0b1_0010_1100. Its low seven bits 0x2C plus the continuation bit give 0xAC, and
        // the remaining 2 gives 0x02.
        Assert.Equal(expected, 300.Varints());
        Assert.Equal(expected, 300u.Varints());
        Assert.Equal(expected, ((short)300).Varints());
        Assert.Equal(expected, 300L.Varints());
        Assert.Equal(new byte[] { 0x7F }, 127.Varints());
        // A full 32-bit value takes five bytes.
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x0F }, uint.MaxValue.Varints());

        var reader = new SequenceReader<byte>(new ReadOnlySequence<byte>(expected));
        Assert.Equal(300, ComExt.DecodeVByte32(ref reader));
        reader = new SequenceReader<byte>(new ReadOnlySequence<byte>(new byte[] { 0x81, 0x05 }));
        // GetVarints puts the first byte high and keeps its top bit, so 0x81, 0x05 gives 0x81 *
        // 128 + 5 = 16517.
        Assert.Equal((0x81 << 7) + 5, ComExt.GetVarints(ref reader));
        reader = new SequenceReader<byte>(new ReadOnlySequence<byte>(new byte[] { 0x81 }));
        // With no byte after 0x81 the value is still shifted, giving 16512.
        Assert.Equal(0x81 << 7, ComExt.GetVarints(ref reader));
    }

    [Fact]
    public void ByteOrderAndRotation()
    {
        Assert.Equal(new byte[] { 0x01, 0x02 }, ((short)0x0102).BigEndian());
        Assert.Equal(new byte[] { 0xFF, 0xFE }, ((ushort)0xFFFE).BigEndian());
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, 0x01020304.BigEndian());
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, 0x01020304u.BigEndian());
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0x0102030405060708L.BigEndian());
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0x0102030405060708UL.BigEndian());
        Assert.Equal(new byte[] { 4, 3, 2, 1 }, 0x01020304.LittleEndian());
        Assert.Equal(new byte[] { 2, 1 }, ((short)0x0102).LittleEndian());

        Assert.Equal((ushort)0xFFFE, new byte[] { 0xFF, 0xFE }.GetBigUInt16());
        Assert.Equal((short)0x0102, new byte[] { 1, 2 }.GetBigInt16());
        Assert.Equal(0x01020304, new byte[] { 1, 2, 3, 4 }.GetBigInt32());
        // A top byte of 0xFF checks that the unsigned readers do not sign-extend.
        Assert.Equal(0xFF020304u, new byte[] { 0xFF, 2, 3, 4 }.GetBigUInt32());
        Assert.Equal(0x0102030405060708L, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }.GetBigInt64());
        Assert.Equal(0xFF02030405060708UL, new byte[] { 0xFF, 2, 3, 4, 5, 6, 7, 8 }.GetBigUInt64());
        Assert.Equal(0x01020304, new byte[] { 4, 3, 2, 1 }.GetLittleInt32());
        Assert.Equal(0xFF020304u, 0xFF020304u.LittleEndian().GetLittleUInt32());
        Assert.Equal((short)0x0102, ((short)0x0102).LittleEndian().GetLittleInt16());
        Assert.Equal((ushort)0xFFFE, ((ushort)0xFFFE).LittleEndian().GetLittleUInt16());
        Assert.Equal(0x0102030405060708L, 0x0102030405060708L.LittleEndian().GetLittleInt64());
        Assert.Equal(0xFF02030405060708UL, 0xFF02030405060708UL.LittleEndian().GetLittleUInt64());

        Assert.Equal(0x80000000u, 1u.Ror(1));
        // Ror rotates right, so 0x12345674 by 4 moves the low 4 to the top and gives 0x41234567.
        Assert.Equal(0x41234567u, 0x12345674u.Ror(4));
    }

    [Fact]
    public void Time()
    {
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // ToDateTime gives local time, so it is converted back to UTC to compare.
        Assert.Equal(epoch.AddSeconds(86400), 86400L.ToDateTime().ToUniversalTime());
        // GetDateFromSecond adds a fixed 8 hours whatever the machine's zone is.
        Assert.Equal(new DateTime(1970, 1, 2, 8, 0, 0), 86400u.GetDateFromSecond());
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // The receiver is not what gets measured: DateTime.MinValue still gives the current time,
        // and the 2 s window allows for the clock moving on.
        Assert.InRange(DateTime.MinValue.UtcMillisecondsFrom19700101() - now, 0, 2000);
        Assert.InRange(DateTime.MinValue.UtcSecondFrom19700101() - now / 1000, 0, 2);
    }

    [Fact]
    public void IdentifiersAndRandomData()
    {
        var apns = ComExt.RandomApnsString();
        Assert.Matches("^<([0-9a-f]{8} ){7}[0-9a-f]{8}>$", apns);
        Assert.Equal(16, ((byte)0).CreateRandomBytes(16).Length);
        Assert.Equal("01234567-89ab-cdef-0123-456789abcdef", "0123456789abcdef0123456789abcdef".GetUUID());
        // GetGuid lays out the MD5 of its input, which matches the "abc" hash above, in 8-4-4-4-12
        // form.
        Assert.Equal("90015098-3CD2-4FB0-D696-3F7D28E17F72", "abc".GetGuid());
        // Even null yields a parseable GUID.
        Assert.True(Guid.TryParse(((string)null).GetGuid(), out _));
    }

    [ProtoContract]
    public class Sample
    {
        [ProtoMember(1)]
        public string Name { get; set; }
    }

    [Fact]
    public void Protobuf()
    {
        var bytes = new Sample { Name = "a" }.Serialize();
        // The tag 0x0A is field 1 with wire type 2, followed by length 1 and 'a'.
        Assert.Equal(new byte[] { 0x0A, 0x01, 0x61 }, bytes);
        Assert.Equal("a", bytes.Deserialize<Sample>().Name);
    }

    [Fact]
    public async Task TimeoutAsyncReturnsInTimeOrDropsTheRequest()
    {
        var account = new OneWX("acct", null);
        var request = new BFRequest { weixin = account, Seq = 9, RequestTypeInfo = new RequestTypeInfo { Url = "/cgi/test" } };
        var done = new TaskCompletionSource<object>();
        done.SetResult("reply");
        Assert.Equal("reply", await done.TimeoutAsync(request, TimeSpan.FromSeconds(5)));

        var pending = new TaskCompletionSource<object>();
        // Registering the request makes it possible to check that a timeout removes it.
        account.Tls.SeqDic[9] = request;
        // On timeout the source is faulted, the sequence entry is dropped, and the message names
        // both the account and the URL.
        var error = await Assert.ThrowsAsync<Exception>(() => pending.TimeoutAsync(request, TimeSpan.FromMilliseconds(20)));
        Assert.Contains("acct", error.Message);
        Assert.Contains("/cgi/test", error.Message);
        Assert.False(account.Tls.SeqDic.ContainsKey(9));
        Assert.True(pending.Task.IsFaulted);
    }

    [Fact]
    public void SendTimeoutExceptionGivesWhatWasSentAsJson()
    {
        var json = JObject.Parse(new SendTimeoutException("late", new byte[] { 1, 2 }, "/cgi/test", 7, 8, true, "acct").ToString());
        Assert.Equal("late", (string)json["Message"]);
        // The protobuf bytes come out as base64, so 01 02 becomes "AQI=".
        Assert.Equal("AQI=", (string)json["SendProtoBuf"]);
        Assert.Equal("/cgi/test", (string)json["SendUrl"]);
        Assert.Equal(7u, (uint)json["SendCgi"]);
        Assert.Equal(8u, (uint)json["SendCmd"]);
        Assert.True((bool)json["IsLonglink"]);
        Assert.Equal("acct", (string)json["OriginId"]);
    }
}
