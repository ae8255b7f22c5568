namespace SuperWx.WeChatVersion
{
    /// <summary>
    /// A client version.
    /// </summary>
    public interface IVersion
    {
        /// <summary>
        /// The version code, such as "8031".
        /// </summary>
        string Code { get; }

        /// <summary>
        /// The version of the given code.
        /// </summary>
        static IVersion Of(string code)
        {
            return new CodeVersion(code);
        }
    }

    internal class CodeVersion : IVersion
    {
        public CodeVersion(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
