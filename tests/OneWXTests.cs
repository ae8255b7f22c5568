using System;
using SuperWx;
using SuperWx.Info;
using WeChat.Pb.Entites;
using Xunit;

public class OneWXTests
{
    [Fact]
    public void NewAccountFromIdOrLogin()
    {
        var psk = new byte[] { 1, 2, 3 };
        var withPsk = new OneWX("acct", psk);
        Assert.Equal("acct", withPsk.UserLogin.OriginalId);
        // The PSK array is shared by reference between the login and the TLS state.
        Assert.Same(psk, withPsk.UserLogin.PskKey);
        Assert.Same(psk, withPsk.Tls.PSK);
        Assert.Equal("8031", withPsk.Version.Code);

        var withoutPsk = new OneWX("acct", null);
        Assert.Null(withoutPsk.UserLogin.PskKey);
        Assert.Null(withoutPsk.Tls.PSK);

        var login = new WXUserLogin { OriginalId = "stored", PskKey = psk };
        // Building from a stored login keeps that same login object.
        var stored = new OneWX(login);
        Assert.Same(login, stored.UserLogin);
        Assert.Same(psk, stored.Tls.PSK);
    }

    [Fact]
    public void ReSetKeepsTlsNoAndProxyAndRenewsTheRest()
    {
        var account = new OneWX(new WXUserLogin { OriginalId = "acct", PskKey = new byte[] { 9 } });
        var oldTls = account.Tls;
        var oldEncoder = oldTls.TlsAndBfEncoder;
        var oldHybrid = account.HybridEcdhClientDic;
        oldTls.TlsNo = 7;
        // Moving the client sequence forward makes its restart after ReSet visible.
        oldTls.GetClientSeq();
        account.UserBuss.ProxyInfo = "proxy";
        account.UserBuss.UUID = "uuid";
        account.OtherObjcet["key"] = 1;
        account.CdnInfo = new GetCDNDnsResponse();
        account.LastGetCDNInfoTime = DateTime.Now;

        // ReSet keeps TlsNo, the proxy and the login's PSK. It clears the other per-session state
        // and renews the keys, the encoder and the sequences.
        account.ReSet();

        Assert.Equal(7, account.Tls.TlsNo);
        Assert.Equal("proxy", account.UserBuss.ProxyInfo);
        Assert.Null(account.UserBuss.UUID);
        Assert.Empty(account.OtherObjcet);
        Assert.Null(account.CdnInfo);
        Assert.Equal(DateTime.MinValue, account.LastGetCDNInfoTime);
        Assert.NotSame(oldHybrid, account.HybridEcdhClientDic);
        Assert.NotSame(oldTls.ECDH1, account.Tls.ECDH1);
        Assert.NotSame(oldEncoder, account.Tls.TlsAndBfEncoder);
        Assert.Equal(2, account.Tls.GetClientSeq());
        Assert.Same(account.UserLogin.PskKey, account.Tls.PSK);
    }

    [Fact]
    public void TlsInfoKeysSequencesAndEncoder()
    {
        var tls = new TlsInfo();
        Assert.Equal(5, tls.ECDH1Index);
        Assert.Equal(6, tls.ECDH2Index);
        // Both ECDH keys are on P-256 and are generated separately.
        Assert.Equal("1.2.840.10045.3.1.7", tls.ECDH1.ExportParameters(false).Curve.Oid.Value);
        Assert.Equal("1.2.840.10045.3.1.7", tls.ECDH2.ExportParameters(false).Curve.Oid.Value);
        Assert.NotEqual(tls.ECDH1.PublicKey.ExportSubjectPublicKeyInfo(), tls.ECDH2.PublicKey.ExportSubjectPublicKeyInfo());

        // The client sequence starts at 2 and the server sequence at 5. Each one counts up by one
        // on its own.
        Assert.Equal(2, tls.GetClientSeq());
        Assert.Equal(3, tls.GetClientSeq());
        Assert.Equal(5, tls.GetServerSeq());
        Assert.Equal(6, tls.GetServerSeq());

        var encoder = tls.TlsAndBfEncoder;
        // The encoder is cached until InitEncoder replaces it.
        Assert.Same(encoder, tls.TlsAndBfEncoder);
        tls.InitEncoder();
        Assert.NotSame(encoder, tls.TlsAndBfEncoder);
    }
}
