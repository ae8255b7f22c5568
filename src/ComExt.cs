using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ProtoBuf;
using System.Zlib;
using SuperWx.BF;
using System.Xml;
using SuperWx.algorithm;

namespace SuperWx
{
    public static class ComExt
    {
        public static DateTime ToDateTime(this long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
        }






        /// <summary>
        /// Parses the whole string as a document, so malformed XML throws here. When the text
        /// contains "&lt;msg&gt;", the node path is resolved under the msg root; otherwise it is
        /// resolved from the document itself. A path that matches nothing returns null.
        /// </summary>
        public static XmlElement GetXmlElement(this string xml, string node)
        {
            XmlDocument document = new XmlDocument
            {
                InnerXml = xml
            };
            if (xml.Contains("<msg>"))
            {
                return (XmlElement)document.SelectSingleNode($"msg/{node}");
            }
            return (XmlElement)document.SelectSingleNode($"{node}");
        }

        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, so a missing, empty or
        /// non-numeric attribute returns false. On false, result is 0.
        /// </summary>
        public static bool TryGetAttributeInt(this XmlElement element, string attribute, out int result)
        {
            var data = element.GetAttribute(attribute);
            if (string.IsNullOrEmpty(data))
            {
                result = 0;
                return false;
            }
            else
            {
                return int.TryParse(data, out result);
            }
        }
        /// <summary>
        /// A missing or empty attribute gives null and false; any non-empty value is returned
        /// unchanged.
        /// </summary>
        public static bool TryGetAttribute(this XmlElement element, string attribute, out string result)
        {
            var data = element.GetAttribute(attribute);
            if (string.IsNullOrEmpty(data))
            {
                result = null;
                return false;
            }
            else
            {
                result = data;
                return true;
            }
        }
        /// <summary>
        /// A missing node or empty inner text is reported as false with result "", so callers can
        /// tell it apart from real content.
        /// </summary>
        public static bool TryGetInnerText(this XmlElement element, string node, out string result)
        {
            var data = element.SelectSingleNode(node)?.InnerText;
            if (string.IsNullOrEmpty(data))
            {
                result = "";
                return false;
            }
            else
            {
                result = data;
                return true;
            }
        }
        /// <summary>
        /// A missing node or empty text gives 0 and false; otherwise the result is whatever
        /// int.TryParse yields.
        /// </summary>
        public static bool TryGetInnerTextInt(this XmlElement element, string node, out int result)
        {
            var data = element.SelectSingleNode(node)?.InnerText;
            if (string.IsNullOrEmpty(data))
            {
                result = 0;
                return false;
            }
            else
            {
                return int.TryParse(data, out result);
            }
        }





        private static Random random = new Random();
        /// <summary>
        /// Builds "&lt;" + length groups + "&gt;". Each group is 4 random bytes as 8 lowercase hex
        /// digits, and groups are separated by one space. With the default length of 8 this gives 8
        /// groups and 71 characters between the brackets.
        /// </summary>
        public static string RandomApnsString(int length = 8)
        {
            var sb = new StringBuilder();
            sb.Append("<");
            Random objRandom = new Random();  //创建随机数对象 
            var rb = new byte[4];
            for (int i = 0; i < length; i++)
            {
                objRandom.NextBytes(rb);
                sb.Append(rb.ToString(16, 2).ToLower() + " ");
            }
            var tempstr = sb.ToString();
            // Drops the trailing space left after the last group, before the closing bracket is
            // appended.
            sb = new StringBuilder(tempstr.Substring(0, tempstr.Length - 1));
            sb.Append(">");
            return sb.ToString();
        }
        /// <summary>
        /// CRC32 校验
        /// </summary>
        public static uint Crc32(this byte[] data)
        {
            return Zlib.Crc32(data);
        }
        /// <summary>
        /// CRC32 校验 (UTF8)
        /// </summary>
        public static uint Crc32(this string data)
        {
            return Zlib.Crc32(data.UTF8Bytes());
        }
        /// <summary>
        /// sha256 二进制
        /// </summary>
        public static byte[] Sha256(this byte[] buffers)
        {
            using (var mySha256 = SHA256.Create())
            {
                return mySha256.ComputeHash(buffers);
            }
        }
        /// <summary>
        /// HMacSHA256加密算法
        /// </summary>
        public static byte[] HmacSHA256(this byte[] info, byte[] key)
        {
            using (var hmacsha256 = new HMACSHA256(key))
            {
                return hmacsha256.ComputeHash(info);
            }
        }
        /// <summary>
        /// 随机字节构建 
        /// </summary>
        public static byte[] CreateRandomBytes(this byte b, int length)
        {
            var bytes = new byte[length];
            // The byte receiver is ignored and exists only to allow extension-call syntax. Bytes
            // come from the shared Random instance.
            random.NextBytes(bytes);
            return bytes;
        }
        private static readonly DateTime Utc_1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The argument is ignored; the current UTC time is used. Fractional seconds are truncated
        /// by the cast.
        /// </summary>
        public static uint UtcSecondFrom19700101(this DateTime time)
        {
            return (uint)(DateTime.UtcNow - Utc_1970).TotalSeconds;
        }
        /// <summary>
        /// The argument is ignored here too; this returns current UTC milliseconds since the epoch.
        /// </summary>
        public static long UtcMillisecondsFrom19700101(this DateTime time)
        {
            return (long)(DateTime.UtcNow - Utc_1970).TotalMilliseconds;
        }
        public static DateTime GetDateFromSecond(this uint timespan)
        {
            // Applies a fixed +8 hour offset to the UTC epoch time instead of using the machine's
            // local zone.
            return Utc_1970.AddSeconds(timespan).AddHours(8);
        }
        /// <summary>
        /// Only hex with width 2 is supported, and output is uppercase. For example, {0x0A, 0xFF}
        /// gives "0AFF". Any other radix or width throws NotSupportedException.
        /// </summary>
        public static string ToString(this byte[] bytes, int radix, int width)
        {
            if (radix == 16 && width == 2)
            {
                var sb = new StringBuilder();
                foreach (var item in bytes)
                {
                    sb.Append(item.ToString("X2"));
                }
                return sb.ToString();
            }
            else
            {
                throw new NotSupportedException("只支持 16 ，2");
            }
        }
        /// <summary>
        /// Rotates right by c bits. Working in long keeps the left-shifted bits until the final
        /// cast truncates them to 32 bits. For example, 0x00000001 rotated right by 1 gives
        /// 0x80000000.
        /// </summary>
        public static uint Ror(this uint s, uint c)
        {
            long t = s;
            return (uint)((t >> (int)c) | (t << (32 - (int)c)));
        }
        /// <summary>
        /// 二进制 MD5
        /// </summary>
        public static byte[] ToByteMd5(this byte[] data)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                return md5.ComputeHash(data);
            }
        }

        /// <summary>
        /// The string is encoded with Encoding.Default, so the same text can hash differently on
        /// hosts with different default encodings. The result is 32 uppercase hex characters.
        /// </summary>
        public static string ToMd5(this string data)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                var bytes = md5.ComputeHash(Encoding.Default.GetBytes(data));
                return bytes.ToString(16, 2);
            }
        }


        /// <summary>
        /// 32 变长编码
        /// CGI中有32bit Uint变长编码，中文描述为“32 位无符号整数变长编码（此版本中不使用）”
        // 编码规则： 
        // 1. 每个数据字节仅有8bit的可用数据，数据字节的值不能大于0xff（255）
        // 2. 每次右移7bit得到编码的下一个字节middle.
        // 3. middle有8个bit，前7bit取自源数据，低字节在前。最高bit表示是否为结束字节，0表示该字节是最后的一个字节，1表示后面还有新的字节。
        // var value = (300).Vint();
        // 结果 172, 2
        ///如果转化的数据小于128 则直接返回数据之本身
        /// </summary>
        public static byte[] Varints(this int dw)
        {
            // Writes 7 bits per byte, low group first, and sets the high bit on every byte except
            // the last. For example, 300 gives 0xAC, 0x02 (172, 2). Values below 128 give a single
            // byte.
            var bytes = new List<byte>();
            while ((uint)dw >= 0x80)
            {
                bytes.Add((byte)(0x80 + ((uint)dw & 0x7F)));
                dw = (int)((uint)dw >> 7);
            }
            bytes.Add((byte)dw);
            return bytes.ToArray();
        }
        /// <summary>
        /// 32 变长编码
        /// CGI中有32bit Uint变长编码，中文描述为“32 位无符号整数变长编码（此版本中不使用）”
        // 编码规则： 
        // 1. 每个数据字节仅有8bit的可用数据，数据字节的值不能大于0xff（255）
        // 2. 每次右移7bit得到编码的下一个字节middle.
        // 3. middle有8个bit，前7bit取自源数据，低字节在前。最高bit表示是否为结束字节，0表示该字节是最后的一个字节，1表示后面还有新的字节。
        // var value = (300).Vint();
        // 结果 172, 2
        ///如果转化的数据小于128 则直接返回数据之本身
        /// </summary>
        public static byte[] Varints(this uint dw)
        {
            // Same layout as the int version. uint.MaxValue takes 5 bytes.
            var bytes = new List<byte>();
            while (dw >= 0x80)
            {
                bytes.Add((byte)(0x80 + (dw & 0x7F)));
                dw >>= 7;
            }
            bytes.Add((byte)dw);
            return bytes.ToArray();
        }

        /// <summary>
        /// 32 变长编码
        /// CGI中有32bit Uint变长编码，中文描述为“32 位无符号整数变长编码（此版本中不使用）”
        // 编码规则： 
        // 1. 每个数据字节仅有8bit的可用数据，数据字节的值不能大于0xff（255）
        // 2. 每次右移7bit得到编码的下一个字节middle.
        // 3. middle有8个bit，前7bit取自源数据，低字节在前。最高bit表示是否为结束字节，0表示该字节是最后的一个字节，1表示后面还有新的字节。
        // var value = (300).Vint();
        // 结果 172, 2
        ///如果转化的数据小于128 则直接返回数据之本身
        /// </summary>
        public static byte[] Varints(this short dw)
        {
            var bytes = new List<byte>();
            while ((ushort)dw >= 0x80)
            {
                bytes.Add((byte)(0x80 + ((ushort)dw & 0x7F)));
                dw = (short)((ushort)dw >> 7);
            }
            bytes.Add((byte)dw);
            return bytes.ToArray();
        }
        
        /// 32 变长编码
        /// </summary>
        public static byte[] Varints(this long dw)
        {
            // Same layout for 64-bit values. The shift runs on ulong so no sign bits are shifted
            // in.
            var bytes = new List<byte>();
            while ((ulong)dw >= 0x80)
            {
                bytes.Add((byte)(0x80 + ((ulong)dw & 0x7F)));
                dw = (long)((ulong)dw >> 7);
            }
            bytes.Add((byte)dw);
            return bytes.ToArray();
        }



        /// <summary>
        /// Reads until a byte below 128 appears. Earlier bytes are added whole, high bit included,
        /// and then shifted up, so this is not interchangeable with DecodeVByte32. A failed TryRead
        /// leaves b at 0, which ends the loop.
        /// </summary>
        public static int GetVarints(ref SequenceReader<byte> reader)
        {
            var length = 0;
            while (true)
            {
                reader.TryRead(out var b);
                length = length + b;
                if (b < 128)
                {
                    break;
                }
                length = length << 7;
            }

            return length;

        }
        /// <summary>
        /// Decodes the layout produced by Varints: 7-bit groups, low group first. For example, 172,
        /// 2 gives 44 + (2 &lt;&lt; 7) = 300. If the reader runs out, b is 0 and decoding stops.
        /// </summary>
        public static int DecodeVByte32(ref SequenceReader<byte> reader)
        {
            var value = 0;
            var shift = 0;
            reader.TryRead(out byte b);
            while (b >= 128)
            {
                value += (b & 127) << shift;
                shift += 7;
                reader.TryRead(out b);
            }
            value += b << shift;
            return value;
        }


        #region 网络序和大小头数据转化


        /// <summary>
        /// 网络序 大头序字节数组
        /// </summary>
        public static byte[] BigEndian(this short dw)
        {
            // HostToNetworkOrder followed by GetBytes yields big-endian bytes on any host. For
            // example, 0x0102 gives {0x01, 0x02}.
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(dw));
        }
        /// <summary>
        /// 网络序 大头序字节数组
        /// </summary>
        public static byte[] BigEndian(this int dw)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(dw));
        }
        /// <summary>
        /// 网络序 大头序字节数组
        /// </summary>
        public static byte[] BigEndian(this long dw)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(dw));
        }
        /// <summary>
        /// 网络序 大头序字节数组
        /// </summary>
        public static byte[] BigEndian(this ushort dw)
        {
            // The cast to short only reinterprets the bits, so 0xFFFF still comes out as {0xFF,
            // 0xFF}.
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)dw));
        }
        /// <summary>
        /// 网络序 大头序字节数组
        /// </summary>
        public static byte[] BigEndian(this uint dw)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)dw));
        }
        /// <summary>
        /// 网络序 大头序字节数组
        /// </summary>
        public static byte[] BigEndian(this ulong dw)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder((long)dw));
        }




        /// <summary>
        /// 小头序字节数组
        /// </summary>
        public static byte[] LittleEndian(this short dw)
        {
            // BitConverter writes bytes in host order, so these methods give little-endian output
            // only on little-endian hosts.
            return BitConverter.GetBytes(dw);
        }
        /// <summary>
        /// 小头序字节数组
        /// </summary>
        public static byte[] LittleEndian(this int dw)
        {
            return BitConverter.GetBytes(dw);
        }
        /// <summary>
        /// 小头序字节数组
        /// </summary>
        public static byte[] LittleEndian(this long dw)
        {
            return BitConverter.GetBytes(dw);
        }
        /// <summary>
        /// 小头序字节数组
        /// </summary>
        public static byte[] LittleEndian(this ushort dw)
        {
            return BitConverter.GetBytes(dw);
        }
        /// <summary>
        /// 小头序字节数组
        /// </summary>
        public static byte[] LittleEndian(this uint dw)
        {
            return BitConverter.GetBytes(dw);
        }
        /// <summary>
        /// 小头序字节数组
        /// </summary>
        public static byte[] LittleEndian(this ulong dw)
        {
            return BitConverter.GetBytes(dw);
        }


        /// <summary>
        /// 获取小头序整数
        /// </summary>
        public static int GetLittleInt32(this byte[] vs)
        {
            // Reads from index 0 in host byte order; the array needs at least 4 bytes.
            return BitConverter.ToInt32(vs, 0);
        }

        /// <summary>
        /// 获取小头序整数
        /// </summary>
        public static uint GetLittleUInt32(this byte[] vs)
        {
            return BitConverter.ToUInt32(vs, 0);
        }

        /// <summary>
        /// 获取小头序整数 
        /// </summary>
        public static short GetLittleInt16(this byte[] vs)
        {
            return BitConverter.ToInt16(vs, 0);
        }

        /// <summary>
        /// 获取小头序整数
        /// </summary>
        public static ushort GetLittleUInt16(this byte[] vs)
        {
            return BitConverter.ToUInt16(vs, 0);
        }
        /// <summary>
        /// 获取小头序整数 
        /// </summary>
        public static long GetLittleInt64(this byte[] vs)
        {
            return BitConverter.ToInt64(vs, 0);
        }

        /// <summary>
        /// 获取小头序整数
        /// </summary>
        public static ulong GetLittleUInt64(this byte[] vs)
        {
            return BitConverter.ToUInt64(vs, 0);
        }

        /// <summary>
        /// 获取网络序 大头序 short int 
        /// </summary>
        public static short GetBigInt16(this byte[] vs)
        {
            // Reverses network order back to host order; the array needs at least 2 bytes, read
            // from index 0.
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt16(vs, 0));
        }
        /// <summary>
        /// 获取网络序 大头序 short uint 
        /// </summary>
        public static ushort GetBigUInt16(this byte[] vs)
        {

            // Reading as short and casting back keeps all 16 bits, so {0xFF, 0xFE} gives 0xFFFE.
            return (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(vs, 0));
        }
        /// <summary>
        /// 获取网络序 大头序 int 
        /// </summary>
        public static int GetBigInt32(this byte[] vs)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(vs, 0));
        }
        /// <summary>
        /// 获取网络序 大头序 uint 
        /// </summary>
        public static uint GetBigUInt32(this byte[] vs)
        {
            return (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(vs, 0));
        }

        /// <summary> 
        /// 获取网络序 大头序 long int 
        /// </summary>
        public static long GetBigInt64(this byte[] vs)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt64(vs, 0));
        }
        /// <summary>
        /// 获取网络序 大头序 ulong
        /// </summary>
        public static ulong GetBigUInt64(this byte[] vs)
        {
            return (ulong)IPAddress.NetworkToHostOrder(BitConverter.ToInt64(vs, 0));
        }

        #endregion



        /// <summary>
        /// Adler32 校验
        /// </summary>
        public static uint Adler32(this byte[] data)
        {
            // By the zlib convention, a null buffer returns the Adler-32 seed value, so this
            // starts a fresh checksum.
            var initial = Zlib.Adler32(0, null, 0, 0);
            return data.Adler32(initial);
        }
        /// <summary>
        /// Adler32 校验，从给定值继续
        /// </summary>
        public static uint Adler32(this byte[] data, uint adler)
        {
            return Zlib.Adler32(adler, data, 0, (uint)data.Length);
        }



        #region ZIp


        /// <summary>
        /// 将 Stream 写入到  Stream Deflate 压缩
        /// using (var stream = File.OpenRead(file))
        /// using (var outStream = File.OpenWrite("t.zip"))
        /// using (var def = new ZStreamWriter(outStream))
        /// {
        ///     stream.CopyTo(def);
        ///     def.WriteToEnd();
        /// }
        /// </summary>
        public static void CopyToStream(this Stream source, Stream target)
        {
            int count;
            byte[] buffer = new byte[2048];
            // Copies until Read returns 0. Only count bytes are written each pass, so a short
            // final read is handled.
            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, count);
            }
            target.Flush();
        }

        public static Stream ZIPCompress(this Stream source)
        {
            var outStream = new MemoryStream();
            // WriteToEnd must run after the copy so that the compressed stream is completed. The
            // returned stream is positioned after the last written byte, so seek to 0 before
            // reading it.
            var def = new ZStreamWriter(outStream);
            source.CopyToStream(def);
            def.WriteToEnd();
            return outStream;
        }

        public static Stream ZIPDECompress(this Stream source)
        {
            var outStream = new MemoryStream();
            // The output is positioned at its end as well and must be rewound before it is read.
            var dec = new ZLibStreamReader(source);
            dec.CopyToStream(outStream);
            return outStream;
        }
        #endregion



        /// <summary>
        /// 36 位 UUID
        /// </summary>
        public static string GetUUID(this string data)
        {
            // Expects 32 characters. Each insert shifts later positions by one, so 8, 13, 18 and
            // 23 produce the 8-4-4-4-12 layout.
            data = data.Insert(8, "-");
            data = data.Insert(13, "-");
            data = data.Insert(18, "-");
            data = data.Insert(23, "-");
            return data;
        }

        /// <summary>
        /// A null seed gives a random GUID. Any other seed is hashed, so the same seed always
        /// yields the same uppercase identifier.
        /// </summary>
        public static string GetGuid(this string seed)
        {
            if (seed == null)
            {
                return System.Guid.NewGuid().ToString();
            }
            else
            {
                var data = seed.ToMd5().ToUpper();
                return data.GetUUID().ToUpper();
            }
        }



        /// <summary>
        /// Consumes two characters per byte, so "0AFF" gives {0x0A, 0xFF}. The extra i + 1 inside
        /// the loop skips the second character of each pair.
        /// </summary>
        public static byte[] ToByteArray(this string value, int radix, int width)
        {
            if (radix == 16 && width == 2)
            {
                var buf = new List<byte>();
                for (int i = 0; i < value.Length; i++)
                {
                    var achar = Convert.ToByte(value.Substring(i, 2), 16);
                    buf.Add(achar);
                    i = i + 1;
                }
                return buf.ToArray();
            }
            else
            {
                throw new NotSupportedException("只支持 16 ，2");
            }
        }



        public static byte[] UTF8Bytes(this string data)
        {
            return Encoding.UTF8.GetBytes(data);
        }

        public static string UTF8String(this byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }


        #region PB序列化



        /// <summary>
        /// proto 序列化
        /// </summary>
        public static byte[] Serialize<T>(this T data)
        {
            // Serializes with protobuf-net and returns a copy of the buffer, so disposing the
            // stream does not affect the result.
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(ms, data);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// proto 反序列化
        /// </summary>
        public static T Deserialize<T>(this byte[] data) where T : class
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return Serializer.Deserialize<T>(ms);
            }
        }
        #endregion
        /// <summary>
        /// 异步超时判断
        /// </summary>
        public async static Task<object> TimeoutAsync(this TaskCompletionSource<object> o, SuperWx.BF.BFRequest pbPackage, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            var data = o.Task;
            // Whichever task finishes first decides the outcome. A result that arrives before the
            // delay is returned as is. A cancelled token ends the wait as a time-out does.
            if (await Task.WhenAny(data, Task.Delay(timeout, cancellationToken)) == data)
            {
                return await data;
            }
            // Removing the sequence entry means a late reply no longer finds this pending request.
            pbPackage.weixin.Tls.SeqDic.TryRemove(pbPackage.Seq, out _);
            // Faults the completion source so that any other awaiter of the same task also sees
            // the timeout.
            o.TrySetException(new Exception($"{pbPackage.weixin.UserLogin.OriginalId},{pbPackage.RequestTypeInfo.Url}出现了5秒超时"));
            throw new Exception($"{pbPackage.weixin.UserLogin.OriginalId},{pbPackage.RequestTypeInfo.Url}出现了5秒超时");
        }

    }
    /// <summary>
    /// Carries what was sent, so a timed-out request can be inspected.
    /// </summary>
    public class SendTimeoutException : Exception
    {
        public SendTimeoutException(string msg, byte[] sendProtoBuf, string sendUrl, uint sendCgi, uint sendCmd
            , bool isLonglink, string originId) : base(msg)
        {
            this.SendProtoBuf = sendProtoBuf;
            this.SendUrl = sendUrl;
            this.SendCgi = sendCgi;
            this.SendCmd = sendCmd;
            IsLonglink = isLonglink;
            this.OriginId = originId;
        }
        public byte[] SendProtoBuf { get; set; }
        public string SendUrl { get; set; }
        public uint SendCgi { get; set; }
        public uint SendCmd { get; set; }
        public bool IsLonglink { get; set; }
        public string OriginId { get; set; }
        public override string ToString()
        {
            // Serializes all properties as JSON, including the raw protobuf bytes.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
