using SuperWx.algorithm;
using SuperWx.BF;
using SuperWx.Info;
using SuperWx.WeChatVersion;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using WeChat.Pb.Entites;

namespace SuperWx
{

    /// <summary>
    /// Holds the state of one account: channel keys, sequence numbers, business status and
    /// temporary objects. ReSet rebuilds most of it.
    /// </summary>
    public class OneWX
    {
        public OneWX(string origId,byte[] PSK)
        {
            UserLogin.OriginalId = origId;
            // Without a PSK, the channel starts from the fresh keys created by TlsInfo.
            if (PSK!=null)
            {
                UserLogin.PskKey = PSK;
                Tls.PSK = PSK;
            }
        }
        public OneWX(WXUserLogin WechetRedisData)
        {
            UserLogin = WechetRedisData;
            Tls = new TlsInfo(WechetRedisData);
        }
        /// <summary>
        /// 当前版本
        /// </summary>
        public  IVersion Version { get; set; } =IVersion.Of("8031");
        public DateTime LastGetCDNInfoTime { get; set; } = DateTime.MinValue;
        public TlsInfo Tls = new TlsInfo();
        public WXUserLogin UserLogin { get; set; } = new WXUserLogin();
        public WXUserBussiness UserBuss { get; set; } = new WXUserBussiness();
        /// <summary>
        /// CdnInfo
        /// </summary>
        public  GetCDNDnsResponse CdnInfo { get; set; }
        public ProxyInfo Proxy { get; set; }
        /// <summary>
        /// 用于保存与该账号当前的请求debug信息.当该账号一次请求过来会进行自加赋值给到请求debug信息并从字典中清除
        /// </summary>
        public int TriggerIncrement = 0;

        /// <summary>
        /// 其他临时存储的对象
        /// </summary>
        public ConcurrentDictionary<string,object> OtherObjcet { get; set; } = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// 重置
        /// </summary>
        public void ReSet()
        {
            CdnInfo = null;
            LastGetCDNInfoTime = DateTime.MinValue;
            // The TlsNo value survives the reset, while keys, sequences and the encoder are
            // replaced.
            var oldNO = Tls.TlsNo;
            Tls = new TlsInfo(UserLogin);
            Tls.TlsNo = oldNO;
            HybridEcdhClientDic = new Dictionary<int, HybridEcdhClient>();
            // The proxy setting is carried into the new business state; all other business fields
            // start fresh.
            var proxyInfo = UserBuss.ProxyInfo;
            UserBuss = new WXUserBussiness();
            UserBuss.ProxyInfo = proxyInfo;
            OtherObjcet =  new ConcurrentDictionary<string, object>();
        }
        internal Dictionary<int, HybridEcdhClient> HybridEcdhClientDic = new Dictionary<int, HybridEcdhClient>();
    }
    public class TlsInfo
    {
        /// <summary>
        /// Creates two fresh P-256 key pairs, which are paired with indices 5 and 6.
        /// </summary>
        public TlsInfo()
        {
            ECDH1 = Ecdh.GetEcdh(Ecdh.P256);
            ECDH2 = Ecdh.GetEcdh(Ecdh.P256);
            Version = 61700;
            ECDH1Index = 5;
            ECDH2Index = 6;
        }

        public TlsInfo(WXUserLogin dbData) : this()
        {
            // A null login gives a null PSK.
            this.PSK = dbData?.PskKey;
        }
        public ConcurrentDictionary<int, BFRequest> SeqDic = new ConcurrentDictionary<int, BFRequest>();
        public ConcurrentDictionary<int, algorithm.AB.ABRequest> SeqCDNDic = new ConcurrentDictionary<int, algorithm.AB.ABRequest>();
        private BFPackageTLSEncoder encoder;
        /// <summary>
        /// Built lazily from this instance. InitEncoder clears it so that the next access rebuilds
        /// it against current state.
        /// </summary>
        public BFPackageTLSEncoder TlsAndBfEncoder
        {
            get
            {
                if (encoder == null)
                    encoder = new BFPackageTLSEncoder(this);
                return encoder;
            }
        }
        public void InitEncoder()
        {
            encoder = null;
        }
        public int TlsNo { get; set; } = 0;
        int ClientSeq { get; set; } = 2;
        int ServerSeq { get; set; } = 5;
        internal ushort Version { get; set; }
        internal int ECDH1Index { get; set; }
        internal System.Security.Cryptography.ECDiffieHellman ECDH1 { get; set; }
        internal int ECDH2Index { get; set; }
        internal System.Security.Cryptography.ECDiffieHellman ECDH2 { get; set; }
        internal List<byte> CacheHelloData { get; set; }
        public byte[] EncryptKey { get; set; }
        public byte[] EncryptIV { get; set; }
        public byte[] DecryptKey { get; set; }
        public byte[] DecryptIV { get; set; }
        public byte[] PSK { get; set; }
        public byte[] PskAccess { get; internal set; }
        public byte[] PskRefresh { get; internal set; }
        /// <summary>
        /// Post-increment: the first call returns 2, the next returns 3. GetServerSeq works the
        /// same way, starting at 5.
        /// </summary>
        public int GetClientSeq()
        {
            return ClientSeq++;
        }
        public int GetServerSeq()
        {
            return ServerSeq++;
        }
    }
    public class WXUserBussiness
    {
        public volatile bool IsPullMsg;
        public volatile bool IsPullSns;
        public string UUID { get; set; }
        public byte[] NotifyKey { get; set; }
        public TriggerTheTimeEnum TriggerTheTime { get; set; }
        public DateTime TriggerTime { get; set; }
        public DateTime LastHeartTime { get; set; } = DateTime.MinValue;
        /// <summary>
        /// 最后一次链路包情况
        /// </summary>
        public DateTime LastReachPack { get; set; } = DateTime.MinValue;
        public DateTime LastSyncSaveTime { get; set; } = DateTime.MinValue;
        public LoginStatus LoginStatus { get; set; }
        public StatsEnum Stats { get; set; }
        public LoginTypeEnum LoginType { get; set; }
        public string DbLonglinkIp { get; set; }


        /// <summary>
        /// Initial and maximum count are both 1, so only one holder at a time passes the wait.
        /// </summary>
        public Semaphore SyncSemaphore = new Semaphore(1, 1);
        public Semaphore SyncSnsSemaphore = new Semaphore(1, 1);
        public int PullDelay { get; set; }
        public DateTime LastPullTime { get; set; } = DateTime.MinValue;
        public volatile uint LastPullSnsTime = 0;
        public volatile bool IsAutoAuth = false;
        public string ProxyInfo { get; set; }
    }
}
