using System.Security.Cryptography;

namespace SuperWx.algorithm
{
    /// <summary>
    /// Creates the elliptic-curve key pairs of the channel.
    /// </summary>
    public static class Ecdh
    {
        /// <summary>
        /// The NIST P-256 curve.
        /// </summary>
        public static readonly ECCurve P256 = ECCurve.NamedCurves.nistP256;

        /// <summary>
        /// A fresh key pair on the given curve.
        /// </summary>
        public static ECDiffieHellman GetEcdh(ECCurve curve)
        {
            return ECDiffieHellman.Create(curve);
        }
    }

    /// <summary>
    /// A hybrid ECDH client of one account, kept by OneWX.
    /// </summary>
    public class HybridEcdhClient
    {
    }
}

namespace SuperWx.algorithm.AB
{
    /// <summary>
    /// A pending CDN request, kept by TlsInfo.SeqCDNDic.
    /// </summary>
    public class ABRequest
    {
    }
}
