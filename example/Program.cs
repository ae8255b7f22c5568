using System;
using System.IO;
using SuperWx;

// Usage: dotnet run --project example -- <account id> <text>
var id = args.Length > 0 ? args[0] : "account1";
var text = args.Length > 1 ? args[1] : "hello";

var withoutPsk = new OneWX(id, null);
// The PSK is 32 random bytes, and the OneWX built from it keeps that array as Tls.PSK.
var withPsk = new OneWX(id, ((byte)0).CreateRandomBytes(32));
Console.WriteLine($"{id} without PSK: client seq {withoutPsk.Tls.GetClientSeq()}, server seq {withoutPsk.Tls.GetServerSeq()}");
Console.WriteLine($"{id} with PSK {withPsk.Tls.PSK.ToString(16, 2)}: client seq {withPsk.Tls.GetClientSeq()}, server seq {withPsk.Tls.GetServerSeq()}");

var bytes = text.UTF8Bytes();
// The length goes out as a varint, so "hello" gives 05 and a 300-byte text would give AC 02.
Console.WriteLine($"varint of length {bytes.Length}: {bytes.Length.Varints().ToString(16, 2)}");
Console.WriteLine($"hex: {bytes.ToString(16, 2)}");
Console.WriteLine($"CRC32: {text.Crc32():X8}, Adler32: {bytes.Adler32():X8}");

var compressed = new MemoryStream(bytes).ZIPCompress();
// ZIPCompress hands back the stream it wrote into, so rewind it before ZIPDECompress reads it,
// just as the compression test does.
compressed.Position = 0;
Console.WriteLine($"compressed: {((MemoryStream)compressed).ToArray().ToString(16, 2)}");
var restored = compressed.ZIPDECompress();
Console.WriteLine($"decompressed: {((MemoryStream)restored).ToArray().UTF8String()}");
