/*
 * Declares the stored login record of an account, plus a proxy class and four enums that declare
 * no members.
 */
namespace SuperWx.Info
{
    /// <summary>
    /// The stored login of one account.
    /// </summary>
    public class WXUserLogin
    {
        public string OriginalId { get; set; }
        public byte[] PskKey { get; set; }
    }

    public class ProxyInfo
    {
    }

    public enum TriggerTheTimeEnum
    {
    }

    public enum LoginStatus
    {
    }

    public enum StatsEnum
    {
    }

    public enum LoginTypeEnum
    {
    }
}
