namespace SuperWx.BF
{
    /// <summary>
    /// A pending request of one account, kept in TlsInfo.SeqDic under its sequence number.
    /// </summary>
    public class BFRequest
    {
        /// <summary>
        /// The account that sends the request.
        /// </summary>
        public OneWX weixin { get; set; }
        public int Seq { get; set; }
        public RequestTypeInfo RequestTypeInfo { get; set; }
    }

    /// <summary>
    /// What kind of request is sent.
    /// </summary>
    public class RequestTypeInfo
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// The encoder of the channel, built for one TlsInfo.
    /// </summary>
    public class BFPackageTLSEncoder
    {
        private readonly TlsInfo tls;

        public BFPackageTLSEncoder(TlsInfo tls)
        {
            this.tls = tls;
        }
    }
}
