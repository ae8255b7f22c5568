using ProtoBuf;

namespace WeChat.Pb.Entites
{
    /// <summary>
    /// The CDN information of one account.
    /// </summary>
    [ProtoContract]
    public class GetCDNDnsResponse
    {
    }
}
